// Stand-in for UnityEngine.Renderer and its kinds (Unity cannot run here): components holding what
// the game sets on them (materials, sprite, colour, trail settings); nothing is drawn.
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material m_material;

        public bool enabled { get; set; } = true;
        /// <summary>This renderer's own material: a material that another renderer owns (e.g. the original
        /// of an Instantiate copy) is copied on first use, as Unity does; an empty one is made when none is set.</summary>
        public Material material
        {
            get
            {
                if (!m_material || (m_material.m_owner != null && m_material.m_owner != this)) { m_material = new Material(m_material); }
                if (m_material.m_owner == null) { m_material.m_owner = this; }
                return m_material;
            }
            set
            {
                m_material = value;
                if (value && value.m_owner == null) { value.m_owner = this; }
            }
        }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        Sprite m_sprite;
        Vector2 m_size;

        public Sprite sprite { get { return m_sprite; } set { m_sprite = value; if (value) { m_size = new Vector2(value.rect.width, value.rect.height) / value.pixelsPerUnit; } } }
        public Color color { get; set; } = Color.white;
        /// <summary>The drawn size in local units (the sprite's own size until set).</summary>
        public Vector2 size { get { return m_size; } set { m_size = value; } }
        /// <summary>The world-space box around the drawn rectangle (centred on the object, turned and scaled with it).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3((i % 2 - 0.5f) * m_size.x, (i / 2 - 0.5f) * m_size.y, 0f));
                    min = i == 0 ? p : Vector3.Min(min, p);
                    max = i == 0 ? p : Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
    }
}
