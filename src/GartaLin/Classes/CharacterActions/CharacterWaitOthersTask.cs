/*
 * Holds the worker until TaskService reports that the current task's target has everyone waiting
 * or running. The service is resolved when the task is constructed.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterWaitOthersTask : BrainTask
    {
        private TaskService taskService;

        public CharacterWaitOthersTask()
        {
            taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
        }

        public override bool Update()
        {
            return taskService.IsAllWaitingOrRunning((character as WorkerEntity).GetCurrentTask().target);
        }
    }
}
