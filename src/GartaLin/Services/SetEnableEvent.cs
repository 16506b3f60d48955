namespace GartaLin.Services
{
    /// <summary>
    /// Turns the colliders of every map object but the sender (guid) on or off.
    /// </summary>
    public class SetEnableEvent
    {
        public string guid;
        public bool enabled;
    }
}
