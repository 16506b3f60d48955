/*
 * State action that, on entry, clears isEnabled and sets eventOnDisabled on the owner's
 * ResourceMapEntity, then finishes; the owner must carry that component.
 */
using UnityEngine;
using GartaLin.Classes;
using GartaLin.Services;

namespace HutongGames.PlayMaker.Actions
{
    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_DisableObjectWithNotification : FsmStateAction
    {

        public override void OnEnter()
        {
            Owner.GetComponent<ResourceMapEntity>().isEnabled = false;
            Owner.GetComponent<ResourceMapEntity>().eventOnDisabled = true;
            Finish();


        }


    }
}
