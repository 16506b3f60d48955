/*
 * State action that, on its first update, makes sure the main camera has a LightBlinkEffect, sends
 * it Blink and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_SwitchElectricity : HutongGames.PlayMaker.FsmStateAction
{

    public override void Reset()
    {
        base.Reset();
    }

    public override void OnUpdate()
    {

        // Added on demand so the Blink message below has a receiver.
        if (Camera.main.GetComponent<LightBlinkEffect>() == null)
        {
            Camera.main.gameObject.AddComponent<LightBlinkEffect>();
        }

        Camera.main.SendMessage("Blink", SendMessageOptions.DontRequireReceiver);

        Finish();
    }

    public override void OnEnter()
    {

    }


}
