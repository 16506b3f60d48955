// Stand-in for the uFrame kernel: uFrameComponent, a MonoBehaviour that talks to the kernel's events.
using System;
using System.Collections;
using UnityEngine;

namespace uFrame.Kernel
{
    public class uFrameComponent : MonoBehaviour
    {
        public IObservable<T> OnEvent<T>()
        {
            return uFrameKernel.EventAggregator.GetEvent<T>(this);
        }

        public void Publish<TEvent>(TEvent message)
        {
            uFrameKernel.EventAggregator.Publish(message);
        }

        public virtual void KernelLoaded()
        {
        }

        // Waits for the kernel: if it is not loaded yet, the kernel finishes this once it loads.
        protected virtual IEnumerator Start()
        {
            if (uFrameKernel.IsKernelLoaded)
            {
                OnKernelReady();
            }
            else
            {
                uFrameKernel.waiting.Add(this);
            }
            yield break;
        }

        internal void OnKernelReady()
        {
            uFrameKernel.Container.Inject(this);
            KernelLoaded();
        }
    }
}
