/*
 * A command carrying only the name of the dialogue to show.
 */
namespace GartaLin.Services
{
    public class ShowDialogueCmd
    {
        public string name;
    }
}
