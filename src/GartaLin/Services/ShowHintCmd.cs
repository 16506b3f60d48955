using GartaLin.Classes;
using GartaLin.Interfaces;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// The hint panel of a target; the override fields replace the target's own header and
    /// requirements, as refusals do.
    /// </summary>
    public class ShowHintCmd
    {
        public IHintable target;
        public string overrideHeader;
        public Resource[] overrideRequire;
        public WorkerEntity.eWorkerType workerType;
        public bool showRequire = true;
        public bool showDescription = true;
        public bool showProduce = true;
        public bool showWillProduce = true;
        public bool showStack = true;
        public bool click;
        public Color headerColor = Color.white;
    }

    public class HideHintCmd
    {
        public IHintable target;
    }

    public class ShowOutlineHintCmd
    {
        public IOutlineHintable target;
    }

    public class HideOutlineHintCmd
    {
        public IOutlineHintable target;
    }
}
