/*
 * State action that publishes ShowDialogueCmd with the chosen dialogue name on entry and finishes.
 */
using GartaLin.Services;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Dialogues")]
    [Tooltip("Show dialogue")]
    public class FSM_ShowDialogue : FsmStateAction
    {

        [UIHint(UIHint.Variable)]
        [Tooltip("Dialogue name")]
        public FsmString name = new FsmString();
        public override void Reset()
        {
            base.Reset();
            name.Value = string.Empty;

        }
        public override void OnEnter()
        {
            // Null or empty names, including the empty default from Reset, publish nothing, but
            // the action still finishes.
            if (!string.IsNullOrEmpty(name.Value))
            {
                uFrame.Kernel.uFrameKernel.Instance.Publish(new ShowDialogueCmd() { name = name.Value });
            }
            Finish();
        }


    }
}
