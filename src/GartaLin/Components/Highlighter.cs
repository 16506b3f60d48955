using UnityEngine;

namespace GartaLin.Components
{
    /// <summary>
    /// Receives highlight messages for a map object: a one-off shader sweep and a constant extra
    /// highlight, both off once highlighting is disabled.
    /// </summary>
    public class Highlighter : MonoBehaviour
    {
        public bool isHighlightingEnabled = true;

        public void PunchHighlight()
        {
            if (isHighlightingEnabled)
            {
                this.AnimateShaderHighlight();
            }
        }

        public void SetHighlightAdditionalValue(float value)
        {
            float additionalValue = isHighlightingEnabled ? value : 0f;
            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.SetFloat("_HighlightAdditional", additionalValue);
            }
        }

        public void DisableHighlighting()
        {
            SetHighlightAdditionalValue(0f);
            isHighlightingEnabled = false;
        }
    }
}
