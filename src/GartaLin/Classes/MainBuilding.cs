/*
 * Main building that plays its effect when the level game starts. After each worker it creates, it
 * pushes the dungeon entrance as a task, but only if tasks exist for that target.
 */
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace GartaLin.Classes
{
    public class MainBuilding : LivingBuilding
    {
        public override void Awake()
        {
            base.Awake();
            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                Publish(new PlayFXCmd() { fxName = "fx-main-building", position = GetFXPosition() });
            });
        }

        protected override void CreateWorker(int i)
        {
            base.CreateWorker(i);
            var taskService = uFrameKernel.Container.Resolve<TaskService>();
            var dungeonEnter = FindObjectOfType<DungeonEnter>();
            // Nothing is pushed when the scene has no dungeon entrance or it has no tasks.
            if (dungeonEnter)
            {
                var tasks = taskService.GetTasksForTarget(dungeonEnter);
                if (tasks.Length > 0)
                {
                    taskService.PushTask(dungeonEnter);
                }
            }
        }
    }
}
