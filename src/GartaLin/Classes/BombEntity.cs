/*
 * A map resource with a restore timer that counts down only while it is at level 0, running and
 * not paused. Awake starts a looping sound if the bomb begins running. KernelLoaded builds one
 * child visual per level, shows the time bar and listens for finished tasks, so completing the
 * task on the trigger object starts a dormant bomb. OnUpdate lowers the timer, at half speed under
 * SLOW_BOMBS equipment, and publishes progress. When the timer runs out it stops the sound, hides
 * the bar, levels up, plays the explosion and optional FX and calls CheckInputEnter. Worker task
 * status pauses and resumes the timer and sound.
 */
using System.Linq;
using GartaLin.Components;
using GartaLin.Services;
using UniRx;
using UnityEngine;

namespace GartaLin.Classes
{
    public class BombEntity : ResourceMapEntity
    {
        public Animator animator;

        public int level;

        public string sound = "bomb_timer_1";

        public string fxRestore;

        public GameObject trigger;

        public bool isRunning = true;

        float timeout;

        float maxTimeout;

        private bool isPaused = false;

        private AudioPoolable bombSound;
        private EquipmentService equipmentService;

        public override void Awake()
        {
            base.Awake();
            // Assigned after base.Awake, so this value stands whatever base.Awake sets.
            deactivateOnFinished = true;

            if (isRunning)
            {
                // The looping sound handle is kept so it can be paused, resumed and stopped later.
                bombSound = SoundManager.GetInstance().PlaySound(sound, true, -1);
            }
        }

        /// <summary>
        /// One child transform per level, indexed in hierarchy order; SetState(level) shows the
        /// matching one.
        /// </summary>
        protected Transform[] stateTransforms;

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            InitializeStates();
            OnLevelInitialize();

            if (isRunning)
            {
                Publish(new ShowTimeBarCmd() { target = this });
            }

            UpdateSimpleBar();

            this.OnEvent<EventTaskCompleted>()
                .Subscribe(x =>
                {
                    // Reacts only to tasks on the trigger object, and only while this bomb is
                    // active.
                    if (x.target.GetGameObject() == trigger && this.gameObject.activeSelf)
                    {
                        Debug.Log("Start bomb running");

                        StartRun();
                    }

                });


            // Resolved after the subscription. OnUpdate null-checks it, so ticks before this point
            // count down at full speed.
            equipmentService = uFrame.Kernel.uFrameKernel.Container.Resolve<EquipmentService>();
        }

        public void StartRun()
        {
            // The guard keeps repeated triggers from restarting the animation or the sound, or
            // showing the bar again.
            if (!this.isRunning)
            {
                if (animator != null)
                {
                    animator.SetTrigger("start");
                    animator.speed = 1;
                }

                this.isRunning = true;

                bombSound = SoundManager.GetInstance().PlaySound(sound, true, -1);
                Publish(new ShowTimeBarCmd() { target = this });
            }

        }

        public virtual void OnLevelInitialize()
        {
            SetState(level);
        }


        public virtual void SetState(int idx)
        {
            // Activates only the child whose index equals idx. An idx outside the range hides
            // every child.
            for (int i = 0; i < stateTransforms.Length; i++)
            {
                stateTransforms[i].gameObject.SetActive(i == idx);
            }
        }

        public virtual void InitializeStates()
        {
            var states = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                states.Add(t);
                // Every child starts hidden; OnLevelInitialize then shows the one for the current
                // level.
                states[i].gameObject.SetActive(false);
            }
            stateTransforms = states.ToArray();
        }

        public void ResetConfig()
        {
            _config = null;
        }

        public virtual void OnLevelIncrease()
        {
            SetState(level);
        }

        public virtual void LevelUp()
        {
            // The level is raised before OnLevelIncrease, so SetState shows the new level's
            // visual. ResetConfig and LoadConfig come after, and GetConfigKey includes the level.
            this.level++;
            OnLevelIncrease();
            ResetConfig();
            LoadConfig();
        }

        public override void LoadConfig()
        {
            base.LoadConfig();

            // Read from "restoretime", which defaults to 0. With 0 the countdown condition in
            // OnUpdate is never met. maxTimeout keeps the full value for the progress ratio.
            timeout = config.GetInt("restoretime", 0);
            maxTimeout = timeout;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Only level 0 counts down, and LevelUp moves the bomb off level 0, so the timer fires
            // once. With a restoretime of 10 and SLOW_BOMBS equipped, each frame subtracts half of
            // deltaTime, so the bomb expires after 20 seconds.
            if (!isPaused && isRunning && level == 0 && timeout > 0)
            {
                timeout -= equipmentService != null && equipmentService.GetCurrentEquipment() == EquipmentService.eEquipmentType.SLOW_BOMBS ? Time.deltaTime/2 : Time.deltaTime;
                if (timeout <= 0)
                {
                    if (bombSound)
                    {
                        bombSound.Stop();
                    }

                    Publish(new HideTimeBarCmd() {target = this});

                    LevelUp();

                    SoundManager.GetInstance().PlaySound("explosion_3");

                    if (!string.IsNullOrEmpty(fxRestore))
                    {
                        Publish(new PlayFXCmd {fxName = fxRestore, position = GetFXPosition(), owner = this});
                    }

                    CheckInputEnter();
                }
                else
                {
                    UpdateSimpleBar();
                }
            }

        }

        public override string GetConfigKey(int overrideLevel = -1)
        {
            // An id "x" gives "x__0" at level 0; passing overrideLevel 2 gives "x__2" whatever the
            // current level.
            return id + "__" + (overrideLevel < 0 ? level : overrideLevel);
        }

        void UpdateSimpleBar()
        {
            // Reports the remaining fraction: 10 of 10 gives 1, and it falls toward 0 as the timer
            // runs.
            Publish(new UpdateTimebarProgressCmd() {target = this, progress = timeout/maxTimeout});
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);

            // Only affects a level-0 bomb. PENDING and NONE hide the bar; CANCELLED shows it again
            // with fresh progress.
            if (level == 0)
            {
                if (taskStatus == Task.eTaskStatus.PENDING || taskStatus == Task.eTaskStatus.NONE)
                {
                    Publish(new HideTimeBarCmd() { target = this });
                }
                else if (taskStatus == Task.eTaskStatus.CANCELLED)
                {
                    Publish(new ShowTimeBarCmd() { target = this });
                    UpdateSimpleBar();
                }

                // Every status except CANCELLED pauses the timer and sound, including RUNNING and
                // FINISHED. CANCELLED resumes both.
                if (taskStatus != Task.eTaskStatus.CANCELLED)
                {
                    if (bombSound != null)
                    {
                        bombSound.Pause();
                    }
                    Pause(true);
                }
                else
                {
                    if (bombSound != null)
                    {
                        bombSound.Continue();
                    }
                    Pause(false);
                }


            }
        }

        public void Pause(bool toggle)
        {
            if (animator != null)
            {
                // Speed 0 freezes the animation; isPaused stops the countdown in OnUpdate.
                animator.speed = toggle ? 0 : 1;
            }
            isPaused = toggle;
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            // The achievement counts only when the task finishes while the bomb is still at level
            // 0.
            if (level == 0)
            {
                Publish(new AchievementCounterEvent() { ev = "BOMB_REMOVED" });
            }

            if (bombSound != null)
            {
                bombSound.Stop();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops the looping timer sound so it does not outlive the object.
            if (bombSound != null)
            {
                bombSound.Stop();
            }
        }
    }
}
