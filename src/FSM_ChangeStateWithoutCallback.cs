/*
 * PlayMaker state action that, on its first update, sends SendMessageSetStateWithoutTaskCallback
 * with the idx value to a target object and then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_ChangeStateWithoutCallback : HutongGames.PlayMaker.FsmStateAction
{
    public FsmGameObject go = new FsmGameObject();
    public FsmInt idx = new FsmInt();

    public override void Awake()
    {
        base.Awake();

        // Falls back to the FSM's own GameObject, so an unset target addresses the owner.
        if (go.Value == null)
        {
            go.Value = Fsm.GameObject;
        }


    }

    public override void Reset()
    {
        base.Reset();

        if (go.Value == null)
        {
            go.Value = Fsm.GameObject;
        }

        idx.Value = 0;
    }



    public override void OnUpdate()
    {
        if (go.Value==null)
        {
            return;
        }

        // DontRequireReceiver means a target without a matching method is skipped without an
        // error.
        go.Value.SendMessage("SendMessageSetStateWithoutTaskCallback", idx.Value, SendMessageOptions.DontRequireReceiver);
        Finish();

    }
}
