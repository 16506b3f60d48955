/*
 * Runs the same gathering cutscene as Cutscene01: it waits for all non-WORKER workers to be FREE,
 * sends each to its own slot at this entity, and waits until they are free again. It then hides
 * every worker in the same frame without the flash or per-worker pauses. After that it sends
 * ON_RESOURCE_TASK_FINISHED to the FSM, hides the cutscene, restores input after a second and
 * publishes TASK_FINISHED with this entity's guid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes
{
    public class Cutscene02 : ResourceMapEntity
    {
        public override void Awake()
        {
            base.Awake();
        }

        public void StartScene()
        {
            StartCoroutine(_SceneCoroutine());
        }

        public IEnumerator _SceneCoroutine()
        {
            Publish(new ShowCutsceneCmd());
            uFrameKernel.Container.Resolve<InputService>().enabled = false;
            // The worker list is taken once; destroyed entries compare equal to null and are
            // skipped below.
            var workers = FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToArray();
            var isAllFree = false;
            while (!isAllFree)
            {
                isAllFree = true;
                foreach (var worker in workers)
                    if (worker != null)
                        if (worker.workerStatus != WorkerEntity.eWorkerStatus.FREE)
                        {
                            isAllFree = false;
                            break;
                        }


                yield return null;
            }

            var i = 0;
            foreach (var worker in workers)
            {
                if (worker != null)
                {
                    worker.ResetBrain();
                    worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
                    worker.brain.PushTask(new CharacterTaskExitHome());
                    // i gives each non-null worker a separate index at the target: 0, 1, 2 and so
                    // on.
                    worker.brain.PushTask(new CharacterTaskMoveTo(gameObject, i));
                    // This last task sets FREE, which ends the second wait loop.
                    worker.brain.PushTask(new CharacterFunctionTask(character =>
                        (character as WorkerEntity).workerStatus = WorkerEntity.eWorkerStatus.FREE));
                    i++;
                }
            }


            isAllFree = false;
            while (!isAllFree)
            {
                isAllFree = true;
                foreach (var worker in workers)
                    if (worker != null)
                        if (worker.workerStatus != WorkerEntity.eWorkerStatus.FREE)
                        {
                            isAllFree = false;
                            break;
                        }


                yield return null;
            }

            // No waits inside this loop, so all workers vanish in one frame.
            foreach (var worker in workers)
                if (worker != null)
                {
                    if (!string.IsNullOrEmpty(fxFinished))
                        Publish(new PlayFXCmd {fxName = fxFinished, position = worker.GetPosition(), owner = this});

                    worker.spriteRenderer.enabled = false;
                    worker.spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
                }

            // fsm is inherited, and the event is sent before the cutscene is hidden.
            fsm.SendEvent("ON_RESOURCE_TASK_FINISHED");
            Publish(new HideCutsceneCmd());
            yield return new WaitForSeconds(1f);
            uFrameKernel.Container.Resolve<InputService>().enabled = true;
            Publish(new GoalEventCmd {ev = "TASK_FINISHED", data = new object[] {guid}});
            yield return null;
        }
    }
}
