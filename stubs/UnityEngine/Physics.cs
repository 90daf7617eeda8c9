// Stand-in for Unity's physics (Unity cannot run here): colliders hold their shape and give their
// world box; no physics runs, so Physics.Raycast hits nothing.
namespace UnityEngine
{
    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public static partial class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default(RaycastHit); return false; }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>The box's eight corners through the transform, boxed again in world axes.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    min = i == 0 ? p : Vector3.Min(min, p);
                    max = i == 0 ? p : Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
    }

    public partial class Collider2D : Behaviour { }
    public partial class Effector2D : Behaviour { }
}
