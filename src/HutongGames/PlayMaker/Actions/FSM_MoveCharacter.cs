/*
 * State action that walks the owner's Mover to a target object and stays active until the Mover
 * reports no target. On entry it also publishes PathRemoveObjectLinkCmd for the mover's object;
 * with no target it finishes at once.
 */
using GartaLin;
using GartaLin.Services;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Character control")]
    [Tooltip("Move character to position")]
    public class FSM_MoveCharacter : FsmStateAction
    {
        //-------members----------------
        Mover mover;
        //------------------------------

        [UIHint(UIHint.Variable)]
        [Tooltip("Target point")]
        public FsmGameObject go = new FsmGameObject();

        public override void Awake() { base.Awake(); }

        public override void Reset()
        {
            base.Reset();
            go.Value = null;

        }

        public override void OnEnter()
        {
            if (go.Value != null)
            {
                mover = Owner.GetComponent<Mover>();
                mover.MoveTo(go.Value, 0, true);

                uFrame.Kernel.uFrameKernel.Instance.Publish(new PathRemoveObjectLinkCmd() { target = mover.gameObject });
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Polled each frame: the Mover's own target state is the only completion signal.
            if (!mover.IsHaveTarget())
            {
                Finish();
            }
        }

    }
}
