using System.Collections;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    public class LevelRuleController : SystemServiceMonoBehavior
    {
        /// <summary>
        /// After waitTimeout seconds the roof's renderer fades out over timeout seconds, then the
        /// roof object is turned off.
        /// </summary>
        public void RemoveRoof(GameObject go, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            StartCoroutine(FadeRoof(go, renderer, waitTimeout, timeout));
        }

        IEnumerator FadeRoof(GameObject go, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            yield return new WaitForSeconds(waitTimeout);
            var color = renderer.color;
            var alpha = color.a;
            for (float t = 0f; t < timeout; t += Time.deltaTime)
            {
                color.a = alpha * (1f - t / timeout);
                renderer.color = color;
                yield return null;
            }
            go.SetActive(false);
        }
    }
}
