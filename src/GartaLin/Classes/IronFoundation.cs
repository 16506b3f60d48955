/*
 * Foundation that spawns a resource object whose prefab size depends on the amount, then places
 * it, punches its scale and highlight, and plays a finish effect.
 */
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes
{
    public class IronFoundation : Foundation
    {
        public override GameObject Spawn(Resource.eType type, int count)
        {
            // The prefab name is the type name in lowercase plus a size suffix. For example, count
            // 4 gives "<type>_middle", and any count other than 2, 4 or 6 gives "_very_big".
            string resProto = type.ToString().ToLower();

            if (count == 2)
            {

            }
            else if (count == 4)
            {
                resProto += "_middle";
            }
            else if (count == 6)
            {
                resProto += "_big";
            }
            else
            {
                resProto += "_very_big";
            }

            var go = Instantiate(Resources.Load("SimpleResources/" + resProto)) as GameObject;


            // Sent without options, so a prefab with no OnSceneLoaded receiver raises a Unity
            // error.
            go.SendMessage("OnSceneLoaded");

            // The spawn becomes a sibling of the foundation at the same position.
            go.transform.parent = transform.parent;
            go.transform.position = transform.position;

            iTween.PunchScale(go, iTween.Hash("amount", Vector3.one * 0.3f));

            go.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);

            Publish(new PlayFXCmd { fxName = "fx-barrier-small-fin", position = transform.position });
            toggleFx(true);

            return go;
        }
    }

}
