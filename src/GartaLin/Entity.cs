/*
 * Base component for game objects: it resolves its id, lazily reads its config section, and runs
 * OnSceneLoaded once the game scene is loaded. Per-frame OnUpdate is gated on the kernel and the
 * current input frame. Pooled use toggles the GameObject active on fetch and release.
 */
using System.Linq;
using IniParser;
using IniParser.Model;
using UnityEngine;
using UniRx;
using System;
using GartaLin.Interfaces;
using GartaLin.Utils;
using GartaLin.Services;
using uFrame.Kernel;
using GartaLin.Classes.Pool;
using GartaLin.Classes.CharacterActions;


namespace GartaLin
{
    public class Entity : uFrame.Kernel.uFrameComponent, IPoolable
    {
        public string id;
        public string guid;
        
        protected IniSectionAccessor _config;
        public IniSectionAccessor config
        {
            get
            {
                // Loaded on first access from the table given by GetTableKey and the key from
                // GetConfigKey at level 0, for example "balance" and "Tree__0", then reused.
                if (_config == null)
                {
                    _config = ConfigDatabase.instance.GetSection(this.GetTableKey(), this.GetConfigKey());
                }
                return _config;
            }
        }

        private InputService inputService;

        public virtual void Awake()
        {
            if (string.IsNullOrEmpty(id))
                id = name.Split(' ')[0];
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(delegate(SceneLoaderEvent x)
            {
                OnSceneLoaded();
            });

            // Covers entities created after the game scene has already loaded, which would
            // otherwise miss the load event.
            if (uFrameKernel.IsKernelLoaded)
            {
                var loaded = uFrame.Kernel.uFrameKernel.Container.Resolve<SceneManagementService>().LoadedScenes;
                foreach (var scene in loaded)
                {
                    if (scene is GameScene)
                    {
                        OnSceneLoaded();
                        break;
                    }
                }
            }
        }

        public virtual void OnSceneLoaded()
        {
            LoadConfig();
        }
        
        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>();
        }

        public virtual void Update()
        {
            if (IsNeedUpdate())
            {
                OnUpdate();
            }
        }

        public virtual bool IsNeedUpdate()
        {
            // inputService is only set in KernelLoaded, so updates wait for it. They run when no
            // input frame is current or the current one is "pre-win", "ui-win-panel" or
            // "cutscene".
            return uFrameKernel.IsKernelLoaded && inputService != null && 
                   (inputService.GetCurrentFrame() == null
                    || inputService.GetCurrentFrame() == "pre-win"
                    || inputService.GetCurrentFrame() == "ui-win-panel"
                    || inputService.GetCurrentFrame() == "cutscene");
        }

        public virtual void OnUpdate()
        {
            
        }

        public virtual string GetConfigKey(int overrideLevel = -1)
        {
            // A negative level maps to 0; for example, id "Tree" with level 2 gives "Tree__2".
            return id + "__" + ((overrideLevel < 0) ? 0 : overrideLevel);
        }

        public virtual string GetTableKey()
        {
            return "balance";
        }

        public virtual void LoadConfig()
        {
        }

        public virtual void OnPoolRelease()
        {
            gameObject.SetActive(false);
        }

        public virtual void OnPoolFetch()
        {
            gameObject.SetActive(true);
        }

        public virtual string GetPoolName()
        {
            return name;
        }
    }
}
