/*
 * State action that publishes ShowFloatText at an object's position offset by deltaPosition, then
 * finishes; with no object nothing is shown.
 */
using GartaLin.Services;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_ShowFlyingText : FsmStateAction
    {
        public FsmGameObject gameObject = new FsmGameObject();
        public FsmString text = new FsmString();
        public FsmVector2 deltaPosition = new FsmVector2();

        public override void OnEnter()
        {
            
            if (gameObject.Value != null)
            {
                // The Vector2 offset gets z 0: an object at (2,3,5) with (0,1) shows at (2,4,5).
                uFrame.Kernel.uFrameKernel.Instance.Publish(new ShowFloatText() { position = gameObject.Value.transform.position + (Vector3)deltaPosition.Value, text = text.Value._() });
            }

            Finish();

        }


    }
}
