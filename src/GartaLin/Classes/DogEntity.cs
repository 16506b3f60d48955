/*
 * Gives a dog worker a small idle loop driven by repeated ProcessIdleTick calls. From Idle it
 * either defers to the base idle, sits, sleeps, or walks to a random dog point from PathService,
 * and the following ticks bring it back to Idle. The sit and sleep poses are animator bools kept
 * in step with isSitting and isSleeping. SetupExitHomeTask clears them and waits for the pose
 * animation to end before the dog leaves home.
 */
using GartaLin.Utils;
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class DogEntity : WorkerEntity
    {
        private bool isSleeping;
        private bool isSitting;

        private bool isMoving;

        /// <summary>
        /// Current step of the idle loop; its default value is Idle, so the first tick makes a
        /// choice.
        /// </summary>
        private eIdleState currentIdleState;
        private enum eIdleState
        {
            Idle,
            Sleeping,
            Sitting,
            MovingToPath,
        }

        public DogEntity()
        {
        }

        /// <summary>
        /// Empty override that does not call the base implementation, so StartScary does nothing
        /// for a dog.
        /// </summary>
        public override void StartScary()
        {
        }

        public override void SetupExitHomeTask(Task task)
        {
            base.SetupExitHomeTask(task);
            if (isSitting || isSleeping)
            {
                animator.SetBool("sleeping", false);
                animator.SetBool("sitting", false);
                
                isSitting = false;
                isSleeping = false;
                // Holds the worker until animator layer 0 leaves any state tagged "active_idle",
                // so the exit does not start while the sit or sleep animation still plays.
                brain.PushTask(new CharacterTaskWaitCondition(x => !animator.GetCurrentAnimatorStateInfo(0).IsTag("active_idle")));
            }
        }

        public override void ProcessIdleTick()
        {
            if (currentIdleState == eIdleState.Idle)
            {
                // Picks branch 0 to 3 from the weights 25, 25, 25 and 50 passed to
                // SelectIndexByPriorities.
                var result = ResourceManager.SelectIndexByPriorities(new float[] { 25f, 25f, 25f, 50f });
                if (result == 0) // no sit, no move
                {
                    base.ProcessIdleTick();
                }
                else if (result == 1) // sit
                {
                    isSitting = true;
                    animator.SetBool("sitting", true);
                    currentIdleState = eIdleState.Sitting;
                }
                else if (result == 2) // sleep
                {
                    isSleeping = true;
                    animator.SetBool("sleeping", true);
                    currentIdleState = eIdleState.Sleeping;
                }
                else if (result == 3) // move around
                {
                    var dogTarget = uFrame.Kernel.uFrameKernel.Container.Resolve<PathService>().GetRandomDogPoint(transform.position);
                    if (dogTarget != null)
                    {
                        isMoving = true;
                        mover.MoveTo(dogTarget, 0, false);
                    }
                    // The state becomes MovingToPath even when no dog point was found; that branch
                    // returns to Idle as soon as the mover reports no target.
                    currentIdleState = eIdleState.MovingToPath;
                    animator.SetBool("sleeping", false);
                    animator.SetBool("sitting", false);
                }
            }
            else if (currentIdleState == eIdleState.Sitting || currentIdleState == eIdleState.Sleeping)
            {
                // A sit or sleep lasts one idle tick: the next tick clears both poses and returns
                // to Idle.
                animator.SetBool("sleeping", false);
                animator.SetBool("sitting", false);
                isSleeping = false;
                isSitting = false;
                currentIdleState = eIdleState.Idle;
            }
            else if (currentIdleState == eIdleState.MovingToPath)
            {
                if (!mover.IsHaveTarget())
                {
                    animator.SetBool("sleeping", false);
                    animator.SetBool("sitting", false);
                    currentIdleState = eIdleState.Idle;
                }
            }
        }
    }
}
