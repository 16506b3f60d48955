namespace GartaLin.Classes
{
    /// <summary>
    /// A producing building whose workers always work inside, hidden.
    /// </summary>
    public class MineProducingBuilding : ProducingBuilding
    {
    }
}
