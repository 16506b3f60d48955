// Stand-in for the uFrame kernel: the service that lists the loaded scene roots.
using System.Collections.Generic;

namespace uFrame.Kernel
{
    public class SceneManagementService : SystemServiceMonoBehavior
    {
        public List<Scene> LoadedScenes = new List<Scene>();
    }
}
