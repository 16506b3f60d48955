/*
 * Two command types with no fields, one to show a cutscene and one to hide it.
 */
namespace GartaLin.Services
{
    public class ShowCutsceneCmd
    {
    }

    public class HideCutsceneCmd
    {
    }
}
