/*
 * State action that re-enables a chosen ResourceMapEntity, clearing its eventOnDisabled flag, and
 * then publishes GoalUpdateAttentionCmd before finishing.
 */
using GartaLin.Classes;
using GartaLin.Services;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_EnableObject : FsmStateAction
    {
        public FsmGameObject gameObject = new FsmGameObject();

        public override void OnEnter()
        {
            // A missing object or component skips only the flag changes; the command below is
            // still published.
            if (gameObject.Value != null && gameObject.Value.GetComponent<ResourceMapEntity>() != null)
            {
                gameObject.Value.GetComponent<ResourceMapEntity>().isEnabled = true;
                gameObject.Value.GetComponent<ResourceMapEntity>().eventOnDisabled = false;
            }

            //Update goals
            uFrame.Kernel.uFrameKernel.Instance.Publish(new GoalUpdateAttentionCmd());

            Finish();


        }


    }
}
