using UnityEngine;

namespace GartaLin.Components
{
    /// <summary>
    /// Stand-in for the server-backed promotion service: the ad and promotion server is not
    /// rebuilt and nothing goes over the network, so it stays not ready until SetReady is called.
    /// </summary>
    public class PromoService : MonoBehaviour
    {
        public static PromoService instance;
        public bool isReady;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Promotion content is there: the more-games buttons already waiting are shown.
        /// </summary>
        public void SetReady()
        {
            isReady = true;
            foreach (var button in FindObjectsOfType<MoreGamesButton>())
            {
                button.PromoInit();
            }
        }
    }
}
