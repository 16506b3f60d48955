/*
 * A character walks to activationTarget, can play a one-second gathering animation, activates
 * activationTarget, walks to exitTarget and then deactivates itself. Awake disables it if either
 * target is missing. With triggerTarget set, the sequence starts when an EventTaskCreated names
 * that target; otherwise it starts at once after a wait for a path.
 */
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UniRx;
using UnityEngine;

namespace GartaLin.Classes
{
    public class CharacterSpawner : CharacterEntity
    {
        public GameObject activationTarget;
        public GameObject exitTarget;
        public ResourceMapEntity triggerTarget;
        public bool useGatheringAnimation;

        public override void Awake()
        {
            base.Awake();

            if (activationTarget == null || exitTarget == null) gameObject.SetActive(false);
            else
            if (triggerTarget != null)
            {
                // Each matching event queues a new full sequence, so a repeated task creation
                // repeats the run.
                OnEvent<EventTaskCreated>().Where(x => x.target.GetGameObject() == triggerTarget.GetGameObject())
                    .Subscribe(x => { StartAction(); });
            }
            else
            {
                brain.PushTask(new CharacterTaskWaitForPath(activationTarget));
                StartAction();
            }
        }

        /// <summary>
        /// Only pushes tasks onto the brain; it is virtual and can be overridden.
        /// </summary>
        public virtual void StartAction()
        {
            brain.PushTask(new CharacterTaskMoveTo(activationTarget));
            if (useGatheringAnimation)
            {
                // Uses the character handed to the task to find the Animator.
                brain.PushTask(new CharacterFunctionTask(x => { x.GetComponent<Animator>().SetBool("action", true); }));
                brain.PushTask(new CharacterTaskTimeout(1f));
                brain.PushTask(new CharacterFunctionTask(x => { x.GetComponent<Animator>().SetBool("action", false); }));
            }

            brain.PushTask(new CharacterFunctionTask(x => { activationTarget.gameObject.SetActive(true); }));
            brain.PushTask(new CharacterTaskMoveTo(exitTarget));
            brain.PushTask(new CharacterFunctionTask(x => { gameObject.SetActive(false); }));
        }
    }
}
