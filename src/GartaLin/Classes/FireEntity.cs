/*
 * Keeps a fire from being worked on while the object tagged "Well" exists with level 0 or lower.
 * In that case the click punches and highlights the well and shows a click hint with the
 * "hint.default.requirewell" header instead of starting work. With no well in the scene, or a well
 * above level 0, the click goes to the base repairable handling.
 */
using GartaLin.Utils;
using UnityEngine;

namespace GartaLin.Classes
{
    public class FireEntity : ResourceRepairable
    {
        public FireEntity() { }
        
        public override void OnInputDown()
        {
            if (IsWorkAvailable())
            {
                var well = GameObject.FindGameObjectWithTag("Well");
                // The level check needs a ResourceRepairable component on the well object.
                if (well == null || well.GetComponent<ResourceRepairable>().level > 0)
                    base.OnInputDown();
                else
                {
                    if (well != null)
                    {
                        well.SendMessage("PunchHighlight", SendMessageOptions.RequireReceiver);
                        iTween.PunchScale(well, iTween.Hash("amount", Vector3.one * 0.1f));
                    }
                    Publish(new GartaLin.Services.ShowHintCmd{
                        target = GetComponent<Interfaces.IHintable>(),
                        overrideHeader = TR._("hint.default.requirewell"),
                        workerType = GetComponent<ITaskTarget>().GetWorkerType(),
                        showRequire = false,
                        showDescription = false,
                        showProduce = false,
                        click = true,
                        showWillProduce = false,
                        headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                    });
                }
            }
        }
    }
}
