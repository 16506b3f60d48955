using System.Collections.Generic;
using GartaLin.Interfaces;
using uFrame.Kernel;

namespace GartaLin.Services
{
    /// <summary>
    /// Helper arrows, one per object guid: shown when the way to an object opens, hidden when the
    /// object gets its task.
    /// </summary>
    public class HelperService : SystemServiceMonoBehavior
    {
        public Dictionary<string, IHintable> arrows = new Dictionary<string, IHintable>();

        public void ShowArrow(string guid, IHintable target)
        {
            arrows[guid] = target;
        }

        public void HideArrow(string guid)
        {
            arrows.Remove(guid);
        }
    }
}
