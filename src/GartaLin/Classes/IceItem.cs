/*
 * Ice block that keeps its locked target disabled until a big fire starts, then disappears and
 * enables the target.
 */
using UnityEngine;
using UniRx;
using uFrame.Kernel;
using GartaLin.Services;

namespace GartaLin.Classes
{
    /// <summary>
    /// Event with no data, published to start the big fire; IceItem reacts to it.
    /// </summary>
    public class BigFireStartEvent
    {

    }

    public class IceItem : MapEntity
    {
        public ResourceMapEntity lockTarget;

        public override void Awake()
        {
            base.Awake();

            // lockTarget must be assigned, because it is disabled as soon as the object wakes.
            lockTarget.isEnabled = false;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            // The subscription is made only after the kernel loads, so a fire event sent earlier
            // is not seen.
            this.OnEvent<BigFireStartEvent>().Subscribe(x =>
            {
                Hide();
            });
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            lockTarget.isEnabled = true;

            Publish(new PlayFXCmd
            {
                position = transform.position,
                fxName = "fx-ice_block"
            });
        }
    }

}
