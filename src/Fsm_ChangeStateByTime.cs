/*
 * State action that waits a set time after entry, then sends SendMessageSetState with the idx
 * value to a target object and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class Fsm_ChangeStateByTime : HutongGames.PlayMaker.FsmStateAction
{
    public FsmGameObject go = new FsmGameObject();
    public FsmFloat time = new FsmFloat();
    public FsmInt idx = new FsmInt();
    private float timeout;

    public override void Awake()
    {
        base.Awake();

        // Reset clears go, so this fallback is what points an unset target at the FSM's own
        // GameObject.
        if (go.Value == null)
        {
            go.Value = Fsm.GameObject;
        }


    }

    public override void Reset()
    {
        base.Reset();
        go.Value = null;
        time.Value = 0;
        idx.Value = 0;


    }



    public override void OnEnter()
    {
        timeout = time.Value;
    }

    public override void OnUpdate()
    {
        if (go.Value == null)
        {
            return;
        }

        // Counts down a copy taken on entry, so each entry waits the full time.
        timeout -= Time.deltaTime;
            
        // A time of 0 fires on the first update, since deltaTime has already been subtracted.
        if (timeout < 0 )
        {
            go.Value.SendMessage("SendMessageSetState", idx.Value, SendMessageOptions.DontRequireReceiver);
            Finish();
        }

    }
}
