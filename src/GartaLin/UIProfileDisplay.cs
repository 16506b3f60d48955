using GartaLin.Classes;
using UnityEngine;
using UnityEngine.UI;

namespace GartaLin
{
    public class UIProfileDisplay : MonoBehaviour
    {
        /// <summary>
        /// Shows the current profile's name, or nothing while there is no profile.
        /// </summary>
        public void Refresh()
        {
            var profile = UserProfileManager.GetInstance().GetCurrentProfile(false);
            GetComponentInChildren<Text>().text = profile != null ? profile.name : string.Empty;
        }
    }
}
