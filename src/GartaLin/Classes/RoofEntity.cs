using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// A roof hiding what is under it; removing it fades it out over timeout seconds.
    /// </summary>
    public class RoofEntity : Entity
    {
        public float timeout = 1f;

        public void Remove()
        {
            uFrame.Kernel.uFrameKernel.Container.Resolve<LevelRuleController>().RemoveRoof(gameObject, GetComponentInChildren<SpriteRenderer>(), 0f, timeout);
        }
    }
}
