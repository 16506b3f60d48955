namespace GartaLin
{
    /// <summary>
    /// An entity on the interface canvas rather than on the map.
    /// </summary>
    public class UIEntity : Entity
    {
    }
}
