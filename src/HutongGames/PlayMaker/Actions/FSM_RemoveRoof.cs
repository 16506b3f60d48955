/*
 * State action that, on entry, removes a roof: through RoofEntity.Remove when the object has that
 * component, otherwise by deactivating the object. It finishes immediately in every case.
 */
using HutongGames.PlayMaker;
using GartaLin.Classes;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Roofs")]
    [Tooltip("Remove roof")]
    public class FSM_RemoveRoof : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [Tooltip("Roof object")]
        public FsmGameObject
            go = new FsmGameObject();

        public override void Reset()
        {
            base.Reset();
            go.Value = null;

        }

        public override void OnEnter()
        {
            // A null target does nothing but finish.
            if (go.Value != null)
            {
                RoofEntity roof = go.Value.GetComponent<RoofEntity>();
                if (roof != null)
                {
                    roof.Remove();
                }
                else
                {
                    go.Value.SetActive(false);
                }
            }

            Finish();
        }


    }
}
