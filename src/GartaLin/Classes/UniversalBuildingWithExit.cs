/*
 * Building whose exit stays closed until every goal object with a valid path from it has reported
 * through a GoalEventCmd carrying its guid. When the last guid leaves the list, the building
 * levels up, shows an arrow and floating text for 10 seconds, and stops listening. At max level a
 * click pushes a task. Once that task runs, the player returns to the main location, a
 * TASK_FINISHED goal event goes out and RemoveWorkersCmd clears the copied workers. Slot icons are
 * hidden from the first level increase on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using UniRx;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UnityEngine.UI;
using GartaLin.Utils;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class UniversalBuildingWithExit : UniversalBuilding
    {
        /// <summary>
        /// Guids of goal entities that must still report before the exit opens.
        /// </summary>
        readonly List<string> _goalsList = new List<string>();
        /// <summary>
        /// Set when the exit opens; later goal events are then ignored.
        /// </summary>
        private bool _isOpen;

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            InitializeStates();
            // State 0 is the closed look; OnLevelIncrease later switches to the state matching the
            // level.
            SetState(0);

            // The goal list is built on each loaded GameScene, when the services can resolve goals
            // and paths.
            this.OnEvent<uFrame.Kernel.SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                PathService pathService = uFrameKernel.Container.Resolve<PathService>();
                GoalService goalService = uFrameKernel.Container.Resolve<GoalService>();
                // Goal objects without an Entity component, or without a valid path from this
                // building, are skipped.
                _goalsList.AddRange(
                    goalService
                    .GetObjectGoals()
                    .Where(y => y.GetComponent<Entity>() && pathService.PathRequest(GetUniversalBuilding(), y).IsValid())
                    .Select(y => y.GetComponent<Entity>().guid));

                // Its own guid is dropped so its own TASK_FINISHED_ events, which carry that guid,
                // never count toward opening it.
                if (_goalsList.Contains(guid))
                    _goalsList.Remove(guid);
            });

            this.OnEvent<GoalEventCmd>().Subscribe(x =>
            {
                if (_isOpen)
                    return; 
                    
                // The first data item is read as a guid; a non-string gives null and the event is
                // ignored.
                string guid = x.data[0] as string;
                if (guid != null && _goalsList.Contains(guid))
                {
                    _goalsList.Remove(guid);
                    // Opening happens on the last removal only, e.g. with three goals the third
                    // matching event opens it; a list that starts empty never opens it this way.
                    if (_goalsList.Count == 0)
                    {
                        LevelUp();
						_isOpen = true;
						Publish (new ShowArrowCmd(){
							target = this,
							timeout = 10,
							scale = 1.5f
						});
						Publish (new ShowFloatText () {
							position = GetFXPosition(),
							text = GetWillProduceString(),
							time = 10,
							punch = true
						});
                    }
                }
            });
        }

        public override void OnTaskFinished()
        {
            // Below max level each finished task publishes its score and a level-tagged goal
            // event, e.g. level 1 gives TASK_FINISHED_1.
            if (level < maxLevel)
            {
                Publish(new PushScoreCmd() { score = score });
                Publish(new GoalEventCmd() { ev = "TASK_FINISHED_" + level, data = new object[] { guid } });
                CheckInputEnter();
            }
        }

        public override void OnLevelIncrease()
        {
            // Also enables input and hides the slot icons, after which RebuildIcons does nothing.
            SetState(level);
            isEnabled = true;
            HiddenIcons();
        }

        public override void LoadConfig()
        {
            base.LoadConfig();
            // Max level comes from maxLevelConfig by this building's id, or 1 if the id is not
            // listed.
            this.maxLevel = uFrameKernel.Container.Resolve<LevelSettingsService>().maxLevelConfig.GetInt(id, 1);
        }

        public override Resource[] GetRequire()
        {
            // Nothing is required, so the building never asks for resources.
            return new Resource[0];
        }

        public override void OnInputEnter()
        {
            // Returns early only when all three conditions hold.
            if (isEnabled == false && !eventOnDisabled && level > maxLevel)
                return;

            var taskService = uFrameKernel.Container.Resolve<TaskService>();
            Task task = taskService.GetTaskForTarget(this);

            // While an unfinished task targets this building, no hint appears.
            if (task != null && task.status != Task.eTaskStatus.FINISHED)
                return;

            if (IsNeedShowHint())
            {
                // Enabled buildings show their description in the hint; disabled ones show a bare
                // hint.
                if (isEnabled)
                {
                    Publish(new ShowHintCmd() { target = this, showDescription = true, showProduce = false, showStack = false, showRequire = false });
                    Publish(new ShowOutlineHintCmd() { target = this });
                }
                else
                {
                    Publish(new ShowHintCmd() { target = this, showDescription = false, showProduce = false, showStack = false, showRequire = false });
                    Publish(new ShowOutlineHintCmd() { target = this });
                }
            }
        }

        public override void OnInputDown()
        {
            // Clicks before max level do nothing.
            if (level < maxLevel)
                return;

            // Measured from the last click that found no task, since latestClickTime is only
            // updated in that branch.
            float clickDelay = Time.realtimeSinceStartup - latestClickTime;

            TaskService taskService = uFrameKernel.Container.Resolve<TaskService>();
            Task task = taskService.GetTaskForTarget(this);
            if (task == null)
            {
                latestClickTime = Time.realtimeSinceStartup;

                // IsWorkAvailable is level == maxLevel, which the guard above already ensures.
                if (IsWorkAvailable())
                {
                    taskService = uFrameKernel.Container.Resolve<TaskService>();
                    taskService.TryPushTask(this, false);
                }
                else if (isEnabled == false && eventOnDisabled)
                {
                    gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
                }

            }
            else if (clickDelay > 0.4f)
            {
                // Fires only if more than 0.4 s have passed since the recorded click, e.g. 10.0
                // then 10.3 does nothing, but 10.5 fires.
                OnInputDownAlternate();
            }

        }

        public override void SetupPreTask(Brain brain)
        {
            // Before the task itself, the brain gets one step that hides it.
            brain.PushTask(new CharacterActions.CharacterFunctionTask((CharacterEntity x) =>
            {
                brain.Hide();
            }));
        }

        public override bool IsWorkAvailable()
        {
            return level == maxLevel;
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);

            // On the switch to RUNNING, the return to the main location, the untagged
            // TASK_FINISHED goal event and the removal of all copied workers happen in that order.
            if (taskStatus == Task.eTaskStatus.RUNNING)
            {
                LocationService locationService = uFrameKernel.Container.Resolve<LocationService>();
                locationService.GoToMainLocation();
                Publish(new GoalEventCmd() { ev = "TASK_FINISHED", data = new object[] { guid } });
                Publish(new RemoveWorkersCmd());
            }
        }
        public override int GetWorkerCount()
        {
            // Counts every worker in allworkers, whatever its type.
            return GetWorkers().Count;
        }

        /// <summary>
        /// Once set it is never cleared, so hidden icons stay hidden.
        /// </summary>
        bool _isHiddenIcons;
        public void HiddenIcons()
        {
            foreach (var s in slots)
            {
                s.ToggleVisible(false);
                s.ToggleEnabled(false);
            }
            _isHiddenIcons = true;
        }

        public override void RebuildIcons()
        {
            if (_isHiddenIcons)
                return;

            base.RebuildIcons();
        }
    }
}
