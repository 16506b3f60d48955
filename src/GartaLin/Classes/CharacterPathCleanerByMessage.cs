/*
 * Moves a character through a list of targets and clears blocker objects on the way. When a
 * path-loaded event arrives, it asks for a path to each target by publishing a PathRequestEvent.
 * For every blocker on a valid path it queues a walk to the blocker, an "action" animation, a
 * wait, and a simulated task completion, then a walk to the target. The wait ends only when Skip
 * clears isWaiting, which happens when an EventTaskCreated names one of the skipTriggers. Animator
 * events are passed to the blocker stored in currentTask.
 */
using System.Linq;
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UniRx;
using UnityEngine;

namespace GartaLin.Classes
{
    public class CharacterPathCleanerByMessage : CharacterEntity
    {
        /// <summary>
        /// Objects whose task creation ends the current blocker wait; Awake gives each one its own
        /// EventTaskCreated subscription.
        /// </summary>
        public GameObject[] skipTriggers;

        public GameObject[] targets;
        private ITaskTarget currentTask;

        /// <summary>
        /// Shared by the queued wait condition and Skip: set true when work on a blocker starts,
        /// and false by Skip.
        /// </summary>
        private bool isWaiting = true;

        public override void Awake()
        {
            base.Awake();
            var animator = GetComponent<Animator>();
            // Freezes the animator while the game is paused by setting its speed to 0, and
            // restores the normal speed of 1 otherwise.
            OnEvent<PauseEvent>().Subscribe(x =>
            {
                if (animator != null)
                {
                    if (x.flag)
                        animator.speed = 0;
                    else
                        animator.speed = 1;
                }
            });

            OnEvent<EventPathLoaded>().Subscribe(x => { OnPathLoaded(); });

            if (skipTriggers != null && skipTriggers.Length > 0)
                for (var i = 0; i < skipTriggers.Length; i++)
                {
                    // Copying the element into a local gives each lambda its own object to compare
                    // against, instead of all of them reading the shared loop counter.
                    var skipTrigger = skipTriggers[i];
                    OnEvent<EventTaskCreated>().Where(x => x.target.GetGameObject() == skipTrigger)
                        .Subscribe(x => { Skip(); });
                }
        }

        public override void OnAnimatorEvent(string ev)
        {
            base.OnAnimatorEvent(ev);
            currentTask.OnWorkerAnimatorEvent(ev);
        }

        public void OnPathLoaded()
        {
            for (var i = 0; i < targets.Length; i++)
            {
                var pathRequestEvent = new PathRequestEvent
                {
                    from = gameObject,
                    to = targets[i]
                };
                // result is read straight after publishing, so a handler has to fill it during
                // Publish.
                Publish(pathRequestEvent);

                if (pathRequestEvent.result != null && pathRequestEvent.result.IsValid())
                {
                    var blockers = pathRequestEvent.result.GetAllBlockerObjects();
                    for (var j = 0; j < blockers.Count; j++)
                        if (blockers[j] != null)
                        {
                            var target = blockers[j].GetComponent<ITaskTarget>();

                            brain.PushTask(new CharacterTaskMoveTo(blockers[j]));
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                // Re-arms the wait before the condition task checks it, so a Skip
                                // left over from an earlier blocker does not let this one pass at
                                // once.
                                isWaiting = true;
                                currentTask = target;
                            }));
                            brain.PushTask(new CharacterFunctionTask(x => { GetComponent<Animator>().SetBool("action", true); }));
                            brain.PushTask(new CharacterTaskWaitCondition(x => { return !isWaiting; }));
                            brain.PushTask(new CharacterFunctionTask(
                                x => { GetComponent<Animator>().SetBool("action", false); }));
                            // Marks the blocker's task done by casting it to ResourceMapEntity.
                            brain.PushTask(new CharacterFunctionTask(x => (target as ResourceMapEntity).SimulateTaskComplete()));
                        }
                }

                // Queued whether or not a valid path was found, so a walk to each target is always
                // requested.
                brain.PushTask(new CharacterTaskMoveTo(targets[i]));
            }
        }

        public void Skip()
        {
            isWaiting = false;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }
    }
}
