using UnityEngine;

namespace GartaLin.Components
{
    /// <summary>
    /// One worker icon of a living building: shown for each place, bright while a worker is inside.
    /// </summary>
    public class UIClipSlot : MonoBehaviour
    {
        public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public void ToggleVisible(bool flag)
        {
            gameObject.SetActive(flag);
        }

        public void ToggleEnabled(bool flag)
        {
            GetComponent<SpriteRenderer>().color = flag ? Color.white : disabledColor;
        }
    }
}
