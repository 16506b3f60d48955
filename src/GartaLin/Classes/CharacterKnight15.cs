/*
 * Drives a scripted knight: after the path loads it strikes and knocks its cap off, then walks to
 * each target in turn and clears every blocker on the way. At each blocker it plays its work
 * animation and waits until Skip is called, then completes the blocker's task itself. Animator
 * events reach the blocker it is working on through currentTask.
 */
namespace GartaLin.Classes
{
    using System.Collections.Generic;
    using System.Linq;
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UniRx;
    using UnityEngine;

    public class CharacterKnight15 : CharacterEntity
    {
        public GameObject[] targets;
        public GameObject cap;
        private ITaskTarget currentTask;
        /// <summary>
        /// Set to true on reaching each blocker; only Skip clears it, which releases the wait at
        /// that blocker.
        /// </summary>
        private bool isWaiting = true;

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
            // currentTask is null until the first blocker is reached.
            if (this.currentTask != null)
            {
                this.currentTask.OnWorkerAnimatorEvent(ev);
            }
        }

        public void Hit()
        {
            GartaLin.Services.SoundManager.GetInstance().PlaySound("explosion_3", false, -1f);
            // The effect takes the cap's position, read before the cap is hidden.
            this.Publish(new GartaLin.Services.PlayFXCmd {
                position = this.cap.transform.position,
                fxName = "fx-barrier-big-hit"
            });
            this.cap.gameObject.SetActive(false);
            iTween.ShakePosition(Camera.main.gameObject, (Vector3.one * 0.2f), 0.3f);
        }

        public void OnPathLoaded()
        {
            this.mover.LookAt(base.transform.position + Vector3.down);
            // Opening chain: wait 0.8 s, action on, wait 1 s, Hit, wait 0.3 s, action off; 0.8 + 1
            // = 1.8 s of waits come before the strike.
            this.brain.PushTask(new CharacterTaskTimeout(0.8f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
               GetComponent<Animator>().SetBool("action", true);
            }));
            this.brain.PushTask(new CharacterTaskTimeout(1f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                this.Hit();
            }));
            this.brain.PushTask(new CharacterTaskTimeout(0.3f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                GetComponent<Animator>().SetBool("action", false);
            }));
            for (int i = 0; i < this.targets.Length; i++)
            {
                // Paths are requested now, while the tasks are built, so the blockers are those on
                // the path when it loads.
                PathRequestEvent ev = new PathRequestEvent();
                ev.from = base.gameObject;
                ev.to = this.targets[i];
                this.Publish<PathRequestEvent>(ev);
                if (((ev.result != null) && ev.result.IsValid()))
                {
                    // Each blocker adds six tasks: walk to it, mark it current and set waiting,
                    // animate, wait for Skip, stop animating, then simulate its completion; a path
                    // with two blockers adds 12 tasks before the walk to the target.
                    List<GameObject> allBlockerObjects = ev.result.GetAllBlockerObjects();
                    for (int j = 0; j < allBlockerObjects.Count; j++)
                    {
                        if ((allBlockerObjects[j] != null))
                        {
                            // Declared inside the loop, so each closure captures its own blocker
                            // rather than the last one.
                            ITaskTarget target = allBlockerObjects[j].GetComponent<ITaskTarget>();
                            this.brain.PushTask(new CharacterTaskMoveTo(allBlockerObjects[j], 0, true));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                                this.isWaiting = true;
                                this.currentTask = target;
                            }));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                                GetComponent<Animator>().SetBool("action", true);
                            }));
                            this.brain.PushTask(new CharacterTaskWaitCondition(delegate (CharacterEntity x) {
                                return !this.isWaiting;
                            }));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                               GetComponent<Animator>().SetBool("action", false);
                            }));
                            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                                (target as ResourceMapEntity).SimulateTaskComplete();
                            }));
                        }
                    }
                }
                // The walk to the target is pushed even when the path request fails or finds no
                // blockers.
                this.brain.PushTask(new CharacterTaskMoveTo(this.targets[i], 0, true));
            }
        }

        public void Skip()
        {
            this.isWaiting = false;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }

        
    }
}
