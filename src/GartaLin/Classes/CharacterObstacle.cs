/*
 * Runs a small state machine for a map obstacle that waits, walks to a target, stands there until
 * its task resolves and then runs back home. OnUpdate advances the states each frame; task status
 * callbacks, level win and Runaway switch them from outside. While it is enabled and under input,
 * it publishes a moved event every frame. Pause events freeze its animator.
 */
namespace GartaLin.Classes
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using GartaLin;
    using GartaLin.Events;
    using GartaLin.Services;
    using UniRx;
    using UnityEngine;

    public class CharacterObstacle : CharacterMapEntity
    {
        /// <summary>
        /// Starts as WAITING, the enum's first value, so the first countdown runs from the wait
        /// time picked in Awake.
        /// </summary>
        private eState state;
        public float waitTimeMin;
        public float waitTimeMax;
        private float waitTime;
        private Vector3 homePosition;
        public GameObject target;
        public GameObject[] multipleTargets;
        private bool isUnderInput;
        private TaskService taskService;

        public override void Awake()
        {
            base.Awake();
            // For example, a min of 2 and a max of 5 give a first wait between 2 and 5 seconds.
            this.waitTime = UnityEngine.Random.Range(this.waitTimeMin, this.waitTimeMax);
            this.homePosition = base.transform.position;
            Animator animator = base.GetComponent<Animator>();
            this.OnEvent<PauseEvent>().Subscribe<PauseEvent>(delegate (PauseEvent x) {
                // The animator is fetched once in Awake; without one, pause events change nothing.
                if (((animator != null) ))
                {
                    if ((x.flag))
                    {
                        animator.speed = 0f;
                    }
                    else
                    {
                        animator.speed = 1f;
                    }
                }
            });
            this.OnEvent<LevelGameWin>().Subscribe<LevelGameWin>(delegate (LevelGameWin x) {
                this.Runaway();
            });
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            this.taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>(null, false);
        }

        public override void OnInputEnter()
        {
            base.OnInputEnter();
            this.isUnderInput = true;
        }

        public override void OnInputExit()
        {
            base.OnInputExit();
            this.isUnderInput = false;
        }

        private void OnScaryWorker(Vector3 target)
        {
            // Reacts only while standing; it sets a 1 s SCARY countdown after which OnUpdate
            // returns it to STAY.
            if ((this.state == eState.STAY))
            {
                this.state = eState.SCARY;
                this.mover.LookAt(target);
                base.GetComponent<Animator>().SetTrigger("scary");
                this.waitTime = 1f;
            }
        }

        private GameObject GetTarget()
        {
            // With multipleTargets the list is shuffled and the first reachable entry is returned,
            // or null when none is reachable, which makes OnUpdate roll a new wait; with no list
            // the single target field is returned as it is.
            if (((this.multipleTargets != null) && (this.multipleTargets.Length > 0)))
            {
                PathService pathService = uFrame.Kernel.uFrameKernel.Container.Resolve<PathService>(null, false);
                System.Random rnd = new System.Random();
                // Ordering by a random key per element shuffles into a new array; multipleTargets
                // keeps its order.
                GameObject[] shuffledTargets = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(this.multipleTargets, x => rnd.Next()));
                for (int i = 0; i < shuffledTargets.Length; i++)
                {
                    if (pathService.PathIsValidAndUnblockedInclusive(base.gameObject, shuffledTargets[i]))
                    {
                        return shuffledTargets[i];
                    }
                }
                return null;
            }
            return this.target;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if ((this.state == eState.WAITING))
            {
                this.waitTime -= Time.deltaTime;
                if ((this.waitTime <= 0f))
                {
                    GameObject target = this.GetTarget();
                    if ((target != null))
                    {
                        this.state = eState.MOVE_TO;
                        this.mover.MoveTo(this.GetTarget(), 0, false);
                        this.isEnabled = true;
                    }
                    else
                    {
                        // No reachable target: wait another random interval and try again.
                        this.waitTime = UnityEngine.Random.Range(this.waitTimeMin, this.waitTimeMax);
                    }
                }
            }
            else
            {
                if ((this.state == eState.MOVE_TO))
                {
                    // A mover with no target means the obstacle has arrived; it stands, becomes
                    // enabled and calls CheckInputEnter.
                    if (!this.mover.IsHaveTarget())
                    {
                        this.state = eState.STAY;
                        this.isEnabled = true;
                        this.CheckInputEnter();
                    }
                }
                else
                {
                    if ((this.state == eState.RUNAWAY))
                    {
                        if (!this.mover.IsHaveTarget())
                        {
                            // Back home: a fresh random wait restarts the cycle.
                            this.waitTime = UnityEngine.Random.Range(this.waitTimeMin, this.waitTimeMax);
                            this.state = eState.WAITING;
                        }
                    }
                    else
                    {
                        if ((this.state == eState.SCARY))
                        {
                            this.waitTime -= Time.deltaTime;
                            if ((this.waitTime <= 0f))
                            {
                                this.state = eState.STAY;
                            }
                        }
                    }
                }
            }
            // Published every frame while both flags hold, not once.
            if ((this.isEnabled && this.isUnderInput))
            {
                this.Publish(new EventObjectMoved { target = this });
            }
        }

        public void Runaway()
        {
            this.state = eState.RUNAWAY;
            // Heads to the position recorded in Awake and disables itself, so no moved events are
            // published on the way back.
            this.mover.MoveTo(this.homePosition, false);
            this.isEnabled = false;
        }

        public override void OnTaskStatus(GartaLin.Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            // DONE or PENDING stops movement and holds the obstacle in STAY; CANCELLED sets
            // WAITING with a zero wait, so the next update looks for a target right away.
            if (((taskStatus == Task.eTaskStatus.DONE) || (taskStatus == Task.eTaskStatus.PENDING)))
            {
                this.mover.Clear();
                this.state = eState.STAY;
            }
            else
            {
                if ((taskStatus == Task.eTaskStatus.CANCELLED))
                {
                    this.state = eState.WAITING;
                    this.waitTime = 0f;
                }
            }
        }

        public override void OnTaskFinished()
        {
            // Once its task finishes, the obstacle runs home and counts one THIEF_AWAY
            // achievement.
            this.Runaway();
            this.Publish(new GartaLin.Services.AchievementCounterEvent { count = 1, ev = "THIEF_AWAY" });
        }

        private void ScaryMe()
        {
            this.Runaway();
        }

        public enum eState
        {
            WAITING,
            MOVE_TO,
            STAY,
            RUNAWAY,
            SCARY
        }
    }
}
