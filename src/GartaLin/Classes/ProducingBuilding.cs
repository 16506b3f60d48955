/*
 * A BaseBuilding subtype with no members of its own; MineProducingBuilding derives from it.
 */
namespace GartaLin.Classes
{
    public class ProducingBuilding : BaseBuilding
    {
    }
}
