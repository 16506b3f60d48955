/*
 * Idles until a valid, unblocked path to the target exists, checking every 0.5 seconds with an
 * advanced path request for slot 0. While waiting, the character plays a "hello" trigger from time
 * to time.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskWaitForPath : BrainTask
    {
        private float timeout;

        private GameObject pathTarget;

        private float checkTimeout = 0.5f;
        private float sumTime;

        public CharacterTaskWaitForPath(GameObject pathTarget)
        {
            // The first path check happens after 0.5 seconds, not on the first tick.
            timeout = checkTimeout;
            this.pathTarget = pathTarget;
        }

        public override bool Update()
        {
            sumTime += Time.deltaTime;
            if (sumTime > 5)
            {
                // After more than 5 seconds, a random 5–15 is subtracted. For example, 5.02 − 12 =
                // −6.98, so the next greeting comes about 12 seconds later.
                sumTime -= Random.Range(5, 15f);
                character.GetComponent<Animator>().SetTrigger("hello");
            }
            timeout -= Time.deltaTime;
            if (timeout < 0)
            {

                timeout = checkTimeout;

                //request path
                var evnt = new PathAdvancedRequestEvent(){from = character.gameObject, to = pathTarget, slot = 0};
                this.character.Publish(evnt);

                if (evnt.result == null) Debug.LogWarning("Null path result");

                if (evnt.result != null && evnt.result.IsValid() && !evnt.result.IsBlocked())
                {
                    // Returns true only on a check tick; frames in between always return false.
                    return true;
                }
            }

            return false;
        }

        
    }
}
