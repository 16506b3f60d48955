// Stand-in for the Unity engine: Application (quit recorded, level loading by name, StreamingAssets beside the build) and Screen.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        // Set by Quit(); the host reads it.
        public static bool quitRequested;

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
        public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
        public static void Quit() { quitRequested = true; }

        internal static void Clear() { quitRequested = false; }
    }

    // Width and height are set by the host (default 1024x768).
    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;

        internal static void Clear() { width = 1024; height = 768; }
    }
}
