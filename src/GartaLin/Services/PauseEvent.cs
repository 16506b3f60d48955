/*
 * Message type for pause changes, carrying a single boolean flag.
 */
namespace GartaLin.Services
{
    public class PauseEvent
    {
        public bool flag;
    }
}
