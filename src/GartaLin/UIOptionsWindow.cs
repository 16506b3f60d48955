using GartaLin.Classes;
using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// Sets the sound volume now and in the shared settings that OptionsManager reads.
    /// </summary>
    public class UIOptionsWindow : UIWindow<UIOptionsWindow>
    {
        public void SetVolume(float volume)
        {
            // The manager loads the shared settings first, so the volume is not lost to that load.
            var profileManager = UserProfileManager.GetInstance();
            AudioListener.volume = volume;
            UserProfileManager.storage["volume"] = volume;
            profileManager.Save();
        }
    }
}
