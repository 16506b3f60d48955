/*
 * Each time this effect is taken from the pool, it makes sure the main camera has a
 * LightBlinkEffect and then tells the camera to blink.
 */
using UnityEngine;
using GartaLin.Classes;

public class FXLightblink : FXEntity
{
    public override void OnPoolFetch()
    {
        base.OnPoolFetch();

        if (Camera.main.GetComponent<LightBlinkEffect>() == null)
        {
            // The component is added before the message is sent, so the Blink message has a
            // receiver on first use.
            Camera.main.gameObject.AddComponent<LightBlinkEffect>();
        }

        Camera.main.SendMessage("Blink", SendMessageOptions.DontRequireReceiver);
    }
}
