// TEMPORARY placeholders (delete at merge): minimal Rect, Bounds, Sprite, Texture and
// Camera so that the UI stand-in builds until the branch writing the rest of UnityEngine lands.
namespace UnityEngine
{
    public partial struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size { get { return new Vector2(width, height); } }
        public bool Contains(Vector2 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
    }

    public partial struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public partial class Texture : Object { }
    public partial class Sprite : Object { }
    public partial class Camera : Behaviour { }
}
