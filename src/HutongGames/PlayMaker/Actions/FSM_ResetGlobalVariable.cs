/*
 * State action that writes 0 into the bound integer variable and finishes within the same entry
 * call.
 */
namespace HutongGames.PlayMaker.Actions
{
    public class FSM_ResetGlobalVariable : FsmStateAction
    {
        [RequiredField]
        public FsmInt variable;


        public override void OnEnter()
        {
            base.OnEnter();

            // Zeroed on each state entry.
            variable.Value = 0;
            Finish();
        }
    }
}
