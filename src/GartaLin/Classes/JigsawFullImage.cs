/*
 * Full puzzle picture that stays invisible until its puzzle is completed and can fade in on
 * completion.
 */
using System.Collections;
using UnityEngine;

namespace GartaLin.Classes
{
    internal class JigsawFullImage : MonoBehaviour
    {
        public void Awake()
        {
            // The puzzle id is the part after the first underscore in the loaded scene name, so
            // "name_3" gives 3; a name without an integer there makes int.Parse throw.
            var puzzle_id = int.Parse(Application.loadedLevelName.Split('_')[1]);

            if (!UserProfileManager.GetInstance().GetCurrentProfile(true).IsPuzzleCompleted(puzzle_id))
            {
                // Only alpha is changed, to zero, so the sprite is hidden but still present.
                GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
            }
        }

        public void Complete()
        {
            StartCoroutine(_Complete());
        }

        public IEnumerator _Complete()
        {
            var renderer = GetComponent<SpriteRenderer>();

            var t = 0f;
            renderer.color = new Color(1, 1, 1, t);
            while (t < 1)
            {
                t += Time.deltaTime;
                // Alpha goes from 0 to 1 over about one second, clamped so the last frame sets it
                // to exactly 1 and the loop ends.
                t = Mathf.Clamp01(t);
                renderer.color = new Color(1, 1, 1, t);

                yield return null;
            }
        }
    }
}
