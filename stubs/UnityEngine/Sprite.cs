// Stand-in for UnityEngine.Sprite (Unity cannot run here): a part of a texture with its pivot and scale.
namespace UnityEngine
{
    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture ? texture.name : "" };
        }
    }
}
