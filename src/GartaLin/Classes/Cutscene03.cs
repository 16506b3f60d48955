/*
 * A tap, when the scene is enabled and TaskService accepts the task, pays the required resources,
 * swaps the hint for a task marker, disables further taps and runs the scene. The scene waits for
 * two free WORKER-type workers one after the other, sends one to leftCup and one to rightCup, and
 * waits until both report arrival through captured flags. Both then play action index 2 facing
 * their cup for GetInteractCount seconds. The cups are swapped for their thrown versions, gold
 * appears, input returns and TASK_FINISHED is published.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes
{
    public class Cutscene03 : NPCCharacterEntity
    {
        public GameObject gold;
        public GameObject leftCup;
        public GameObject leftCupThrow;
        public GameObject rightCup;
        public GameObject rightCupThrow;

        public override void Awake()
        {
            base.Awake();
        }


        public override void OnInputDown()
        {
            if (isEnabled)
            {
                if (uFrameKernel.Container.Resolve<TaskService>().TryPushTask(this, true))
                {
                    Publish(new PopResourcesCmd {resources = GetRequire()});
                    Publish(new HideHintCmd {target=this});
                    Publish(new ShowTaskMarkerCmd {target = this});
                    // Cleared before the coroutine starts, so taps during the scene take the
                    // disabled branch.
                    isEnabled = false;
                    StartCoroutine(_RunScene());
                }
            }
            else
            {
                // With eventOnDisabled set, taps on a disabled scene are forwarded as
                // OnInputDownDisabled; DontRequireReceiver avoids an error when nothing handles
                // the message.
                if (eventOnDisabled) gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
            }
        }

        public IEnumerator _RunScene()
        {
            uFrameKernel.Container.Resolve<InputService>().enabled = false;
            // Set by each worker's final brain task through captured locals; the coroutine polls
            // them every frame.
            var isLeftWorkerReachPosition = false;
            var isRightWorkerReachPosition = false;
            var worker = uFrameKernel.Container.Resolve<WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            // Retries once per frame until a free worker exists; input stays disabled while it
            // waits.
            while (worker == null)
            {
                yield return null;
                worker = uFrameKernel.Container.Resolve<WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            }

            worker.ResetBrain();
            worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
            worker.brain.PushTask(new CharacterTaskExitHome());
            worker.brain.PushTask(new CharacterTaskMoveTo(leftCup));
            worker.brain.PushTask(new CharacterFunctionTask(character => isLeftWorkerReachPosition = true));
            var leftWorker = worker;
            worker = uFrameKernel.Container.Resolve<WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            while (worker == null)
            {
                yield return null;
                worker = uFrameKernel.Container.Resolve<WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            }

            worker.ResetBrain();
            worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
            worker.brain.PushTask(new CharacterTaskExitHome());
            worker.brain.PushTask(new CharacterTaskMoveTo(rightCup));
            worker.brain.PushTask(new CharacterFunctionTask(character => isRightWorkerReachPosition = true));
            var rightWorker = worker;
            while (!isRightWorkerReachPosition || !isLeftWorkerReachPosition) yield return null;

            Publish(new HideTaskMarkerCmd {target=this});

            leftWorker.GetComponent<Animator>().SetFloat("action_idx", 2);
            leftWorker.GetComponent<Animator>().SetBool("action", true);
            leftWorker.mover.LookAt(leftCup.GetComponent<ITaskTarget>().GetPosition());
            rightWorker.GetComponent<Animator>().SetFloat("action_idx", 2);
            rightWorker.GetComponent<Animator>().SetBool("action", true);
            rightWorker.mover.LookAt(rightCup.GetComponent<ITaskTarget>().GetPosition());

            // The interact count is used as seconds: a count of 3 holds the animation for 3
            // seconds.
            yield return new WaitForSeconds(GetInteractCount());

            leftWorker.GetComponent<Animator>().SetBool("action", false);
            rightWorker.GetComponent<Animator>().SetBool("action", false);
            // Each cup is swapped for its thrown version in the same frame.
            leftCup.gameObject.SetActive(false);
            leftCupThrow.gameObject.SetActive(true);
            rightCup.gameObject.SetActive(false);
            rightCupThrow.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            gold.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            // Input is restored before TASK_FINISHED is published.
            uFrameKernel.Container.Resolve<InputService>().enabled = true;    
            Publish(new GoalEventCmd {ev = "TASK_FINISHED", data = new object[] {guid}});
        }
    }
}
