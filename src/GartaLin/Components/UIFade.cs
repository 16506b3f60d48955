/*
 * Fades a CanvasGroup's alpha toward 1 or 0 over a given time, one step per frame, starting from
 * whatever alpha it has.
 */
using System.Collections;
using UnityEngine;

namespace GartaLin.Components
{
    /// <summary>
    /// Full-screen cover on a CanvasGroup: FadeIn covers the screen, FadeOut uncovers it.
    /// </summary>
    public class UIFade : MonoBehaviour
    {
        public void FadeIn(float time)
        {
            StartCoroutine(Fade(1f, time));
        }

        public void FadeOut(float time)
        {
            StartCoroutine(Fade(0f, time));
        }

        IEnumerator Fade(float alpha, float time)
        {
            var group = GetComponent<CanvasGroup>();
            var start = group.alpha;
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                group.alpha = Mathf.Lerp(start, alpha, t / time);
                yield return null;
            }
            // A time of zero or less skips the loop. The loop can end short of the target, for
            // example at 0.97, so this sets it exactly.
            group.alpha = alpha;
        }
    }
}
