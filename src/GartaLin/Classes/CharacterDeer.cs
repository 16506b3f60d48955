/*
 * Sends the character along a path to a target and starts its action animation there, either right
 * away or once a given resource's task completes.
 */
namespace GartaLin.Classes
{
    using System;
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UniRx;
    using UnityEngine;

    public class CharacterDeer : CharacterEntity
    {
        public ResourceMapEntity triggerTarget;
        public GameObject target;

        public override void Awake()
        {
            base.Awake();
            if (triggerTarget != null)
            {
                // The filter compares game objects, so only completion of triggerTarget's task
                // starts the action; with no triggerTarget the action starts from Awake.
                this.OnEvent<EventTaskCompleted>().Where<EventTaskCompleted>(x => (x.target.GetGameObject() == triggerTarget.GetGameObject()))
                    .Subscribe(x =>
                    {
                        StartAction();
                    });
            }else
            {
                StartAction();
            }
            
        }

        public virtual void StartAction()
        {
            // Waits until a path to target exists, walks there, then turns on the action
            // animation.
            this.brain.PushTask(new CharacterTaskWaitForPath(target));
            this.brain.PushTask(new CharacterTaskMoveTo(target, 0, true));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                base.gameObject.GetComponent<Animator>().SetBool("action", true);
            }));
        }
    }
}
