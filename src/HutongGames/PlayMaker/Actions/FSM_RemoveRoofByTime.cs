/*
 * State action that hands a roof's SpriteRenderer and two durations to
 * LevelRuleController.RemoveRoof on the first update after entry, then finishes; the controller
 * does any timing, and this action does not count down.
 */
using GartaLin.Services;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_RemoveRoofByTime : FsmStateAction
    {
        public FsmGameObject fsmGameObject = new FsmGameObject();
        public FsmFloat maxTimeout = new FsmFloat();
        public FsmFloat maxWaitTimeout = new FsmFloat();
        SpriteRenderer renderer;
        float timeout;
        float waitTimeout;

        public override void OnEnter()
        {
            renderer = null;
            if (fsmGameObject.Value != null)
            {
                renderer = fsmGameObject.Value.GetComponent<SpriteRenderer>();
            }
            timeout = maxTimeout.Value;
            waitTimeout = maxWaitTimeout.Value;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (renderer != null)
            {
                // The wait duration is passed before the max duration, the reverse of the field
                // order.
                uFrame.Kernel.uFrameKernel.Container.Resolve<LevelRuleController>().RemoveRoof(fsmGameObject.Value, renderer, waitTimeout, timeout);
                Finish();
            }

        }


    }
}
