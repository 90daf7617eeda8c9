// TEMPORARY placeholders (branch thirdparty) for types that other branches write (values: Texture,
// Texture2D, Material, MeshRenderer, RenderTexture; ui: Text, Button). Only the members the
// third-party stand-ins use. DELETE THIS FILE AT MERGE.
using UnityEngine.Events;

namespace UnityEngine
{
    public class Texture : Object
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

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}
