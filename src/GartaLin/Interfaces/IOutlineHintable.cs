/*
 * Empty interface with no members; implementing it requires nothing.
 */
namespace GartaLin.Interfaces
{
    public interface IOutlineHintable
    {
    }
}
