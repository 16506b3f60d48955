using GartaLin.Services;

namespace HutongGames.PlayMaker.Actions
{

    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_UpdateGoals : FsmStateAction
    {
        public FsmFloat Delay = 0;
        private float timeout;

        public override void OnEnter()
        {
            timeout = Delay.Value;
        }

        public override void OnUpdate()
        {
            // Counts down a copy taken on entry; a Delay of 0 fires on the first update.
            timeout -= UnityEngine.Time.deltaTime;

            if (timeout<0)
            {
                // isUpdate is set here, unlike in FSM_EnableObject.
                uFrame.Kernel.uFrameKernel.Instance.Publish(new GoalUpdateAttentionCmd() { isUpdate = true });
                Finish();
            }
        }
    }
}
