/*
 * For each target, queues an optional wait until trigger goes inactive, then a wait for a path and
 * a move; with Hide set, the character deactivates itself after reaching each target.
 */
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    internal class CharacterPathRunaway : CharacterEntity
    {
        public GameObject[] targets;
        public GameObject trigger;
        public bool Hide;

        public override void Awake()
        {
            base.Awake();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            for (var i = 0; i < targets.Length; i++)
            {
                // Added per target, so every leg waits again while trigger is still active.
                if (trigger != null) brain.PushTask(new CharacterTaskWaitCondition(x => !trigger.activeSelf));

                brain.PushTask(new CharacterTaskWaitForPath(targets[i]));
                brain.PushTask(new CharacterTaskMoveTo(targets[i]));

                if (Hide) brain.PushTask(new CharacterFunctionTask(x => { gameObject.SetActive(false); }));
            }
        }
    }
}
