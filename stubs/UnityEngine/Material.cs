// Stand-in for UnityEngine.Material and Shader (Unity cannot run here): a material holds the shader
// properties set on it (colours, floats, vectors, textures, keywords) and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly List<string> s_propertyNames = new List<string>();

        /// <summary>The shader of that name (one object a name: no shader is compiled here).</summary>
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader) || !shader) { s_shaders[name] = shader = new Shader { name = name }; }
            return shader;
        }
        public static int PropertyToID(string name)
        {
            int id = s_propertyNames.IndexOf(name);
            if (id < 0) { s_propertyNames.Add(name); id = s_propertyNames.Count - 1; }
            return id;
        }
        internal static string PropertyName(int id) { return s_propertyNames[id]; }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        internal Renderer m_owner;

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>A copy of the source; a missing source (no asset wired here) gives an empty material.</summary>
        public Material(Material source)
        {
            if (!source) { return; }
            shader = source.shader;
            name = source.name;
            m_values = new Dictionary<string, object>(source.m_values);
            m_keywords = new HashSet<string>(source.m_keywords);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        T Get<T>(string name) { return m_values.TryGetValue(name, out object v) && v is T t ? t : default(T); }
        public bool HasProperty(string name) { return m_values.ContainsKey(name); }
        public void SetColor(string name, Color value) { m_values[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_values[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.PropertyName(nameID), value); }
        public void SetTextureOffset(string name, Vector2 value) { m_values[name + "_ST.offset"] = value; }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        /// <summary>Nothing is drawn: the pass is always ready.</summary>
        public bool SetPass(int pass) { return true; }
    }
}
