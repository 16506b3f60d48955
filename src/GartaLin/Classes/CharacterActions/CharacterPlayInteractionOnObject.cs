/*
 * Plays an animator action on a character facing a given object for a fixed number of seconds,
 * then clears the action flag. The character turns toward the object on start and on every tick,
 * in case either moves.
 */
using GartaLin;
using GartaLin.Classes;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterPlayInteractionOnObject : BrainTask
    {
        private GameObject target;
        float actionIdx;
        float timeout;

        public CharacterPlayInteractionOnObject(GameObject obj, float actionIdx, float timeout)
        {
            target = obj;
            this.actionIdx = actionIdx;
            this.timeout = timeout;
        }

        public override bool Update()
        {
            character.mover.LookAt(target.transform.position);
            // Counts plain seconds, unaffected by interaction speed.
            timeout -= Time.deltaTime * 1;
            return timeout <= 0;
        }


        public override void Start()
        {
            base.Start();
            character.GetComponent<Animator>().SetFloat("action_idx", actionIdx);
            character.GetComponent<Animator>().SetBool("action", true);
            character.mover.LookAt(target.transform.position);
        }

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);
        }


        public override void Stop()
        {
            base.Stop();
            character.GetComponent<Animator>().SetBool("action", false);
        }
    }
}
