/*
 * Fades a lava bubble sprite in, plays its bubble animation and fades it out again, repeating on a
 * random timer. The first delay is drawn from 0 to the maximum, so several bubbles start out of
 * step; later delays fall between the minimum and maximum.
 */
using System.Collections;
using UnityEngine;

namespace GartaLin.Classes
{
    public class LavaBubbleAnimation : MonoBehaviour
    {
        Timer timer;
        
        SpriteRenderer spriteRenderer;
        Animator animator;

        public float idleTimeoutMin = 15f;
        public float idleTimeoutMax = 25f;

        void Awake()
        {
            animator = GetComponent<Animator>();
            spriteRenderer = GetComponent<SpriteRenderer>();
            timer = new Timer(Random.Range(0, idleTimeoutMax));
        }

        void RestartTimer()
        {
            timer.Restart(Random.Range(idleTimeoutMin, idleTimeoutMax));
        }

        void Update()
        {
            if (timer.Tick())
            {
                StartCoroutine(_Animate());
                // The next delay is drawn when the animation starts, so it overlaps the roughly
                // five-second animation.
                RestartTimer();
            }
        }

        IEnumerator _Animate()
        {
            // Alpha rises by frame time, reaching full after about one second.
            var t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                spriteRenderer.color = new Color(1f, 1f, 1f, t);
                yield return null;
            }
            animator.Play(Animator.StringToHash("Environment_Bubble_Start"));
            yield return new WaitForSeconds(3f);
            t = 1f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                spriteRenderer.color = new Color(1f, 1f, 1f, t);
                yield return null;
            }
            // The last step of the loop can leave alpha just below zero, so it is set to exactly
            // 0.
            spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
        }
    }
}
