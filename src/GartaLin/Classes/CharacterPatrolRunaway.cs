/*
 * Patrols a character among patrolTargets: it moves to the next one whenever it stands still and
 * the timer fires, and wraps to the first after the last. If a trigger object is set, brain tasks
 * wait until the trigger is inactive and a path to exitTarget exists. They then stop the patrol
 * and start a coroutine that plays "action", fades the sprite out over one second and deactivates
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes.CharacterActions;
using UnityEngine;

namespace GartaLin.Classes
{
    internal class CharacterPatrolRunaway : CharacterEntity
    {
        public GameObject exitTarget;
        /// <summary>
        /// Starts at 0, so the first timed move goes to index 1, or to index 0 when there is only
        /// one target.
        /// </summary>
        private int patrolTarget;
        public GameObject[] patrolTargets;

        private bool patrolMode = true;
        public float patrolTimeout = 10;
        public float skipTime;
        private Timer timer;
        public GameObject trigger;

        public override void Awake()
        {
            base.Awake();

            timer = new Timer(patrolTimeout);
            timer.Append(skipTime);
        }

        private void StopPatrol()
        {
            patrolMode = false;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            if (trigger != null)
            {
                brain.PushTask(new CharacterTaskWaitCondition(x => !trigger.activeSelf));
                brain.PushTask(new CharacterTaskWaitForPath(exitTarget));
                brain.PushTask(new CharacterFunctionTask(x => { StopPatrol(); }));
                brain.PushTask(new CharacterFunctionTask(x => { StartCoroutine(_Exploding()); }));
            }
        }

        private IEnumerator _Exploding()
        {
            // Clears the mover first, since a patrol move may still be under way.
            mover.Clear();

            GetComponent<Animator>().SetBool("action", true);
            yield return new WaitForSeconds(1.5f);

            var renderer = GetComponent<SpriteRenderer>();
            var t = 1f;
            // Alpha falls from 1 by each frame's time; at 60 fps the fade takes about 60 frames.
            while (t > 0)
            {
                t -= Time.deltaTime;
                renderer.color = new Color(1, 1, 1, t);

                yield return null;
            }

            gameObject.SetActive(false);
        }


        public override void Update()
        {
            base.Update();

            // patrolMode lets StopPatrol end the cycle, and short-circuiting means timer.Tick runs
            // only while the character is idle.
            if (patrolMode && !mover.IsMoving() && timer.Tick())
            {
                patrolTarget++;
                // With 3 targets the index runs 1, 2, 0, 1 and so on.
                if (patrolTarget >= patrolTargets.Length) patrolTarget = 0;

                mover.MoveTo(patrolTargets[patrolTarget], 0, false);
            }
        }
    }
}
