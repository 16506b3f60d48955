using UnityEngine;

/// <summary>
/// Camera effect: Blink flashes the light to full and it fades back over duration seconds.
/// </summary>
public class LightBlinkEffect : MonoBehaviour
{
    public float duration = 0.5f;
    public float intensity;

    public void Blink()
    {
        intensity = 1f;
    }

    void Update()
    {
        if (intensity > 0f)
        {
            intensity = Mathf.Max(0f, intensity - Time.deltaTime / duration);
        }
    }
}
