using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// A resource that stays in place when worked and can be worked again once its restore time
    /// has passed.
    /// </summary>
    public class ResourceRestoreable : ResourceMapEntity
    {
        protected float restoreTimeout;

        public override void Awake()
        {
            base.Awake();
            deactivateOnFinished = false;
        }

        public override bool IsWorkAvailable()
        {
            return restoreTimeout <= 0f && base.IsWorkAvailable();
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            restoreTimeout = restoreTime;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (restoreTimeout > 0f)
            {
                restoreTimeout -= Time.deltaTime;
            }
        }
    }
}
