// Stand-in for the uFrame kernel: the kernel component that registers its services, loads them and holds the container.
using System;
using System.Collections.Generic;
using uFrame.IOC;
using UnityEngine;

namespace uFrame.Kernel
{
    // When its GameObject starts: every SystemServiceMonoBehavior on the kernel object or its children (a
    // SceneManagementService is added if there is none) is registered in Container by its own type, gets its
    // [Inject] fields, then Setup(); then IsKernelLoaded is set and the uFrameComponents whose Start came earlier
    // get their [Inject] fields and KernelLoaded().
    public class uFrameKernel : MonoBehaviour
    {
        static UFrameContainer container;
        static EventAggregator eventAggregator;
        internal static readonly List<uFrameComponent> waiting = new List<uFrameComponent>();

        public static uFrameKernel Instance { get; private set; }
        public static bool IsKernelLoaded { get; private set; }

        public static UFrameContainer Container
        {
            get { return container ?? (container = new UFrameContainer()); }
        }

        public static EventAggregator EventAggregator
        {
            get { return eventAggregator ?? (eventAggregator = new EventAggregator()); }
        }

        static uFrameKernel()
        {
            EngineHost.OnReset += Clear;
        }

        static void Clear()
        {
            Instance = null;
            IsKernelLoaded = false;
            container = null;
            eventAggregator = null;
            waiting.Clear();
        }

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            if (GetComponentInChildren<SceneManagementService>(true) == null)
            {
                gameObject.AddComponent<SceneManagementService>();
            }
            var services = GetComponentsInChildren<SystemServiceMonoBehavior>(true);
            foreach (var service in services)
            {
                Container.RegisterInstance(service.GetType(), service);
            }
            foreach (var service in services)
            {
                Container.Inject(service);
            }
            foreach (var service in services)
            {
                service.Setup();
            }
            IsKernelLoaded = true;

            var ready = waiting.ToArray();
            waiting.Clear();
            foreach (var component in ready)
            {
                if (component == null || !component.gameObject.activeInHierarchy) continue;
                try
                {
                    component.OnKernelReady();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void OnDestroy()
        {
            if (Instance != this) return;
            Instance = null;
            IsKernelLoaded = false;
            container = null;
        }

        public void Publish<TEvent>(TEvent message)
        {
            EventAggregator.Publish(message);
        }
    }
}
