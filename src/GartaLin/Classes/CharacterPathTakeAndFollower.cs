/*
 * Makes a character walk to interactionTarget, play the "action" animation for half a second, and
 * mark that target's task complete. It then walks through targets in order, and waits for a path
 * to each spot before moving there.
 */
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    internal class CharacterPathTakeAndFollower : CharacterEntity
    {
        public GameObject interactionTarget;
        public GameObject[] targets;
        /// <summary>
        /// When set, the path for the first leg must also exist before the character leaves for the
        /// interaction target.
        /// </summary>
        public bool waitPathForZeroTarget;

        public override void Awake()
        {
            base.Awake();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            brain.PushTask(new CharacterTaskWaitForPath(interactionTarget));
            // The length check stops an empty targets array from being indexed.
            if (waitPathForZeroTarget && targets.Length > 0) brain.PushTask(new CharacterTaskWaitForPath(targets[0]));

            brain.PushTask(new CharacterTaskMoveTo(interactionTarget));
            brain.PushTask(new CharacterFunctionTask(x => { GetComponent<Animator>().SetBool("action", true); }));
            brain.PushTask(new CharacterTaskTimeout(0.5f));
            brain.PushTask(new CharacterFunctionTask(x => { GetComponent<Animator>().SetBool("action", false); }));
            // interactionTarget must carry a ResourceMapEntity for its task to be completed.
            brain.PushTask(new CharacterFunctionTask(x => { interactionTarget.GetComponent<ResourceMapEntity>().SimulateTaskComplete(); }));

            for (var i = 0; i < targets.Length; i++)
            {                
                brain.PushTask(new CharacterTaskWaitForPath(targets[i]));
                brain.PushTask(new CharacterTaskMoveTo(targets[i]));
            }
        }
    }
}
