// Stand-in for the uFrame kernel: the event a scene root publishes as it loads and unloads.
namespace uFrame.Kernel
{
    public enum SceneState
    {
        Loaded,
        Unloaded
    }

    public class SceneLoaderEvent
    {
        public SceneState State;
        public Scene SceneRoot;
    }
}
