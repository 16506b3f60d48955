/*
 * An Entity type for UI objects that adds no members.
 */
namespace GartaLin
{
    public class UIEntity : Entity
    {
    }
}
