using GartaLin.Services;

namespace HutongGames.PlayMaker.Actions
{

    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_UpdateGoals : FsmStateAction
    {
        public FsmFloat Delay = 0;

        public override void OnUpdate()
        {
            // Counts down the variable itself; a Delay of 0 fires on the first update.
            Delay.Value -= UnityEngine.Time.deltaTime;

            if (Delay.Value<0)
            {
                // isUpdate is set here, unlike in FSM_EnableObject.
                uFrame.Kernel.uFrameKernel.Instance.Publish(new GoalUpdateAttentionCmd() { isUpdate = true });
                Finish();
            }
        }
    }
}
