// Stand-in for the Unity engine: 2D colliders (bounds, point tests) and Physics2D point queries; nothing is simulated.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public abstract Bounds bounds { get; }

        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), 0f));
            }
        }
    }

    public static class Physics2D
    {
        // Enabled colliders on live objects containing the point, the nearest to the camera (lowest z) first.
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return World.FindAll(typeof(Collider2D)).Cast<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPointAll(point).FirstOrDefault(); }
    }
}
