/*
 * Lets workers leave the additional location once every reachable goal there has reported
 * completion. On each game scene load it records the guids of goal objects that have an Entity and
 * a valid path from the UniversalBuilding, leaving out its own. Each GoalEventCmd naming one of
 * them removes it, and once the list is empty the exit shows state 1 and IsWorkAvailable can pass.
 * Running its task returns to the main location, publishes its own TASK_FINISHED goal event and
 * removes the workers. Child objects serve as visual states, one active at a time, starting at
 * state 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Services;
using UnityEngine;
using uFrame.Kernel;
using UniRx;
using GartaLin.Utils;
using GartaLin.Classes.CharacterActions;


namespace GartaLin.Classes
{
    public class DungeonExit : ResourceMapEntity
    {
        private UniversalBuilding _universalBuilding;
        private LocationService _locationService;

        /// <summary>
        /// Guids of goals still to finish; filled on scene load and emptied by GoalEventCmd.
        /// </summary>
        private readonly List<string> _goalsList = new List<string>();

        private Transform[] _stateTransforms;

        public DungeonExit() { }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            InitializeStates();
            _universalBuilding = FindObjectOfType<UniversalBuilding>();
            _locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService>();
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(delegate(SceneLoaderEvent x)
            {
                var pathService = uFrame.Kernel.uFrameKernel.Container.Resolve<PathService>();
                var goalService = uFrame.Kernel.uFrameKernel.Container.Resolve<GoalService>();
                // The list is appended to, not replaced, on every matching scene load.
                _goalsList.AddRange(goalService.GetObjectGoals()
                    .Where(y => y.GetComponent<Entity>() && pathService.PathRequest(_universalBuilding.gameObject, y).IsValid())
                    .Select(y => y.GetComponent<Entity>().guid));
                // Removes one entry for this exit's own guid, so the exit does not wait for its
                // own goal event.
                if (_goalsList.Contains(guid))
                    _goalsList.Remove(guid);
            });
            OnEvent<GoalEventCmd>().Subscribe(delegate(GoalEventCmd x)
            {
                // Only data[0] is read, and only when it is a string; the ev name is not checked,
                // so any goal event with a matching guid counts.
                var goal = x.data[0] as string;
                if (goal != null && _goalsList.Contains(goal))
                {
                    _goalsList.Remove(goal);
                }

                // The empty check runs on every goal event, including ones that matched nothing,
                // so an already empty list also shows state 1.
                if (_goalsList.Count == 0)
                {
                    SetState(1);
                }
            });
        }

        public virtual void InitializeStates()
        {
            // Every direct child becomes one state, in child order, all hidden before state 0 is
            // shown.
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
                _stateTransforms[i].gameObject.SetActive(i == idx);
            }
        }

        public override int GetWorkerCount()
        {
            // The required worker count is the number of workers in the UniversalBuilding found at
            // kernel load.
            return _universalBuilding.GetWorkers().Count;
        }

        public override WorkerEntity.eWorkerType GetWorkerType()
        {
            return WorkerEntity.eWorkerType.ALLWORKERS;
        }

        public override void OnInputDown()
        {
            // Seconds since the last click that found no task; a click on an existing task
            // triggers the alternate action only after 0.4 s.
            var dt = Time.realtimeSinceStartup - latestClickTime;
            var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
            var task = taskService.GetTaskForTarget(this);
            if (task == null)
            {
                latestClickTime = Time.realtimeSinceStartup;
                // No in-use flag is checked here; availability rests only on IsWorkAvailable.
                if (IsWorkAvailable())
                {
                    taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
                    taskService.TryPushTask(this, false);
                }
                else if (!isEnabled && eventOnDisabled)
                {
                    gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.RequireReceiver);
                }
            }
            else if (dt > 0.4f)
            {
                OnInputDownAlternate();
            }
        }

        public override void OnInputEnter()
        {
            if (isEnabled || eventOnDisabled)
            {
                Task activeTask = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>().GetTaskForTarget(this);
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
            // Requires being at the additional location with no goals left.
            return base.IsWorkAvailable() &&
                   _locationService.GetLocation() == LocationService.ELocation.AdditionalLocation &&
                   _goalsList.Count == 0;
        }
        
        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            if (taskStatus == Task.eTaskStatus.RUNNING)
            {
                var locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService>();
                locationService.GoToMainLocation();
                // This class's own handler also receives this event; its guid is not in the list,
                // so only the empty check runs.
                Publish(new GoalEventCmd { ev = "TASK_FINISHED" , data = new object[]{ guid }});
                Publish(new RemoveWorkersCmd());
            }
        }
        
        public override void SetupPreTask(Brain brain)
        {
            // The pre-task step hides the worker through its brain.
            brain.PushTask(new CharacterFunctionTask(delegate(CharacterEntity x) { brain.Hide(); } ));
        }

        
        public override void OnWorkerAnimatorEvent(string ev)
        {
        }
    }
}
