namespace HutongGames.PlayMaker.Actions
{
    public class FSM_ResetGlobalVariable : FsmStateAction
    {
        [RequiredField]
        public FsmInt variable;


        public override void Awake()
        {
            base.Awake();

            // Zeroed once when the FSM initialises, not on each state entry.
            variable.Value = 0;

        }
    }
}
