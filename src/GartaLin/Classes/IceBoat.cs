/*
 * Character that travels to each target in turn and stops at each blocker on the path. At each
 * blocker it waits with its animation frozen until the matching skip trigger's task completes.
 * OnPathLoaded queues, for every blocker, a move, a wait state, the action animation and the next
 * trigger, and then a wait for isWaiting to clear. After that it resets the animation and
 * simulates completion of the blocker's task. Skip, called from a trigger's task-completed event,
 * is what clears isWaiting. Pause events stop and restart the animator.
 */
using uFrame.Kernel;
using GartaLin.Services;
using GartaLin.Classes.CharacterActions;
using UnityEngine;
using UniRx;

namespace GartaLin.Classes
{
    public class IceBoat : CharacterEntity
    {
        public GameObject[] skipTriggers;

        /// <summary>
        /// Set by the queued blocker task and cleared only by Skip; while true, the animator speed
        /// is 0 and the brain waits.
        /// </summary>
        bool isWaiting = false;

        public GameObject[] targets;

        public FXEntity[] deactivateOnStop;

        /// <summary>
        /// Index of the next skip trigger to activate; there must be at least as many skipTriggers
        /// as blockers across all targets.
        /// </summary>
        int currentTrigger = 0;

        public override float GetAnimatorSpeed()
        {
            return isWaiting ? 0 : 1;
        }

        /// <summary>
        /// Set when the boat reaches a blocker; OnAnimatorEvent forwards events to it.
        /// </summary>
        ITaskTarget currentTask;

        public override void Awake()
        {
            base.Awake();

            var _animator = GetComponent<Animator>();

            this.OnEvent<PauseEvent>().Subscribe(x =>
            {
                if (_animator != null)
                {
                    if (x.flag)
                    {
                        _animator.speed = 0;
                    }
                    else
                    {
                        _animator.speed = 1;
                    }
                }
            });

            this.OnEvent<EventPathLoaded>().Subscribe(x =>
            {
                OnPathLoaded();
            });

            if (skipTriggers != null)
            {
                if (skipTriggers.Length > 0)
                {
                    for (var i = 0; i < skipTriggers.Length; i++)
                    {
                        // A new local on each pass, so each subscription compares against its own
                        // trigger.
                        var skipTrigger = skipTriggers[i];

                        this.OnEvent<EventTaskCompleted>()
                            .Where(x => x.target.GetGameObject() == skipTrigger)
                            .Subscribe(x =>
                            {
                                Skip();
                            });
                    }
                }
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
                var ev = new PathRequestEvent()
                {
                    from = gameObject,
                    to = targets[i]
                };

                // The result is read straight after Publish, on the same event object.
                Publish(ev);

                if (ev.result != null && ev.result.IsValid())
                {
                    var objs = ev.result.GetAllBlockerObjects();

                    for (var j = 0; j < objs.Count; j++)
                    {
                        if (objs[j] != null)
                        {
                            var _target = objs[j].GetComponent<ITaskTarget>();

                            // Order of the tasks for one blocker: move there, start waiting, play
                            // the action, activate a trigger, wait for Skip, stop the action, then
                            // mark the blocker's task complete.
                            brain.PushTask(new CharacterTaskMoveTo(objs[j]));
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                isWaiting = true;
                                currentTask = _target;
                            }));
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                GetComponent<Animator>().SetBool("action", true);
                            }));

                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                // Activates a trigger, refreshes the goal attention targets and
                                // turns off the listed effects while the boat waits.
                                ActivateNextTrigger();

                                uFrameKernel.Instance.Publish(new GoalUpdateAttentionCmd
                                {
                                    isUpdate = true
                                });

                                foreach (var obj in deactivateOnStop)
                                {
                                    obj.StopEmission();
                                }
                            }));
                            brain.PushTask(new CharacterTaskWaitCondition(x => !isWaiting));
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                GetComponent<Animator>().SetBool("action", false);

                                foreach (var obj in deactivateOnStop)
                                {
                                    obj.StartEmission();
                                }
                            }));
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                (_target as ResourceMapEntity).SimulateTaskComplete();
                            }));
                        }
                    }
                }

                // The move to the target itself is queued after all its blockers.
                brain.PushTask(new CharacterTaskMoveTo(targets[i]));
            }
        }

        void ActivateNextTrigger()
        {
            // Activates the trigger and then advances, so each call uses the next trigger in array
            // order.
            skipTriggers[currentTrigger].SetActive(true);
            currentTrigger += 1;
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
