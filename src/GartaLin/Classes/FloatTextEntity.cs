/*
 * Pooled floating text label whose Setup sets its text. Visibility follows the pool: CanvasGroup
 * alpha is 0 after Awake and on release and 1 on fetch, on top of the base active toggling.
 */
using UnityEngine;
using UnityEngine.UI;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class FloatTextEntity : Entity
    {
        private Text textMesh;
        private CanvasGroup canvasGroup;

        public FloatTextEntity() { }

        public override void Awake()
        {
            base.Awake();
            textMesh = GetComponentInChildren<Text>();
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
        }

        public void Setup(string text)
        {
            textMesh.text = text;
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            canvasGroup.alpha = 1;
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            canvasGroup.alpha = 0;
        }
    }
}
