// Stand-in for the Unity engine: the UI classes (Canvas, Image, Text, InputField, Button, CanvasGroup, LayoutElement, CanvasScaler); nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Listeners added in code are not copied by Instantiate, as in the engine.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { (listeners ??= new List<UnityAction>()).Add(call); }

        public void Invoke()
        {
            if (listeners == null) return;
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        static Material defaultMaterial;

        public Color color = Color.white;
        [SerializeField] Material m_Material;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Without its own material a graphic shows the shared default UI material.
        public Material material
        {
            get { return m_Material ? m_Material : (defaultMaterial ? defaultMaterial : defaultMaterial = new Material { name = "Default UI Material" }); }
            set { m_Material = value; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    // The host types by setting text.
    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    // The host clicks with onClick.Invoke().
    public class Button : MonoBehaviour
    {
        public bool interactable = true;

        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth = -1f;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight }

        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }
}
