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
        public Rect rect = new Rect(0, 0, 1, 1);
        public Rect textureRect = new Rect(0, 0, 1, 1);
        public Bounds bounds = new Bounds(Vector3.zero, new Vector3(0.01f, 0.01f, 0f));
    }

    // Properties by name; floats are kept as the x of a Vector4. HasProperty: the property has been set.
    public class Material : Object
    {
        [SerializeField] List<string> names = new List<string>();
        [SerializeField] List<Vector4> values = new List<Vector4>();

        public bool HasProperty(string name) { return names.Contains(name); }
        public void SetFloat(string name, float value) { SetVector(name, new Vector4(value, 0, 0, 0)); }
        public float GetFloat(string name) { return GetVector(name).x; }

        public void SetVector(string name, Vector4 value)
        {
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); values.Add(value); } else values[i] = value;
        }

        public Vector4 GetVector(string name) { int i = names.IndexOf(name); return i < 0 ? Vector4.zero : values[i]; }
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

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var s = transform.lossyScale;
                var b = sprite.bounds;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z))));
            }
        }
    }
}
