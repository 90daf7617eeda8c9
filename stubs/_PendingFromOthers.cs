// TEMPORARY placeholders (branch thirdparty) for types that the values branch writes: Texture's
// size, Texture2D, Material, MeshRenderer, RenderTexture. Only the members the third-party
// stand-ins use. DELETE THIS FILE AT MERGE.
namespace UnityEngine
{
    public partial class Texture
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data) { return data != null && data.Length > 8 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'; }
    }

    public class RenderTexture : Texture { }
    public class Material : Object { }
    public class MeshRenderer : Component { }
}
