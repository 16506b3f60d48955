/*
 * Progress bar shown for an IHintable target. Awake caches the child "fill" Image. SetTarget
 * resets the scale, moves the bar to the target's progress bar position and punches its scale.
 * UpdateProgress clamps its value to 0–1, so 1.3 shows full and -0.2 shows empty.
 */
using UnityEngine;

using UniRx;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UnityEngine.UI;
using GartaLin.Utils;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class UpgradeBarEntity : Entity
    {
        public IHintable target;

        Image fill;

        public override void Awake()
        {
            base.Awake();
            fill = transform.Find("fill").GetComponent<Image>();
        }

        public void UpdateProgress(float progress)
        {
            fill.fillAmount = Mathf.Clamp01(progress);
        }

        public void SetTarget(IHintable target)
        {
            this.target = target;

            GetComponent<RectTransform>().localScale = Vector3.one;

            transform.GetComponent<RectTransform>().position = target.GetProgressBarPosition();

            iTween.PunchScale(gameObject, Vector3.one * 0.1f, 0.5f);
        }

    }
}
