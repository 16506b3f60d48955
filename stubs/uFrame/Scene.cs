// Stand-in for the uFrame kernel: the scene root base (the game's GameScene derives from it).
using System.Collections;

namespace uFrame.Kernel
{
    // Once the kernel is loaded it waits one frame (so every object started with the scene has had
    // KernelLoaded), joins SceneManagementService.LoadedScenes and publishes Loaded; when destroyed it
    // leaves the list and publishes Unloaded.
    public class Scene : uFrameComponent
    {
        bool loaded;

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            StartCoroutine(Load());
        }

        IEnumerator Load()
        {
            yield return null;
            uFrameKernel.Container.Resolve<SceneManagementService>().LoadedScenes.Add(this);
            loaded = true;
            Publish(new SceneLoaderEvent { State = SceneState.Loaded, SceneRoot = this });
        }

        protected virtual void OnDestroy()
        {
            if (!loaded) return;
            loaded = false;
            var service = uFrameKernel.Container.Resolve<SceneManagementService>();
            if (service != null) service.LoadedScenes.Remove(this);
            Publish(new SceneLoaderEvent { State = SceneState.Unloaded, SceneRoot = this });
        }
    }
}
