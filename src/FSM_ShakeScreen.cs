/*
 * State action that waits Delay seconds after entry, then sends Shake to the main camera and
 * finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_ShakeScreen : HutongGames.PlayMaker.FsmStateAction
{
    public HutongGames.PlayMaker.FsmFloat Delay = new HutongGames.PlayMaker.FsmFloat("Delay");
    private float timeout;

    public override void Reset()
    {
        base.Reset();
     
    }

    public override void OnUpdate()
    {
        // Decrements only while positive, so it fires on the update after reaching zero: a Delay
        // of 0.5 at 0.25 per frame fires on the third update.
        if (timeout>0)
        {
            // Counts down a copy taken on entry, so entering the state again waits again.
            timeout -= Time.deltaTime;
        }
        else
        {
            Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);
            Finish();
        }
      
    }

    public override void OnEnter()
    {
        timeout = Delay.Value;
    }

}
