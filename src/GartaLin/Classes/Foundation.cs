/*
 * A build spot that shows progress through a set of state objects and spawns resource prefabs on
 * its spot. SetState activates the state at floor(progress × count). Spawn loads
 * "SimpleResources/" plus a name built from the resource type and count, places the copy at this
 * object's position under the same parent, plays punch, highlight and FX effects, and turns on the
 * ready FX that Start turned off.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    public class Foundation : MapEntity
    {
        public Transform[] states;
        public FXEntity readyFX;
        
        public Foundation() { }

        public override void Awake()
        {
            base.Awake();
        }

        protected override IEnumerator Start()
        {
            SetState(0f);
            toggleFx(false);
            return base.Start();
        }

        public void toggleFx(bool flag)
        {
            if (readyFX != null)
            {
                if (flag) readyFX.StartEmission();
                else readyFX.StopEmission();
            }
        }
        
        public virtual bool isEmpty()
        {
            return true;
        }
        
        public virtual GameObject Spawn(Resource.eType type, int count)
        {
            string prefabName = type.ToString().ToLower();
            // Size suffix: count 1 uses the bare lowercase type name, 2 adds "_middle", and any
            // other count, including 0, adds "_big".
            if (count == 1)
            {
                
            }
            else if (count == 2)
            {
                prefabName += "_middle";
            }
            else
            {
                prefabName += "_big";
            }

            GameObject go = (UnityEngine.Object.Instantiate(Resources.Load("SimpleResources/" + prefabName)) as GameObject);
            go.SendMessage("OnSceneLoaded");
            go.transform.parent = transform.parent;
            go.transform.position = transform.position;
            iTween.PunchScale(go, iTween.Hash("amount", Vector3.one * 0.3f));
            go.gameObject.SendMessage("PunchHighlight", SendMessageOptions.RequireReceiver);
            Publish(new PlayFXCmd { fxName = "fx-barrier-small-fin", position = transform.position });
            toggleFx(true);
            return go;
        }

        public void SetState(float progress)
        {
            if (states.Length > 0)
            {
                // For example, with 4 states, progress 0.5 gives index 2; progress 1 gives index
                // 4, which matches no state, so all are hidden.
                int idx = Mathf.FloorToInt(progress * states.Length);
                for (int i = 0; i < states.Length; ++i)
                {
                    states[i].gameObject.SetActive(i == idx);
                }
            }
        }
    }
}
