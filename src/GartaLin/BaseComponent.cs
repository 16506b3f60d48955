using GartaLin.Services;
using uFrame.Kernel;

namespace GartaLin
{
    /// <summary>
    /// Base of the helper components beside a map object (movers). Not an Entity, so
    /// GetComponent&lt;Entity&gt;() still finds the map object itself. OnUpdate runs under the
    /// same conditions as Entity's.
    /// </summary>
    public class BaseComponent : uFrameComponent
    {
        private InputService inputService;

        public virtual void Awake()
        {
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrameKernel.Container.Resolve<InputService>();
        }

        public virtual void Update()
        {
            if (uFrameKernel.IsKernelLoaded && inputService != null &&
                (inputService.GetCurrentFrame() == null
                 || inputService.GetCurrentFrame() == "pre-win"
                 || inputService.GetCurrentFrame() == "ui-win-panel"
                 || inputService.GetCurrentFrame() == "cutscene"))
            {
                OnUpdate();
            }
        }

        public virtual void OnUpdate()
        {
        }
    }
}
