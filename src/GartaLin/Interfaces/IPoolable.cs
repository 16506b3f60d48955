/*
 * Empty interface with no members; any class can implement it freely.
 */
namespace GartaLin.Interfaces
{
    public interface IPoolable
    {
    }
}
