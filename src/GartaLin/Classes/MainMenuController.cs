/*
 * Drives the main menu: it starts from the init scene when no preloader exists, and opens profile
 * creation when there is no current profile. Its buttons load the map, options, credits,
 * wallpapers or an exit prompt.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using GartaLin.Components;
using GartaLin.Services;
using uFrame.Kernel;

namespace GartaLin.Classes
{
    public class MainMenuController : uFrameComponent
    {
        public void Awake()
        {
            // Without a preloader instance the menu cannot load scenes, so control goes to the
            // init scene instead.
            if (PreloaderService.instance == null)
            {
                Application.LoadLevel("init");
            }
            else
            {
                TranslationsDataBase.SelectLanguage();
            }
        }

        protected override IEnumerator Start()
        {
            Analytics.CustomEvent("MainMenuEnter");
            SoundManager.GetInstance().PlaySound("assign");
            var profileManager = UserProfileManager.GetInstance();
            // Passing false gets the current profile without the true flag used elsewhere; a null
            // result opens profile creation.
            if (profileManager.GetCurrentProfile(false) == null)
            {
                UIProfileCreateWindow.instance.Show();
            }
            if (!OptionsManager.isLoaded)
            {
                OptionsManager.LoadOptions();   
            }
            FindObjectOfType<UIProfileDisplay>().Refresh();
            return base.Start();
        }

        public void ChangeDifficulty()
        {
            UIModeSelectWindow.instance.Show();
        }

        public void LoadLevel()
        {
            SoundManager.GetInstance().PlaySound("assign");
            var userProfile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            // The "played" flag marks a profile that has already started the game.
            if (userProfile.storage.ContainsKey("played"))
            {
                PreloaderService.instance.LoadScene(UIGlobalMapWindow.GetMapScene(), true);
            }
            else
            {
                // First start: the map scene is requested, the flag is stored and saved, and the
                // comics1 scene is then requested as well.
                PreloaderService.instance.LoadScene(UIGlobalMapWindow.GetMapScene(), true);
                userProfile.storage.Add("played", true);
                UserProfileManager.GetInstance().Save();
                PreloaderService.instance.LoadScene("comics1", true);
            }
        }
        public void Options()
        {
            SoundManager.GetInstance().PlaySound("assign");
            UIOptionsWindow.instance.Show();
        }
        public void Credits()
        {
            SoundManager.GetInstance().PlaySound("assign");
            PreloaderService.instance.LoadScene("titles", true);
        }

        public void Wallpapers()
        {
            UIWallpapersWindow.instance.Show();
        }

        public void Exit()
        {
            SoundManager.GetInstance().PlaySound("assign");
            // Confirming quits the application; cancelling does nothing.
            UIPromptWindow.instance.ShowPrompt(TR._("ui.mainmenu.prompt.sureexit"), () => { Application.Quit(); }, () => { });
        }
    }
}
