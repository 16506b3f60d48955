// Stand-in for the Unity engine: Renderer, SpriteRenderer, Sprite, Texture2D and Material (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    // A blank sprite is one pixel (0.01 units) of a 1x1 texture; the host may set its fields.
    public class Sprite : Object
    {
        public Texture2D texture = new Texture2D(1, 1);
        public Rect textureRect = new Rect(0, 0, 1, 1);
        public Bounds bounds = new Bounds(Vector3.zero, new Vector3(0.01f, 0.01f, 0f));
    }

    // HasProperty: the property has been set (nothing reads the values back).
    public class Material : Object
    {
        [SerializeField] List<string> names = new List<string>();

        public bool HasProperty(string name) { return names.Contains(name); }
        public void SetFloat(string name, float value) { Set(name); }
        public void SetVector(string name, Vector4 value) { Set(name); }
        void Set(string name) { if (!names.Contains(name)) names.Add(name); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool ownMaterial;

        // The first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    sharedMaterial = sharedMaterial ? Instantiate(sharedMaterial) : new Material { name = "Default-Material" };
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
