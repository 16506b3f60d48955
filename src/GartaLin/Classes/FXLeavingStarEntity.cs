/*
 * Pooled effect that, after a one-second pause, flies along a short path and reports itself as
 * playing for four seconds in total.
 */
using UnityEngine;
using System.Collections;

namespace GartaLin.Classes
{
    public class FXLeavingStarEntity : FXEntity
    {
        bool isPlaying = false;

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();

            StartCoroutine(_Play());
        }

        /// <summary>
        /// Uses its own flag instead of the particle count, so the effect counts as playing for the
        /// whole wait-and-fly sequence.
        /// </summary>
        public override bool IsPlaying()
        {
            return isPlaying;
        }

        IEnumerator _Play()
        {
            isPlaying = true;
            yield return new WaitForSeconds(1);

            // The path goes 1 unit right and then to 5 units left of the start, ending 4 units
            // left, over one second.
            iTween.MoveTo(gameObject, iTween.Hash("path", new Vector3[]
            {
                transform.position,
                transform.position + Vector3.right * 1,
                transform.position + Vector3.left * 5
            }, "time", 1, "easetype", "easeInCirc"));

            yield return new WaitForSeconds(3);

            isPlaying = false;
        }
    }

}
