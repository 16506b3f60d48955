/*
 * Plays a falling-stones particle burst each time its timer ticks, then shakes the camera 0.1
 * seconds later and stops the particles.
 */
using UnityEngine;
using uFrame.Kernel;
using System;
using Object = UnityEngine.Object;

namespace GartaLin.Classes
{
    public class FXFallingStones : MapEntity
    {
        public float TimeOffset;
        private readonly Timer timer = new Timer(15);

        public override void Awake()
        {
            base.Awake();
            // The inspector value is already set when Awake runs, so TimeOffset shifts this
            // instance's timer before the first tick.
            timer.Append(TimeOffset);
        }

        public override void OnUpdate()
        {
            if (timer.Tick())
            {
                GetComponent<ParticleSystem>().Play();
                // Shake runs a tenth of a second later; it both shakes the camera and stops the
                // particles started here.
                Invoke("Shake", 0.1f);
            }
        }

        public void Shake()
        {
            Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);
            GetComponent<ParticleSystem>().Stop();
        }
    }

}
