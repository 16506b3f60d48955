/*
 * State action that publishes GoalEventCmd carrying the ev string on each entry, then finishes.
 * Unlike the dialogue action, an empty string is still published.
 */
using GartaLin.Services;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Quests")]
    [Tooltip("Trigger a quest event")]
    public class FSM_SendQuestEvent : FsmStateAction
    {

        [UIHint(UIHint.Variable)]
        [Tooltip("Custom event to send")]
        public FsmString ev = new FsmString();

        public override void Reset()
        {
            base.Reset();
            ev.Value = string.Empty;

        }

        public override void OnEnter()
        {

            uFrame.Kernel.uFrameKernel.Instance.Publish(new GoalEventCmd() { ev = ev.Value });

            Finish();


        }


    }
}
