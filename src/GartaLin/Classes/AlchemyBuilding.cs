/*
 * Adds no members to BaseBuilding, so it behaves exactly like its base.
 */
namespace GartaLin.Classes
{
    public class AlchemyBuilding : BaseBuilding
    {
    }
}
