/*
 * State action that waits a set time after entry, then publishes a PlayFXCmd through the Entity
 * component of the chosen object and finishes. OnEnter resolves the Entity and copies the delay,
 * and OnUpdate counts it down.
 */
using HutongGames.PlayMaker;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Services;
using UnityEngine;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_PlayFXByTime : HutongGames.PlayMaker.FsmStateAction
{
    //----members-----------------
    private Entity entity;
    private float timeout;

    //------------
    public HutongGames.PlayMaker.FsmGameObject go = new HutongGames.PlayMaker.FsmGameObject();
    public HutongGames.PlayMaker.FsmFloat time = new HutongGames.PlayMaker.FsmFloat();
    public HutongGames.PlayMaker.FsmString fxName = new HutongGames.PlayMaker.FsmString();
    public HutongGames.PlayMaker.FsmVector3 fxPosition = new HutongGames.PlayMaker.FsmVector3();


    public override void Reset()
    {
        base.Reset();
        go.Value = null;
        time.Value = 0;
        fxName.Value = null;
    }
    public override void OnUpdate()
    {
        if (entity == null)
        {
            return;
        }

        // Counts down a copy taken on entry, so each entry waits the full time.
        timeout -= Time.deltaTime;
            
        // Strictly below zero, so a time of 0 fires on the first update once deltaTime is
        // subtracted.
        if (timeout < 0 )
        {
            // A zero fxPosition counts as unset: (0,0,0) plays at the entity's position, while
            // (1,2,0) plays at (1,2,0).
            Vector3 position = fxPosition.Value.sqrMagnitude > 0 ? fxPosition.Value :  entity.transform.position;

            entity.Publish(new PlayFXCmd() { owner = entity, fxName = fxName.Value, position = position });
            Finish();
        }
    }



    public override void OnEnter()
    {
        timeout = time.Value;
        // Cleared first so an entity found on a previous entry is not reused when go is now empty.
        entity = null;
        if (go.Value != null)
        {
            entity = go.Value.GetComponent<Entity>();
        }
    }


}
