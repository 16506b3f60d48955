using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// Base of the menu windows: each window type keeps its one static instance, set when it
    /// wakes; the window then stays hidden until Show.
    /// </summary>
    public class UIWindow<T> : MonoBehaviour where T : UIWindow<T>
    {
        public static T instance;

        protected virtual void Awake()
        {
            instance = (T)this;
            gameObject.SetActive(false);
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
