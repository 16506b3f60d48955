using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GartaLin.Services
{
    /// <summary>
    /// Lives in the init scene and stays across loads. It opens the first scene, then loads any
    /// scene by name: right away, or queued and loaded one per frame in the order asked.
    /// </summary>
    public class PreloaderService : MonoBehaviour
    {
        public static PreloaderService instance;
        public string firstScene = "mainmenu";

        Queue<string> queue = new Queue<string>();

        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            LoadScene(firstScene, true);
        }

        public void LoadScene(string sceneName, bool queued)
        {
            if (queued)
            {
                queue.Enqueue(sceneName);
            }
            else
            {
                SceneManager.LoadScene(sceneName);
            }
        }

        void Update()
        {
            if (queue.Count > 0)
            {
                SceneManager.LoadScene(queue.Dequeue());
            }
        }
    }
}
