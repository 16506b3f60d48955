/*
 * Once the path loads, walks the character to each target in turn. At every blocker on a target's
 * path it plays its work animation for a time set by that blocker and then completes the blocker's
 * task itself. The blocker being worked on is kept in currentTask so animator events reach it.
 */
namespace GartaLin.Classes
{
    using System.Collections.Generic;
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UniRx;
    using UnityEngine;

    public class CharacterPathCleaner : CharacterEntity
    {
        public GameObject[] targets;
        private ITaskTarget currentTask;

        public override void Awake()
        {
            base.Awake();
            this.OnEvent<EventPathLoaded>().Subscribe<EventPathLoaded>(delegate (EventPathLoaded x) {
                this.OnPathLoaded();
            });
        }

        public override void OnAnimatorEvent(string ev)
        {
            base.OnAnimatorEvent(ev);
            // Animator events go to the blocker most recently set by the task chain.
            this.currentTask.OnWorkerAnimatorEvent(ev);
        }

        public void OnPathLoaded()
        {
            for (int i = 0; i < this.targets.Length; i++)
            {
                PathRequestEvent ev = new PathRequestEvent();
                ev.from = base.gameObject;
                ev.to = this.targets[i];
                this.Publish<PathRequestEvent>(ev);
                // Blockers come from a path request made now, while tasks are built; a failed
                // request queues only the walk to the target.
                if (((ev.result != null) && ev.result.IsValid()))
                {
                    List<GameObject> allBlockerObjects = ev.result.GetAllBlockerObjects();
                    for (int j = 0; j < allBlockerObjects.Count; j++)
                    {
                        if ((allBlockerObjects[j] != null))
                        {
                            // Declared inside the loop, so each closure captures its own blocker.
                            ITaskTarget target = allBlockerObjects[j].GetComponent<ITaskTarget>();
                            this.brain.PushTask(new CharacterTaskMoveTo(allBlockerObjects[j], 0, true));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                                this.currentTask = target;
                            }));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                               GetComponent<Animator>().SetBool("action", true);
                            }));
                            // Work lasts 3 s per interaction, read when the task is queued: a
                            // blocker with an interact count of 2 keeps the animation on for 6 s.
                            this.brain.PushTask(new CharacterTaskTimeout(target.GetInteractCount() * 3f));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                               GetComponent<Animator>().SetBool("action", false);
                            }));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                                (target as ResourceMapEntity).SimulateTaskComplete();
                            }));
                        }
                    }
                }
                this.brain.PushTask(new CharacterTaskMoveTo(this.targets[i], 0, true));
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }
    }
}
