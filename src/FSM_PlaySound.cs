/*
 * State action that plays a named sound through the SoundManager singleton once the configured
 * time has passed since entering the state, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using GartaLin.Services;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_PlaySound : HutongGames.PlayMaker.FsmStateAction
{
    public HutongGames.PlayMaker.FsmGameObject go = new HutongGames.PlayMaker.FsmGameObject();
    public HutongGames.PlayMaker.FsmFloat time = new HutongGames.PlayMaker.FsmFloat();
    public HutongGames.PlayMaker.FsmString soundName = new HutongGames.PlayMaker.FsmString();
    public HutongGames.PlayMaker.FsmVector3 soundPosition = new HutongGames.PlayMaker.FsmVector3();
    private float timeout;


    public override void Reset()
    {
        base.Reset();
        go.Value = null;
        time.Value = 0;
        soundName.Value = null;
    }
    public override void OnUpdate()
    {
        

        // Counts down a copy taken on entry; a time of 0 plays on the first update.
        timeout -= Time.deltaTime;
            
        if (timeout < 0 )
        {
            // Only the sound name varies between uses; the remaining two arguments are fixed
            // constants.
            SoundManager.GetInstance().PlaySound(soundName.Value, false, -1f);
            Finish();
        }
    }



    public override void OnEnter()
    {
        // Copied so the countdown never changes the shared FsmFloat.
        timeout = time.Value;
    }

}
