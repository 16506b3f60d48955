namespace GartaLin.Classes
{
    /// <summary>
    /// Workers drop their bags here once it is built to level 1.
    /// </summary>
    public class StorageBuilding : BaseBuilding
    {
    }
}
