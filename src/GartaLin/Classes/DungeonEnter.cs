/*
 * Sends every worker from the main location into a dungeon: a click queues one task for all
 * workers, and once it runs the location service switches to the additional location. Each
 * worker's pushed tasks publish a copy command and a TASK_FINISHED goal event, wait for the
 * return, teleport to the SimpleExit, free the worker, show it again after a staggered delay, and
 * send it home. Child objects act as visual states, one active at a time: 0 at start, 1 when a
 * path change finds all workers available, and 2 when the last worker of a run is shown again.
 * _sequenceCount is shared by those delayed callbacks.
 */
using System;
using UnityEngine;
using GartaLin.Services;
using GartaLin.Classes;
using GartaLin.Utils;
using uFrame.Kernel;
using UniRx;
using GartaLin.Classes.CharacterActions;

namespace GartaLin.Classes
{
    public class DungeonEnter : ResourceMapEntity
    {
        private WorkerManager _workerManager;
        private LocationService _locationService;
    
        /// <summary>
        /// Set once a task for this target starts running; while set, clicks push no new task and
        /// path changes do not switch to state 1.
        /// </summary>
        private bool _isUsing;
        
        private Transform[] _stateTransforms;

        /// <summary>
        /// Number of workers whose SetupTask ran but whose delayed show callback has not fired yet;
        /// it also sets each worker's stagger delay.
        /// </summary>
        private int _sequenceCount = 0;

        public DungeonEnter() { }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            InitializeStates();
            _workerManager = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>();
            _locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService>();
            // Each path change rechecks whether every worker can take this target and, if so and
            // the dungeon is not in use, shows state 1.
            OnEvent<EventPathChanged>().Subscribe(_ => 
            {
                var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
                if (taskService.CheckAvalibleAllWorkers(this) && !_isUsing)
                {
                    SetState(1);
                }
            });
        }
        
        public override int GetWorkerCount()
        {
            // With the ALLWORKERS type, the required worker count is the total from WorkerManager.
            return _workerManager.GetAllWorkers().Count;
        }
        
        public virtual void InitializeStates()
        {
            // Every direct child becomes one state, in child order, and all start hidden before
            // state 0 is shown.
            _stateTransforms = new Transform[transform.childCount];
            for (int i = 0; i < _stateTransforms.Length; i++)
            {
                _stateTransforms[i] = transform.GetChild(i);
                _stateTransforms[i].gameObject.SetActive(false);
            }
            this.SetState(0);
        }
        
        public virtual void SetState(int idx)
        {
            for (int i = 0; i < _stateTransforms.Length; i++)
            {
                // Any index outside 0 to childCount - 1 hides every state.
                _stateTransforms[i].gameObject.SetActive(i == idx);
            }
            
            
        }
        public override WorkerEntity.eWorkerType GetWorkerType()
        {
            return WorkerEntity.eWorkerType.ALLWORKERS;
        }
        
        public override void OnInputDown()
        {
            // Seconds since the last click that found no task; latestClickTime is only updated on
            // that branch.
            var dt = Time.realtimeSinceStartup - latestClickTime;
            var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
            var task = taskService.GetTaskForTarget(this);
            if (task == null)
            {
                latestClickTime = Time.realtimeSinceStartup;
                if (IsWorkAvailable() && !_isUsing)
                {
                    taskService.TryPushTask(this, false);
                }
                else if (!isEnabled && eventOnDisabled)
                {
                    // RequireReceiver makes Unity log an error if no component on this object
                    // handles OnInputDownDisabled.
                    gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.RequireReceiver);
                }
            }
            else if (dt > 0.4f)
            {
                // When a task already exists for this target, a click counts as the alternate
                // action only if more than 0.4 s have passed since that stored click time.
                OnInputDownAlternate();
            }
        }
        
        public override void OnInputEnter()
        {
            if (isEnabled || eventOnDisabled)
            {
                Task activeTask = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>().GetTaskForTarget(this);
                // Hints show only when this target has no task or its task has finished.
                if (activeTask == null || activeTask.status == Task.eTaskStatus.FINISHED)
                {
                    if (IsNeedShowHint())
                    {
                        Publish(new ShowHintCmd { target = this, showRequire = false});
                        Publish(new ShowOutlineHintCmd { target = this});
                    }
                }
            }
        }


        public override void OnInputExit()
        {
            base.OnInputExit();
            Publish(new HideHintCmd {target = this});
            Publish(new HideOutlineHintCmd { target = this });
        }
        
        public override bool IsWorkAvailable()
        {
            // The dungeon can only be entered from the main location.
            return base.IsWorkAvailable() && _locationService.GetLocation() == LocationService.ELocation.MainLocation;
        }
        
        public override void SetupPreTask(Brain brain)
        {
            // The pre-task step hides the worker through its brain.
            brain.PushTask(new CharacterFunctionTask(delegate(CharacterEntity x) { brain.Hide(); } ));
        }

        public override void SetupTask(Brain brain)
        {
            var exit = FindObjectOfType<SimpleExit>();
            // Counts this worker in. For example, the third worker set up in one run sees 3 here
            // and gets a show delay of (3 - 1) × 0.5 = 1 s, so workers reappear one by one.
            _sequenceCount++;
            

            brain.PushTask(new CharacterFunctionTask(delegate(CharacterEntity x)
            {
                Publish(new CopyWorkerCmd { GameObject = brain.GetGameObject() });
                Publish(new GoalEventCmd { ev = "TASK_FINISHED" , data = new object[]{ guid }});
            }));
            brain.PushTask(new CharacterWaitReturnOnLocation());
            if (exit)
            {
                brain.PushTask(new CharacterTaskTeleportTo(exit.gameObject));
            }
            brain.PushTask(new CharacterTaskTimeout(1f));

            brain.PushTask(new CharacterFunctionTask(delegate(CharacterEntity character) 
                { (character as WorkerEntity).workerStatus = WorkerEntity.eWorkerStatus.FREE; })); // return Worker's status

            // The delay is fixed from _sequenceCount at setup time. The callback decrements the
            // counter, and only the callback that brings it to 0 switches to state 2.
            brain.PushTask(new CharacterTaskTimeoutWithCallback((_sequenceCount -1) * 0.5f, delegate()
            {
                brain.Show();
                if (exit)
                {
                    // Blocked is called on the SimpleExit each time a worker is shown.
                    exit.Blocked();
                }
                _sequenceCount--;
                if (_sequenceCount == 0)
                {
                    SetState(2);
                }
            }));
            brain.PushTask(new CharacterTaskReturnHome());
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            if (taskStatus == Task.eTaskStatus.RUNNING)
            {
                var locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService>();
                locationService.GoToAdditionalLocation();
                // RUNNING moves play to the additional location and marks the dungeon as in use.
                _isUsing = true;
            }
            else if (taskStatus == Task.eTaskStatus.FINISHED)
            {
                isEnabled = false;
            }
        }
        
        public override void OnWorkerAnimatorEvent(string ev)
        {
        }
    }
}
