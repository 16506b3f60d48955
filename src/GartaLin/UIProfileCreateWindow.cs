using GartaLin.Classes;
using UnityEngine.UI;

namespace GartaLin
{
    /// <summary>
    /// Creates a profile with the typed name and makes it the current one.
    /// </summary>
    public class UIProfileCreateWindow : UIWindow<UIProfileCreateWindow>
    {
        public InputField nameField;

        public void Create()
        {
            var profileManager = UserProfileManager.GetInstance();
            profileManager.CreateProfile(nameField.text);
            profileManager.SelectProfile(profileManager.profiles[profileManager.profiles.Length - 1]);
            profileManager.Save();
            FindObjectOfType<UIProfileDisplay>().Refresh();
            Hide();
        }
    }
}
