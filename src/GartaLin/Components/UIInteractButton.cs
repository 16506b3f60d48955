using UnityEngine;
using UnityEngine.UI;

namespace GartaLin.Components
{
    /// <summary>
    /// A button over a map object; its picture follows the object's state and a click calls the
    /// object's OnInteractButtonClick.
    /// </summary>
    public class UIInteractButton : MonoBehaviour
    {
        public Sprite[] states;
        public GameObject target;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        public void SetState(int idx, bool available)
        {
            GetComponent<Image>().sprite = states[idx];
            GetComponent<Button>().interactable = available;
        }

        public void OnClick()
        {
            target.SendMessage("OnInteractButtonClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
