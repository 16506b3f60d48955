/*
 * Plays a cutscene that gathers every non-WORKER worker at this entity. With the cutscene shown
 * and input off, it waits until all those workers are FREE. It then resets their brains, marks
 * them BUSY and sends each from home to its own slot here, where a final task frees them. Once all
 * are free again it plays a big flash, shows fxFinished on each worker and hides its sprite. Last,
 * it hides the cutscene, restores input after a second and reports TASK_FINISHED with this
 * entity's guid.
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
    public class Cutscene01 : ResourceMapEntity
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
            // Workers are collected once, so ones created later are not part of the scene; entries
            // destroyed in the meantime compare equal to null and are skipped.
            var workers = FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToArray();
            var isAllFree = false;
            // Polled once per frame until no listed worker is busy.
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
                    // i gives each worker its own index at the target (0, 1, 2 and so on),
                    // counting only non-null workers.
                    worker.brain.PushTask(new CharacterTaskMoveTo(gameObject, i));
                    // Setting FREE as the last task is the signal the second wait loop watches
                    // for.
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

            var pf = new PlayFXCmd();
            pf.fxName = "fx-flash-big";
            pf.position = GetFXPosition();
            Publish(pf);
            yield return new WaitForSeconds(0.5f);
            foreach (var worker in workers)
            {
                if (worker != null)
                {
                    if (!string.IsNullOrEmpty(fxFinished))
                    {
                        pf = new PlayFXCmd();
                        pf.fxName = fxFinished;
                        pf.position = worker.GetPosition();
                        pf.owner = this;
                        Publish(pf);
                    }

                    // The half-second pause is per worker, so hiding 4 workers takes about 2
                    // seconds.
                    yield return new WaitForSeconds(0.5f);
                    worker.spriteRenderer.enabled = false;
                    // Both disables the renderer and sets its alpha to zero.
                    worker.spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
                }
            }

            Publish(new HideCutsceneCmd());
            yield return new WaitForSeconds(1f);
            // Input is turned back on only after the cutscene has been hidden and a second has
            // passed.
            uFrameKernel.Container.Resolve<InputService>().enabled = true;
            Publish(new GoalEventCmd {ev = "TASK_FINISHED", data = new object[] {guid}});
            yield return null;
        }
    }
}
