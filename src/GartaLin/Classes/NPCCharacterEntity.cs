namespace GartaLin.Classes
{
    /// <summary>
    /// A non-player character on the map that is clicked like any task target.
    /// </summary>
    public class NPCCharacterEntity : CharacterMapEntity
    {
    }
}
