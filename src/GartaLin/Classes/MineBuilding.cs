namespace GartaLin.Classes
{
    public class MineBuilding : BaseBuilding
    {
        /// <summary>
        /// The worker is hidden while working inside.
        /// </summary>
        public bool isInvisibleInteract;
    }
}
