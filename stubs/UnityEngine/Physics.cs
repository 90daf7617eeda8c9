// Stand-in for Unity's physics (Unity cannot run here): colliders hold their shape and give their
// world box; a ray hits the active, enabled colliders whose box it crosses (a box collider's own box, turned
// with it), on the layers that its mask allows, the nearest first. No physics runs.
using System.Linq;

namespace UnityEngine
{
    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; }
        public Vector3 direction { get; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static partial class Physics
    {
        /// <summary>The nearest collider under the ray within the distance, on a layer of the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            float nearest = float.PositiveInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) { continue; }
                float d = c.RayEnter(ray.origin, ray.direction);
                if (d > maxDistance || d >= nearest) { continue; }
                nearest = d;
                hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
            }
            return hitInfo.collider != null;
        }

        // where the ray enters the box (0 from inside it), infinity when it misses it
        internal static float Enter(Vector3 origin, Vector3 direction, Bounds box)
        {
            float near = 0f, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], min = box.min[axis], max = box.max[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < min || o > max) { return float.PositiveInfinity; }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) { return float.PositiveInfinity; }
            }
            return near;
        }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>The collider's box in world axes.</summary>
        public Bounds bounds { get { return WorldBounds(); } }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, transform.lossyScale); }
        /// <summary>How far along the ray it enters the collider (0 from inside it), infinity when it misses it.</summary>
        internal virtual float RayEnter(Vector3 origin, Vector3 direction) { return Physics.Enter(origin, direction, bounds); }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>The box's eight corners through the transform, boxed again in world axes.</summary>
        internal override Bounds WorldBounds()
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
        /// <summary>The ray against the box itself, turned and scaled with its transform (not its box in world axes), as Unity casts it.</summary>
        internal override float RayEnter(Vector3 origin, Vector3 direction)
        {
            Vector3 local = transform.InverseTransformPoint(origin);
            return Physics.Enter(local, transform.InverseTransformPoint(origin + direction) - local, new Bounds(center, size));
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    public partial class Collider2D : Behaviour { }
    public partial class Effector2D : Behaviour { }
}
