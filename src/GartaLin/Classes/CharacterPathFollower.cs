/*
 * Once the kernel has loaded, queues a wait for a path and then a move for each target in order.
 * After the last target it can publish the goal event named by questEventOnFinish and, if a
 * PlayMakerFSM is attached, send it PATH_REACHED.
 */
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    internal class CharacterPathFollower : CharacterEntity
    {
        public string questEventOnFinish;
        public GameObject[] targets;

        public override void Awake()
        {
            base.Awake();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();


            for (var i = 0; i < targets.Length; i++)
            {
                brain.PushTask(new CharacterTaskWaitForPath(targets[i]));
                brain.PushTask(new CharacterTaskMoveTo(targets[i]));
            }

            // A null or empty name skips the goal event.
            if (!string.IsNullOrEmpty(questEventOnFinish))
                brain.PushTask(new CharacterFunctionTask(character => { Publish(new GoalEventCmd {ev = questEventOnFinish}); }));

            var fsm = GetComponent<PlayMakerFSM>();
            // Without an FSM on the object, no PATH_REACHED task is queued.
            if (fsm != null)
                brain.PushTask(new CharacterFunctionTask(character => { fsm.SendEvent("PATH_REACHED"); }));
        }
    }
}
