/*
 * Each call makes a new copy of the template button, placed under the template's parent at the
 * target's world position.
 */
using GartaLin.Components;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    public class InteractButtonService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// The button every instance is copied from, kept turned off.
        /// </summary>
        public UIInteractButton original;

        public UIInteractButton GetButtonInstance(MonoBehaviour target)
        {
            var go = Instantiate(original.gameObject);
            // Passing false keeps the copy's local layout values, and the next line then sets its
            // world position.
            go.transform.SetParent(original.transform.parent, false);
            go.transform.position = target.transform.position;
            var button = go.GetComponent<UIInteractButton>();
            button.target = target.gameObject;
            // The copy is activated last, so anything that runs on activation already sees its
            // target.
            go.SetActive(true);
            return button;
        }
    }
}
