/*
 * A footprint sprite that shows for a moment and then fades. Animate starts a coroutine that keeps
 * it transparent for the given delay, fades alpha in at 8 per second (about 0.125 s), holds for
 * 0.6 s, then fades out at 4 per second (about 0.25 s). The object stays active and fully
 * transparent afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GartaLin.Services;
using GartaLin.Utils;

namespace GartaLin.Classes
{
    public class FootstepEntity : MapEntity
    {
        private SpriteRenderer renderer;
        
        public FootstepEntity() { }

        public override void Awake()
        {
            base.Awake();
            renderer = GetComponent<SpriteRenderer>();
        }
        
        public void Animate(float delay)
        {
            StartCoroutine(_Animate(delay));
        }

        public IEnumerator _Animate(float delay)
        {
            renderer.color = new Color(1, 1, 1, 0);
            while (delay > 0f)
            {
                delay -= Time.deltaTime;
                yield return null;
            }
            
            float alpha = 0f;
            while (alpha < 1f)
            {
                // Clamping stops alpha at exactly 1, so the loop ends on a fully opaque color.
                alpha += Time.deltaTime * 8f;
                if (alpha > 1f)
                    alpha = 1f;
                renderer.color = new Color(1, 1, 1, alpha);
                yield return null;
            }

            yield return new WaitForSeconds(0.6f);
            
            alpha = 1f;
            while (alpha > 0f)
            {
                alpha -= Time.deltaTime * 4f;
                if (alpha < 0f)
                    alpha = 0f;
                renderer.color = new Color(1, 1, 1, alpha);
                yield return null;
            }
        }
        
    }
}
