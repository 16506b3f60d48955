/*
 * Adds a LightBlinkEffect component to the main camera once the scene loads.
 */
using UnityEngine;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class LightBlinkSupport : Entity
    {
        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
            Camera.main.gameObject.AddComponent<LightBlinkEffect>();
        }
    }
}
