namespace GartaLin
{
    /// <summary>
    /// Root of a level scene; entities and services load their level data when it reports loaded.
    /// </summary>
    public class GameScene : uFrame.Kernel.Scene
    {
    }
}
