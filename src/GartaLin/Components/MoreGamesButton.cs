/*
 * Promo button that is hidden through its CanvasGroup on Awake and shown by PromoInit. Start shows
 * it at once if PromoService reports ready, and wires clicks to open the more-games window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GartaLin.Components
{
	public class MoreGamesButton : MonoBehaviour
	{
		public CanvasGroup group;

        private void Awake()
        {
            Hide();
        }

        private void Start()
        {
            // If the service is missing or not ready here, the button stays invisible and
            // non-clickable until PromoInit is called.
            if(PromoService.instance!= null && PromoService.instance.isReady)  PromoInit();
            GetComponent<Button>().onClick.AddListener(OnButtonClick);           
        }

        private void OnButtonClick()
        {
            UIMoreGamesWindow.instance.Show();
        }

        public void PromoInit() {
            Show();
        }

        void Hide() {
            group.alpha = 0;
            group.blocksRaycasts = false;
            group.interactable = false;
        }

        void Show() {
            group.alpha = 1;
            group.blocksRaycasts = true;
            group.interactable = true;
        }
	}
}
