/*
 * Unity helper extensions: shader highlight sweeps for sprites and UI images, removing an array
 * item, entry-point lookups that fall back when no MapEntity is present, and enabling or disabling
 * renderers of one type. The highlight helpers gather materials and hand them to coroutines. These
 * drive the _HighlightVisibility, _HighlightU, _HighlightV and _SpriteBounds shader properties
 * each frame, but only on materials that have _HighlightTexture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GartaLin
{
    public static class Extensions
    {
        public static void AnimateShaderHighlight(this MonoBehaviour self)
        {
            SpriteRenderer[] renderers = self.gameObject.GetComponentsInChildren<SpriteRenderer>();
            Material[] materials = new Material[renderers.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                // Reading Renderer.material gives each renderer its own material instance, so the
                // highlight does not change a shared material.
                materials[i] = renderers[i].material;
            }
            self.StartCoroutine(_AnimateShaderHighlight(renderers, materials));
        }

        public static void UIShaderHighlightInitialize(this MonoBehaviour self)
        {
            Image[] images = self.gameObject.GetComponentsInChildren<Image>();
            for (int i = 0; i < images.Length; i++)
            {
                // Copies each Image material so highlight values set later stay per image; images
                // without a sprite keep the copy but get no bounds.
                images[i].material = Object.Instantiate(images[i].material);
                if (images[i].sprite == null) continue;
                Rect rect = images[i].sprite.textureRect;
                int width = images[i].sprite.texture.width;
                int height = images[i].sprite.texture.height;
                // Sprite rect in normalized texture coordinates; for example, a 64×64 rect at
                // (128, 0) in a 256×256 texture gives (0.5, 0, 0.25, 0.25).
                images[i].material.SetVector("_SpriteBounds", new Vector4(
                    rect.xMin / width, rect.yMin / height, rect.width / width, rect.height / height));
                images[i].material.SetFloat("_HighlightVisibility", 0f);
                images[i].material.SetFloat("_HighlightU", 0f);
            }
        }
        
        public static void AnimateUIShaderHighlight(this MonoBehaviour self)
        {
            Image[] images = self.gameObject.GetComponentsInChildren<Image>();
            Material[] materials = new Material[images.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = images[i].material;
            }
            self.StartCoroutine(_AnimateUIShaderHighlight(materials));
        }
        
        public static IEnumerator _AnimateUIShaderHighlight(Material[] materials)
        {
            // Waits one frame before starting the sweep.
            yield return null;
            float timeout = 1f;
            float maxTimeout = 1f;
            while (timeout > 0)
            {
                var progress = 1f - timeout / maxTimeout;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i].HasProperty("_HighlightTexture"))
                    {
                        // Visibility rises and falls linearly: 0 at progress 0, 1 at 0.5 and 0 at
                        // 1; for example, progress 0.25 gives 0.5.
                        materials[i].SetFloat("_HighlightVisibility", 1f - Mathf.Abs(progress - 0.5f) * 2f);
                        materials[i].SetFloat("_HighlightU", -progress * 0.4f);
                        materials[i].SetFloat("_HighlightV", progress * 1.2f - 0.5f);
                    }
                }
                // At 0.6 per second the UI sweep takes about 1.67 s of frame time.
                timeout -= Time.deltaTime * 0.6f;
                yield return null;

                // This reset follows the yield inside the loop. The next pass sets visibility
                // again before the following yield, and the last pass leaves it at 0.
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i].HasProperty("_HighlightTexture"))
                    {
                        materials[i].SetFloat("_HighlightVisibility", 0f);
                    }
                }
            }
        }
        
        public static IEnumerator _AnimateShaderHighlight(SpriteRenderer[] renderers, Material[] materials)
        {
            yield return null;
            float timeout = 1f;
            float maxTimeout = 1f;
            while (timeout > 0)
            {
                var progress = 1f - timeout / maxTimeout;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i].HasProperty("_HighlightTexture") && renderers[i].sprite != null)
                    {
                        var rect = renderers[i].sprite.textureRect;
                        int width = renderers[i].sprite.texture.width;
                        int height = renderers[i].sprite.texture.height;
                        // Bounds are recomputed every frame, so they follow sprite changes during
                        // the sweep.
                        materials[i].SetVector("_SpriteBounds", new Vector4(
                            rect.xMin / width, rect.yMin / height, rect.width / width, rect.height / height));
                        materials[i].SetFloat("_HighlightVisibility", 1f - Mathf.Abs(progress - 0.5f) * 2f);
                        materials[i].SetFloat("_HighlightU", -progress * 0.2f);
                        materials[i].SetFloat("_HighlightV", progress - 0.5f);
                    }
                }
                // The sprite sweep lasts about 1 s; afterwards visibility is set to 0 on every
                // material.
                timeout -= Time.deltaTime;
                yield return null;
            }
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetFloat("_HighlightVisibility", 0f);
            }
        }
        
        public static T[] RemoveFromArray<T>(this T[] original, T itemToRemove)
        {
            // Only the first match is removed; for example, removing a from [a, b, a] gives [b,
            // a]. When the item is absent, the same array instance is returned.
            int index = Array.IndexOf(original, itemToRemove);
            if (index == -1)
                return original;

            var list = new List<T>(original);
            list.RemoveAt(index);
            return list.ToArray();
        }
        
        public static Vector3 GetEntryPoint(this GameObject gameObject, int idx) 
        {
            MapEntity mapEntity = gameObject.GetComponent<MapEntity>();
            if (mapEntity != null)
            {
                return mapEntity.GetEntryPoint(idx);
            }
            // Objects without a MapEntity use their own position for any index.
            return gameObject.transform.position;
        }

        public static bool HaveEntryPoint(this GameObject gameObject, int idx)
        {
            MapEntity mapEntity = gameObject.GetComponent<MapEntity>();
            if (mapEntity != null)
            {
                return mapEntity.HaveEntryPoint(idx);
            }
            return false;
        }

        public static void ToggleComponents<T>(this GameObject gameObject, bool flag) where T : Renderer
        {
            // GetComponentsInChildren without includeInactive skips renderers on inactive objects.
            T[] renderers = gameObject.GetComponentsInChildren<T>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = flag;
            }
        }
    }
}
