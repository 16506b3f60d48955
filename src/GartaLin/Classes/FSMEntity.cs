/*
 * Forwards two kernel events, level start and the command to go to the main location, to this
 * object's PlayMaker FSM as FSM events.
 */
using UnityEngine;
using UniRx;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class FSMEntity : Entity
    {
        public override void Awake()
        {
            base.Awake();

            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                // The FSM is looked up on every event, so an object without one just ignores the
                // event.
                var fsm = GetComponent<PlayMakerFSM>();
                if (fsm != null)
                {
                    fsm.SendEvent("ON_GAME_STARTED");
                }
            });

            this.OnEvent<GoToMainLocationCmd>().Subscribe(x =>
            {
                var fsm = GetComponent<PlayMakerFSM>();
                if (fsm != null)
                {
                    fsm.SendEvent("ON_GO_TO_MAIN_LOCATION");
                }
            });
        }
    }

}
