using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// Applies the options (the sound volume) kept in UserProfileManager's shared settings table;
    /// a volume never saved leaves the engine's value as it is.
    /// </summary>
    public static class OptionsManager
    {
        public static bool isLoaded;

        public static void LoadOptions()
        {
            UserProfileManager.GetInstance();
            if (UserProfileManager.storage.ContainsKey("volume"))
            {
                AudioListener.volume = UserProfileManager.GetStorageFloat("volume");
            }
            isLoaded = true;
        }
    }
}
