using GartaLin.Classes;

namespace GartaLin
{
    /// <summary>
    /// Sets the current profile's game mode; the buttons pass the eGameMode value.
    /// </summary>
    public class UIModeSelectWindow : UIWindow<UIModeSelectWindow>
    {
        public void SelectMode(int mode)
        {
            var profileManager = UserProfileManager.GetInstance();
            profileManager.GetCurrentProfile().SetGameMode((eGameMode)mode);
            profileManager.Save();
            Hide();
        }
    }
}
