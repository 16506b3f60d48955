/*
 * Leads the character to the scene's MainBuilding and removes it from the map, starting at once or
 * when a trigger resource's task completes.
 */
namespace GartaLin.Classes
{
    using System;
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UniRx;
    using UnityEngine;

    public class CharacterIndian : CharacterEntity
    {
        public ResourceMapEntity triggerTarget;
        private MainBuilding mainBuilding;

        public override void Awake()
        {
            base.Awake();
            // Looked up once here, before StartAction, which can run within this same Awake when
            // no trigger is set.
            this.mainBuilding = GameObject.FindObjectOfType<MainBuilding>();
            if (triggerTarget != null)
            {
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
            this.brain.PushTask(new CharacterTaskWaitForPath(this.mainBuilding.gameObject));
            // The MAN_FREE count is pushed right after the path wait and before the walk, so it
            // comes when a path exists rather than on arrival.
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                this.Publish(new GartaLin.Services.AchievementCounterEvent { count = 1, ev = "MAN_FREE" });
            }));
            this.brain.PushTask(new CharacterTaskMoveTo(this.mainBuilding.gameObject, 0, true));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                base.gameObject.SetActive(false);
            }));
        }
    }
}
