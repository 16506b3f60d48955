namespace GartaLin.Classes
{
    /// <summary>
    /// Difficulty stored in the profile; a profile that never chose one plays NORMAL.
    /// </summary>
    public enum eGameMode
    {
        NORMAL = 0,
        EXPERT = 1
    }
}
