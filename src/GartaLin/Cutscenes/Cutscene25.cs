/*
 * Coroutine cutscene that blocks input and sends every main hero and regular worker to the exit
 * object. It then polls until each has no current task, hiding it and sending vagon SetAlicia for
 * the hero or SetWorker for a worker. After a short pause it counts a TRAIN_DRIVE achievement,
 * starts the wagon and releases input.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes;
using GartaLin.Classes.CharacterActions;
using GartaLin.Components;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Cutscenes
{
    public class Cutscene25 : Cutscene
    {
        /// <summary>
        /// Set on the component; receives SetAlicia, SetWorker and StartRun, which are sent without
        /// options and so log an error if nothing handles them.
        /// </summary>
        public GameObject vagon;
        void Awake()
        {

        }

        public override IEnumerator RunSceneFinal()
        {
            yield return new WaitForSeconds(0.1f);

            //Blocker input
            uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>().Push("cutscene");

      
            //Get all workers
            WorkerManager workerManager = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>();
            List<WorkerEntity> workers = workerManager.GetAllWorkers();
            List<WorkerEntity> tmpWorkers = new List<WorkerEntity>();

            int idx = 0;
            foreach (WorkerEntity worker in workers)
            {
                // Other worker types keep their current work and are not waited for.
                if (worker.workerType == WorkerEntity.eWorkerType.MAINHERO || worker.workerType == WorkerEntity.eWorkerType.WORKER)
                {
                    Debug.Log("Start running: " + worker);

                    if (worker.isNeedHideHome)
                    {
                        worker.ExitHome();
                    }

                    //Run to exit
                    worker.ResetBrain();
                    worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
                    worker.brain.PushTask(new CharacterTaskMoveTo(GameObject.Find("exit"), idx, true));
                    tmpWorkers.Add(worker);
                }
            }

            //Wait
            yield return new WaitForSeconds(1.0f);
            bool isFinished = false;
            // Polling covers only the workers sent to the exit.
            workers = tmpWorkers;
            Debug.Log("Waiting for workers:" + workers.Count);

            while (!isFinished)
            {
                // Assumed done until some worker still has a task; with an empty list the loop
                // ends after one pass and one 0.2-second wait.
                isFinished = true;
                foreach (WorkerEntity worker in workers)
                {
                    if (worker.workerType == WorkerEntity.eWorkerType.MAINHERO)
                    {
                        if (worker.brain.GetCurrentTask() == null)
                        {
                            worker.Hide();
                            vagon.SendMessage("SetAlicia");
                        }
                        else
                        {
                            isFinished = false;
                        }
                    }
                    else if (worker.workerType == WorkerEntity.eWorkerType.WORKER)
                    {
                        if (worker.brain.GetCurrentTask() == null)
                        {
                            worker.Hide();
                            vagon.SendMessage("SetWorker");
                        }
                        else
                        {
                            isFinished = false;
                        }
                    }
                }

                yield return new WaitForSeconds(0.2f);
            }

            yield return new WaitForSeconds(0.5f);

           
            //Run
            Debug.Log("Start running trolley");
            // Reached only after every polled worker has no task; the Pop below pairs with the
            // Push at the start, so input stays blocked throughout.
            uFrame.Kernel.uFrameKernel.Instance.Publish(new AchievementCounterEvent() { count = 1, ev = "TRAIN_DRIVE" });
            vagon.SendMessage("StartRun");

            //Unblock input
            uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>().Pop();
        }
    }
}
