/*
 * Drives one in-game character through queued steps: carrying out an assigned task, returning
 * home, fleeing home when scared, and a celebration on level win. Each behaviour is built by
 * pushing steps onto the brain in order, and the brain runs them one after another. Those steps
 * read and write the shared fields workerStatus, currentTask, resourceBag, isScared and _inHome.
 * Movement speed is derived on demand: FREE maps to walk speed and BUSY to run speed, then spell,
 * equipment, win-mode and slowdown factors are applied. Events that change any of those inputs
 * call mover.UpdateSpeed. KernelLoaded must run before the per-frame OnUpdate, because it resolves
 * the animator and the services that the speed and FX code read.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using uFrame.Kernel;
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using GartaLin.Components;

namespace GartaLin.Classes
{
    public class WorkerEntity : CharacterEntity
    {
        /// <summary>
        /// FREE gives walk speed, the free_mode animator flag and idle animations. BUSY gives run
        /// speed and blocks idles.
        /// </summary>
        public enum eWorkerStatus
        {
            FREE,
            BUSY
        }
        /// <summary>
        /// Matched against ordered tasks by TaskService. MAINHERO gets special handling in CanMove,
        /// the run-speed equipment bonus and the win sequence, while WORKER skips the exit-home
        /// step at the start of the win sequence.
        /// </summary>
        public enum eWorkerType
        {
            WORKER,
            MAINHERO,   

            CUSTOM1,
            CUSTOM2,
            CUSTOM3,
            CUSTOM4,
            CUSTOM5,
            CUSTOM6,
            CUSTOM7,
            CUSTOM8,
            CUSTOM9,
            CITIZEN,
            ALLWORKERS
        }
        /// <summary>
        /// GetCurrentSpeed maps WALK to walk speed and RUN to run speed. Any other value, such as
        /// PANDA, falls back to walk speed.
        /// </summary>
        public enum eMovingState
        {
            WALK,
            RUN,
            PANDA
        }

        /// <summary>
        /// Set by StartScary and cleared only by the last step it queues. While true, both
        /// StartScary and CanBeScared refuse a new scare.
        /// </summary>
        private bool isScared = false;

        /// <summary>
        /// Minimum real-time seconds between footstep sounds. The timestamp it is compared with is
        /// static, so the limit covers all workers together.
        /// </summary>
        private const float footstepSoundTimeoutMax = 8f;

        public EquipmentService equipmentService;
        public SpellService spellService;

        public SpriteRenderer miscShadow;
        public LivingBuilding home;
        /// <summary>
        /// Slot passed to the move steps toward home. It is set to 0 when the main building becomes
        /// the default home.
        /// </summary>
        public int homeSlot;

        public bool isOnLadder;
        /// <summary>
        /// When false, the win sequence never walks to the exit marker, even if one exists.
        /// </summary>
        public bool isNeedMoveToExit = true;

        public SpriteRenderer scaryIndicator;
        public Animator animator;
        public eWorkerType workerType = eWorkerType.WORKER;

        public LocationService.ELocation Location;

        public float walkSpeed = 1f;
        public float runSpeed = 2f;

        public eWorkerStatus workerStatus = eWorkerStatus.FREE;
        protected Task currentTask = null;
        /// <summary>
        /// Null or empty means the worker carries nothing. It feeds the have_bag animator value,
        /// the aura effect and DropBag.
        /// </summary>
        private Resource[] resourceBag = null;

        /// <summary>
        /// False keeps the worker visible: it does not enter home on spawn, it plays the hello
        /// trigger at level start and it runs idle animations.
        /// </summary>
        public bool isNeedHideHome = true;
        /// <summary>
        /// Negative means the moving state comes from workerStatus. Otherwise the value is cast to
        /// eMovingState, so 1 forces RUN even while the worker is FREE.
        /// </summary>
        public int overrideMovingState = -1;

        public SpriteRenderer spriteRenderer;

        /// <summary>
        /// These multipliers are defaults that LoadConfig overwrites. When the equipment key is
        /// missing, LoadConfig sets 1.1, so the 1.2 here holds only until LoadConfig runs.
        /// </summary>
        private float spellRunFastMultiplier = 1.5f;
        private float spellWorkFastMultiplier = 2f;
        private float equipmentSpeedMultiplier = 1.2f;
        /// <summary>
        /// 1 normally and 0.5 during the slowdown effect. It multiplies walk, run and animator
        /// speed, so a run speed of 2 drops to 1.
        /// </summary>
        private float slowDownFactor = 1f;

        public FXEntity fx_Walk;
        public FXEntity fx_Run;
        public FXEntity fx_Aura;

        /// <summary>
        /// Turned on by a win-sequence step after the worker leaves home. It doubles the base run
        /// speed and the fallback animator speed.
        /// </summary>
        public bool isLevelWinMode = false;

        private Timer idleTimer = null;

        public float idleTimerMin = 5f;
        public float idleTimerMax = 15f;

        private TaskService taskService;

        /// <summary>
        /// Number of idle animation variants. Zero disables idles, and idle_type is drawn from 0 to
        /// idleCount-1, so 3 gives 0, 1 or 2.
        /// </summary>
        public int idleCount = 0;

        /// <summary>
        /// Static, so one worker's footstep sound suppresses footsteps from every other worker for
        /// the timeout.
        /// </summary>
        static float footstepSoundTimeout = 0;
        /// <summary>
        /// True between EnterHome and ExitHome. SetupExitHomeTask uses it to stagger workers
        /// leaving home.
        /// </summary>
        private bool _inHome;

        /// <summary>
        /// The mover is asked to update its speed so a walk already in progress picks up the halved
        /// factor. The null check covers calls made before the mover exists.
        /// </summary>
        private void OnSlowdownEffectStart()
        {
            slowDownFactor = 0.5f;
            if (mover != null)
                mover.UpdateSpeed();
        }

        private void OnSlowdownEffectStop()
        {
            slowDownFactor = 1f;
            if (mover != null)
                mover.UpdateSpeed();
        }

        public override void Awake()
        {
            base.Awake();
            // Each worker starts with its own random delay between idleTimerMin and idleTimerMax
            // before the first idle animation.
            idleTimer = new Timer(UnityEngine.Random.Range(idleTimerMin, idleTimerMax));
            // The shadow child is optional, and Hide and Show skip it when it is absent.
            var tf = transform.Find("Misc_Shadow");
            if (tf != null)
            {
                miscShadow = tf.GetComponent<SpriteRenderer>();
            }

            spriteRenderer = GetComponent<SpriteRenderer>();

            // Pausing freezes animations by setting the animator speed to 0 rather than disabling
            // the animator.
            this.OnEvent<PauseEvent>()
                .Subscribe(x =>
                {
                    if (animator != null)
                    {
                        if (x.flag)
                            animator.speed = 0f;
                        else
                            animator.speed = 1f;
                    }
                });
        }

        public void Hide()
        {
            spriteRenderer.enabled = false;
            if (miscShadow != null)
                miscShadow.enabled = false;
        }

        public void Show()
        {
            spriteRenderer.enabled = true;
            if (miscShadow != null)
                miscShadow.enabled = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Changes only the alpha channel of every renderer in spriteRenderers and leaves its RGB
        /// as it was.
        /// </summary>
        public void SetAlpha(float v)
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                var c = spriteRenderers[i].color;
                c.a = v;
                spriteRenderers[i].color = c;
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            animator = GetComponent<Animator>();
            spellService = uFrameKernel.Container.Resolve<SpellService>();
            equipmentService = uFrameKernel.Container.Resolve<EquipmentService>();

            // Only visible workers wave at level start. Any exception, such as from a missing
            // animator, is swallowed.
            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                try
                {
                    if (isNeedHideHome == false)
                        animator.SetTrigger("hello");
                }
                catch (Exception)
                {
                }
            });

            // Equipment and RUN_FAST changes alter GetRunSpeed, so the mover is refreshed to use
            // the new value.
            this.OnEvent<ChangeEquipmentEvent>().Subscribe(x =>
            {
                mover.UpdateSpeed(); 
            });

            this.OnEvent<OnSpellStartedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.RUN_FAST)
                {
                    mover.UpdateSpeed();
                }
            });

            this.OnEvent<OnSpellStoppedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.RUN_FAST)
                {
                    mover.UpdateSpeed();
                }
            });

            this.OnEvent<LevelGameWin>().Subscribe(x =>
            {
                try
                {
                    // Coroutines cannot start on an inactive object. A MissingReferenceException
                    // from an already destroyed worker is swallowed.
                    if (gameObject.activeSelf)
                        StartCoroutine(OnLevelWin());
                }
                catch (MissingReferenceException)
                {
                }
                
            });            

            // A worker with no home is treated as a new arrival. It is kept BUSY and given the
            // main building, slot 0, as its home. It then waits for a path there, registers
            // itself, becomes FREE, walks home and, if needed, goes inside.
            if (home == null)
            {
                workerStatus = eWorkerStatus.BUSY;
                var mainHome = FindObjectOfType<MainBuilding>();

                home = mainHome;
                homeSlot = 0;

                brain.PushTask(new CharacterTaskWaitForPath(home.gameObject));
                brain.PushTask(new CharacterFunctionTask(character => 
                {
                    // Registration is queued after the path wait, so the worker is registered only
                    // once a path home exists.
                    Publish(new RegisterWorkerCmd { worker = character.GetComponent<WorkerEntity>() });
                }));              
                brain.PushTask(new CharacterFunctionTask(character =>
                {                   
                    (character as WorkerEntity).workerStatus = eWorkerStatus.FREE;
                }));
                brain.PushTask(new CharacterTaskMoveTo(home.GetGameObject(), homeSlot, true));

                if (isNeedHideHome)
                    brain.PushTask(new CharacterTaskEnterHome());
            }

            // Resolved last. IsHaveOrderedTaskForMe resolves TaskService itself if this field is
            // still null.
            taskService = uFrameKernel.Container.Resolve<TaskService>();
        }

        /// <summary>
        /// Waits one frame, then does nothing if a Cutscene is present. Otherwise it discards the
        /// carried bag without delivering it and replaces all queued steps with the celebration.
        /// </summary>
        public virtual IEnumerator OnLevelWin()
        {
            yield return null;
            var cutScene = FindObjectOfType<Cutscene>();
            if (cutScene == null)
            {
                SetCarrying(null);

                brain.Reset();
                mover.Clear();


                // Plain WORKER types get no exit-home step here, so they dance from wherever they
                // stand.
                if (workerType != eWorkerType.WORKER)
                    brain.PushTask(new CharacterTaskExitHome());

                brain.PushTask(new CharacterFunctionTask(character =>
                {
                    (character as WorkerEntity).workerStatus = eWorkerStatus.BUSY;
                    var anim = character.GetComponent<Animator>();
                    anim.SetBool("action", false);
                    anim.SetBool("dancing", true);
                }));


                // A random pause of 1 to 2.5 seconds lets workers' dances end at different times.
                brain.PushTask(new CharacterTaskTimeout(UnityEngine.Random.Range(1f, 2.5f)));

                var exitObject = FindObjectsOfType<MapEntity>().Where(x => x.guid == "exitmarker").FirstOrDefault();

                if (exitObject == null || !isNeedMoveToExit)
                {
                    if (workerType == eWorkerType.MAINHERO)
                    {
                        brain.PushTask(new CharacterFunctionTask(x =>
                        {
                            Publish(new HeroAnimationWinFinish());
                        }));
                    }
                }
                else // have exit room
                {
                    // req.result is read right after Publish, so the path must be filled in while
                    // Publish is running.
                    PathRequestEvent req = new PathRequestEvent();

                    req.from = FindObjectOfType<MainBuilding>().gameObject;
                    req.to = exitObject.gameObject;

                    Publish(req);

                    // Only a valid, unblocked path from the main building to the exit leads to the
                    // walk out. Otherwise only the main hero signals that its win animation is
                    // finished.
                    if (req.result != null && req.result.IsValid() && !req.result.IsBlocked())
                    {
                        brain.PushTask(new CharacterFunctionTask(character =>
                        {
                            var anim = character.GetComponent<Animator>();
                            anim.SetBool("dancing", false);
                        }));

                        brain.PushTask(new CharacterTaskExitHome());

                        brain.PushTask(new CharacterFunctionTask(c => 
                        {
                            // Set as a queued step so the doubled speed applies only to the walk
                            // toward the exit, which happens while the worker is still BUSY and
                            // therefore running.
                            isLevelWinMode = true;
                        }));

                        // A main hero whose home has its own Mover rides it: the hero enters the
                        // home, the home moves to the exit, and the brain waits until that mover
                        // has no target before signalling finish.
                        if (workerType == eWorkerType.MAINHERO && home != null && home.gameObject.GetComponent<Mover>() != null)
                        {
                            brain.PushTask(new CharacterTaskMoveTo(home.gameObject, 0, true));
                            brain.PushTask(new CharacterTaskEnterHome());
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {                                
                                // This local refers to the home's Mover, not the worker's own
                                // mover field.
                                var mover = home.GetComponent<Mover>();
                                if (mover != null)
                                {                                       
                                    mover.MoveTo(exitObject.gameObject, 0, true);
                                }                                                                
                            }));
                           
                            brain.PushTask(new CharacterTaskWaitCondition(x =>
                            {
                                var mover = home.GetComponent<Mover>();
                                if (mover == null || !mover.IsHaveTarget())
                                {
                                    return true;
                                }                                
                                return false;
                            }));

                            brain.PushTask(new CharacterFunctionTask(x => 
                            {
                                Publish(new HeroAnimationWinFinish());
                            }));
                        }
                        else
                        {
                            brain.PushTask(new CharacterTaskMoveTo(exitObject.gameObject, 0, true));
                            if (workerType == eWorkerType.MAINHERO)
                            {
                                brain.PushTask(new CharacterFunctionTask(x => 
                                {
                                    Publish(new HeroAnimationWinFinish());
                                }));
                            }
                        }

                        
                    }
                    else
                    {
                        if (workerType == eWorkerType.MAINHERO)
                        {
                            brain.PushTask(new CharacterFunctionTask(x =>
                            {
                                Publish(new HeroAnimationWinFinish());
                            }));
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Per-character speeds use keys built from id, so an id of miner reads miner.walkspeed.
        /// The shared multiplier keys apply to every worker.
        /// </summary>
        public override void LoadConfig()
        {
            base.LoadConfig();
            walkSpeed = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat(string.Format("{0}.walkspeed", id), 1f);
            runSpeed = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat(string.Format("{0}.runspeed", id), 2f);
            spellRunFastMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.run_fast.multiplier", 1.5f);
            spellWorkFastMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.work_fast.multiplier", 2f);
            equipmentSpeedMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("equipment.run_fast.multiplier", 1.1f);
        }

        /// <summary>
        /// Scares only when the current task can still be cancelled. Tasks in any status other than
        /// the four listed are cancelled through TaskService by their target, and a worker with no
        /// task is scared directly.
        /// </summary>
        public virtual void StartScary()
        {            
            if (isScared == false)
            {
                if (currentTask != null)
                {
                    // A task that is already waiting for others, running, finished or cancelled
                    // blocks the scare entirely: the method returns before setting isScared, so
                    // the worker keeps working and can be scared again later.
                    if (currentTask.status != Task.eTaskStatus.WAITING_OTHERS
                        && currentTask.status != Task.eTaskStatus.RUNNING
                        && currentTask.status != Task.eTaskStatus.FINISHED
                        && currentTask.status != Task.eTaskStatus.CANCELLED)
                    {
                        taskService.TryCancelTask(currentTask.target);
                    }
                    else
                    {
                        return;
                    }
                }

                isScared = true;
                if (scaryIndicator != null)
                    scaryIndicator.enabled = true;

                

                // Clears any steps the cancelled task had queued before the flee steps are pushed.
                ResetBrain();
                workerStatus = eWorkerStatus.BUSY;

                // A carried bag is handed in before going home, so resources are not lost to the
                // scare.
                if (IsCarryingAnything())
                    brain.PushTask(new CharacterReturnResourcesTask());
                brain.PushTask(new CharacterTaskReturnHome());
                // Runs last in the queue, so isScared stays true and the indicator stays lit
                // until the worker has reached home; StartScary ignores repeat calls until then.
                brain.PushTask(new CharacterFunctionTask(character => 
                {
                    var worker = character as WorkerEntity;
                    worker.workerStatus = eWorkerStatus.FREE;
                    worker.isScared = false;                   
                    if (worker.scaryIndicator != null)
                        worker.scaryIndicator.enabled = false;      
                }));

                
            }
        }


        /// <summary>
        /// Does nothing for tasks at home. A worker inside home waits slotIndex times 0.25 seconds
        /// before exiting, so slot 2 leaves after 0.5 seconds and workers do not emerge together.
        /// </summary>
        public virtual void SetupExitHomeTask(Task task)
        {
            if (task.target == home)
                return;

            if (task != null && _inHome)
                brain.PushTask(new CharacterTaskTimeout(task.slotIndex * 0.25f));

            brain.PushTask(new CharacterTaskExitHome());
        }
        /// <summary>
        /// Builds the whole task pipeline in one go: exit home, move to the target, mark
        /// WaitingOthers, the target's pre-steps, wait for co-workers, mark Running, the target's
        /// work steps, then CompleteTask. After that comes either carrying produce home or freeing
        /// the worker.
        /// </summary>
        public virtual void StartTask(Task task)
        {
            ResetBrain();
            workerStatus = eWorkerStatus.BUSY;
            currentTask = task;
            task.Preparing();          

            SetupExitHomeTask(task);

            if (task.target == home || task.target.GetGameObject().GetComponent<DungeonEnter>())
            {
                // Home and DungeonEnter targets use the fast move at speed 12. Slot -1 is used
                // when the target takes a single worker or is home; otherwise the task's own slot
                // is used.
                brain.PushTask(new CharacterTaskFastMoveTo(task.target.GetGameObject(), 12f, task.target.GetWorkerCount() == 1 || task.target == home ? -1 : task.slotIndex));
            }
            else
            {
                brain.PushTask(new CharacterTaskMoveTo(task.target.GetGameObject(), task.target.GetWorkerCount() == 1 || task.target == home ? -1 : task.slotIndex, true));
            }
            // The step reads GetCurrentTask when it runs, so it acts on whatever currentTask holds
            // at that moment.
            brain.PushTask(new CharacterFunctionTask(character => {
                (character as WorkerEntity).GetCurrentTask().WaitingOthers();
            }));
            // The target inserts its own steps here, between the WaitingOthers mark and the wait
            // for co-workers.
            task.target.SetupPreTask(brain);

            brain.PushTask(new CharacterWaitOthersTask());

            brain.PushTask(new CharacterFunctionTask(character => {
                (character as WorkerEntity).GetCurrentTask().Running();
            }));
            task.target.SetupTask(brain);
            brain.PushTask(new CharacterFunctionTask(character => {
                (character as WorkerEntity).CompleteTask();
            }));


            // Only the slot-0 worker on a non-building target that has produce carries it back. It
            // becomes FREE before walking home, so it walks rather than runs.
            if (!(task.target is BaseBuilding) && task.target.GetProduce() != null && task.target.GetProduce().Length > 0 && task.slotIndex == 0)
            {
                brain.PushTask(new CharacterReturnResourcesTask());
                brain.PushTask(new CharacterFunctionTask(character => {
                    (character as WorkerEntity).workerStatus = eWorkerStatus.FREE;
                }));
                brain.PushTask(new CharacterTaskReturnHome());
            }            
            else
            {
                // For DungeonEnter targets nothing follows CompleteTask, so the worker is left
                // where it is.
                if (!(task.target is DungeonEnter))
                    FreeWorker();
            }
        }

        /// <summary>
        /// A FREE main hero stays put while an ordered task for its type is waiting.
        /// </summary>
        public virtual bool CanMove()
        {
            if (workerType == eWorkerType.MAINHERO && workerStatus == eWorkerStatus.FREE && IsHaveOrderedTaskForMe())
            {
                return false;
            }
            return true;
        }

        public bool IsHaveOrderedTaskForMe()
        {
            if (taskService != null)
                return taskService.IsHaveOrderedTask(workerType);
            else
                return uFrameKernel.Container.Resolve<TaskService>().IsHaveOrderedTask(workerType);
        }

        /// <summary>
        /// Becoming FREE first makes the 2-second pause and the walk home use walk speed.
        /// </summary>
        public void FreeWorker()
        {
            brain.PushTask(new CharacterFunctionTask(character =>
            {
                (character as WorkerEntity).workerStatus = eWorkerStatus.FREE;
            }));
            brain.PushTask(new CharacterTaskTimeout(2f));
            brain.PushTask(new CharacterTaskReturnHome());
        }

        public void ResetBrain()
        {
            brain.Reset();
            mover.Clear();
        }

        /// <summary>
        /// Animator errors are swallowed, so a worker without an animator just skips the idle.
        /// </summary>
        public virtual void ProcessIdleTick()
        {
            try
            {
                animator.SetFloat("idle_type", UnityEngine.Random.Range(0, idleCount));
                animator.SetTrigger("idle");
            }
            catch (Exception) { }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Idles play only for visible, FREE workers with no step running. The timer is
            // rerolled each time, so gaps vary between idleTimerMin and idleTimerMax.
            if (!isNeedHideHome && workerStatus == eWorkerStatus.FREE && idleCount > 0 && brain.GetCurrentTask() == null && idleTimer.Tick() == true)
            {
                idleTimer.Restart(UnityEngine.Random.Range(idleTimerMin, idleTimerMax));
                ProcessIdleTick();
            }

            // When a restorable target runs out of work, the task is cancelled for all via a
            // command. The brain is reset before FreeWorker so its new steps survive, and
            // currentTask is cleared last.
            if (currentTask != null && currentTask.target is ResourceRestoreable && !(currentTask.target as ResourceRestoreable).IsWorkAvailable())
            {
                Publish(new CancelTaskCmd { taskTarget = currentTask.target });
                ResetBrain();
                FreeWorker();
                currentTask = null;
            }

            ProcessAnimatorParameters();
            ProcessMovingFX();
        }

        /// <summary>
        /// Walk FX needs both walk and run effects assigned, RUN_FAST active and a FREE moving
        /// worker. Run FX has the same conditions but for a BUSY worker. The aura shows while
        /// BAG_BONUS is active and a non-free worker carries something. Each effect is started or
        /// stopped only when its emission state differs.
        /// </summary>
        public void ProcessMovingFX()
        {
            var needToStartWalk = false;
            var needToStartRun = false;
            var needStartAura = false;
            if (fx_Walk != null && fx_Run != null)
            {
                if (spellService.IsSpellRunning(eSpellType.RUN_FAST))
                {
                    if (mover.IsMoving())
                    {
                        if (workerStatus == eWorkerStatus.FREE)
                        {
                            needToStartWalk = true;
                        }
                        else
                        {
                            needToStartRun = true;
                        }
                    }
                }
            }
            if (fx_Aura != null && spellService.IsSpellRunning(eSpellType.BAG_BONUS) && IsFree() == false && resourceBag != null && resourceBag.Length > 0)
            {
                needStartAura = true;
            }

            if (needStartAura == true)
            {
                if (!fx_Aura.IsEmissionEnabled())
                    fx_Aura.StartEmission();
            }
            else if (fx_Aura != null)
            {
                if (fx_Aura.IsEmissionEnabled())
                    fx_Aura.StopEmission();
            }

            if (needToStartWalk)
            {
                if (!fx_Walk.IsEmissionEnabled())
                    fx_Walk.StartEmission();
            }
            else if (fx_Walk != null)
            {
                if (fx_Walk.IsEmissionEnabled())
                    fx_Walk.StopEmission();
            }

            if (needToStartRun)
            {
                if (fx_Run.IsEmissionEnabled() == false)
                    fx_Run.StartEmission();
            }
            else if (fx_Run != null)
            {
                if (fx_Run.IsEmissionEnabled())
                    fx_Run.StopEmission();
            }            
        }

        protected virtual void ProcessAnimatorParameters()
        {
            // have_bag is fed as a float of 1 or 0, not as a bool.
            animator.SetBool("free_mode", workerStatus == eWorkerStatus.FREE);
            animator.SetFloat("have_bag", IsCarryingAnything() ? 1 : 0);
        }

        public override Task GetCurrentTask()
        {
            return currentTask;
        }
        /// <summary>
        /// Deferred by a coroutine so cancellation waits until the mover is no longer paused.
        /// </summary>
        public virtual void CancelTask()
        {
            StartCoroutine(_WaitForCancel());
        }
        public bool IsFree()
        {
            // A paused mover counts as not free even when the status is FREE.
            if (workerStatus == eWorkerStatus.FREE && !mover.IsPaused())
            {
                return true;
            }
            return false;
        }

        public IEnumerator _WaitForCancel()
        {
            while (mover.IsPaused())
                yield return null;

            ResetBrain();
            currentTask = null;
            workerStatus = eWorkerStatus.FREE;
            brain.PushTask(new CharacterTaskReturnHome());
        }

        /// <summary>
        /// currentTask must be non-null here. It is called from the last pipeline step that
        /// StartTask queues.
        /// </summary>
        public virtual void CompleteTask()
        {
            currentTask.Complete();
            currentTask = null;
        }

        public void SetCarrying(Resource[] resources)
        {
            resourceBag = resources;
        }

        public bool IsCarryingAnything()
        {
            return resourceBag != null && resourceBag.Length > 0;
        }

        /// <summary>
        /// SECRET entries are converted to a concrete type from ResourceManager before publishing,
        /// and the floating numbers appear at the home's progress bar. The bag is cleared even when
        /// empty, and home must be set when the bag is not empty.
        /// </summary>
        public void DropBag()
        {
            if (IsCarryingAnything())
            {
                for (int i = 0; i < resourceBag.Length; i++)
                {
                    if (resourceBag[i].Type == Resource.eType.SECRET)
                    {
                        resourceBag[i].Type = uFrameKernel.Container.Resolve<ResourceManager>().GetSecretResourceType();
                    }
                }
                Publish(new ShowFloatResources
                {
                    resources = resourceBag,
                    position = home.GetProgressBarPosition()
                });
                Publish(new PushResourcesCmd()
                {
                    resources = resourceBag,
                    isPlayerAchievement = true
                });
                SoundManager.GetInstance().PlaySound(transform.position, "put_resource");
            }
            resourceBag = null;
        }

        public bool HaveTask()
        {
            return currentTask != null;
        }

        public virtual eMovingState GetMovingState()
        {
            if (overrideMovingState < 0)
                return workerStatus == eWorkerStatus.FREE ? eMovingState.WALK : eMovingState.RUN;

            return (eMovingState)overrideMovingState;
        }

        /// <summary>
        /// WALK and RUN have their own cases, and any other state, including PANDA, uses walk
        /// speed.
        /// </summary>
        public override float GetCurrentSpeed()
        {
            var movingState = GetMovingState();
            switch (movingState)
            {
                case eMovingState.WALK:
                    return GetWalkSpeed();                    
                case eMovingState.RUN:
                    return GetRunSpeed();                                        
            }

            return GetWalkSpeed();
        }

        public virtual float GetWalkSpeed()
        {
            return walkSpeed * slowDownFactor;
        }

        /// <summary>
        /// Only one bonus applies, in this order: RUN_FAST spell, then the main hero's SPEED_UP
        /// equipment, then win mode. With run speed 2, spell 1.5 and slowdown 0.5 the result is
        /// 1.5.
        /// </summary>
        public virtual float GetRunSpeed()
        {
            if (spellService != null && spellService.IsSpellRunning(eSpellType.RUN_FAST))
            {
                return runSpeed * spellRunFastMultiplier * slowDownFactor;
            }
            if (equipmentService != null && equipmentService.current == EquipmentService.eEquipmentType.SPEED_UP && workerType == eWorkerType.MAINHERO)
            {
                return runSpeed * equipmentSpeedMultiplier * slowDownFactor;
            }
            return runSpeed * (isLevelWinMode ? 2 : 1) * slowDownFactor;
        }

        /// <summary>
        /// Checked in order: a RUN_FAST boost for a busy worker that is moving or on a ladder, then
        /// interaction speed for a busy worker in an interaction step, then the base speed with the
        /// win-mode and slowdown factors.
        /// </summary>
        public override float GetAnimatorSpeed()
        {
            if (workerStatus != eWorkerStatus.FREE)
            {
                if (mover.IsMoving() || isOnLadder)
                {
                    if (spellService != null && spellService.IsSpellRunning(eSpellType.RUN_FAST))
                        return spellRunFastMultiplier * slowDownFactor;
                }
            }

            if (workerStatus == eWorkerStatus.BUSY && brain.GetCurrentTask() is CharacterInteractionTask)
            {                
                return GetInteractionSpeed();
            }

            return base.GetAnimatorSpeed() * (isLevelWinMode ? 2 : 1) * slowDownFactor;
        }

        /// <summary>
        /// WORK_FAST replaces the base interaction speed outright rather than multiplying it.
        /// </summary>
        public override float GetInteractionSpeed()
        {
            if (spellService != null && spellService.IsSpellRunning(eSpellType.WORK_FAST))
                return spellWorkFastMultiplier;
            return base.GetInteractionSpeed();
        }

        /// <summary>
        /// Hides the worker's SpriteRenderer components and marks it as inside, so a later task
        /// start staggers its exit.
        /// </summary>
        public void EnterHome()
        {
            if (home != null)
            {
                home.EnterWorker(this);
                gameObject.ToggleComponents<SpriteRenderer>(false);
                _inHome = true;
            }
        }

        public void ExitHome()
        {
            if (home != null)
            {
                // Footsteps play only when the home reports the exit and the shared timeout has
                // passed.
                if (home.ExitWorker(this) && Time.realtimeSinceStartup - footstepSoundTimeout > footstepSoundTimeoutMax)
                {
                    footstepSoundTimeout = Time.realtimeSinceStartup;
                    SoundManager.GetInstance().PlaySound("footsteps");
                }
                gameObject.ToggleComponents<SpriteRenderer>(true);
                // The indicator is switched off after the renderers are re-enabled, so it does not
                // reappear on exit.
                if (scaryIndicator != null)
                    scaryIndicator.enabled = false;

                _inHome = false;
            }
        }


        /// <summary>
        /// Sets the chosen layer's weight to 1 without lowering the others, so GetSkinIndex may
        /// pick another layer whose weight is equally high.
        /// </summary>
        public virtual void SetSkinIndex(int idx)
        {
            if (animator == null)
                animator = GetComponent<Animator>();

            animator.SetLayerWeight(idx, 1f);
        }
        /// <summary>
        /// Returns the layer with the highest weight. The &lt;= comparison makes ties go to the
        /// later layer, so weights 1, 0, 1 give index 2.
        /// </summary>
        public virtual int GetSkinIndex()
        {
            var max = float.MinValue;
            var maxIdx = 0;
            for (int i = 0; i < animator.layerCount; i++)
            {
                if (max <= animator.GetLayerWeight(i))
                {
                    maxIdx = i;                 
                    max = animator.GetLayerWeight(i);
                }
            }
            return maxIdx;
        }

        public void OnTeleport()
        {
            StartCoroutine(_OnTeleport());            
        }

        /// <summary>
        /// Stops and clears every effect for three frames in a row, then recomputes which effects
        /// should run at the new position.
        /// </summary>
        IEnumerator _OnTeleport()
        {
            for (int i = 0; i < 3; i++)
            {
                if (fx_Aura != null)
                {
                    fx_Aura.StopEmission();
                    fx_Aura.Clear();
                }
                if (fx_Run != null)
                {
                    fx_Run.StopEmission();
                    fx_Run.Clear();
                }

                if (fx_Walk != null)
                {
                    fx_Walk.StopEmission();
                    fx_Walk.Clear();
                }

                yield return null;
            }

            ProcessMovingFX();
        }

        /// <summary>
        /// Rejects only RUNNING and WAITING_OTHERS tasks, while StartScary also returns early for
        /// FINISHED and CANCELLED ones, so a true result does not guarantee the scare takes effect.
        /// </summary>
        public bool CanBeScared()
        {
            if (isScared)
                return false;

            if (currentTask != null)
            {
                if (currentTask.status == Task.eTaskStatus.RUNNING || currentTask.status == Task.eTaskStatus.WAITING_OTHERS)
                    return false;
            }

            return true;

        }
    }
}
