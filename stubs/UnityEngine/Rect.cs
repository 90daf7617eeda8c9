// Stand-in for UnityEngine.Rect and Vector2Int (Unity cannot run here): plain value types.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Rect
    {
        float m_XMin, m_YMin, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get { return m_XMin; } }
        public float y { get { return m_YMin; } }
        public float width { get { return m_Width; } }
        public float height { get { return m_Height; } }
        public Vector2 size { get { return new Vector2(m_Width, m_Height); } }
        /// <summary>Whether a point lies inside (the far edges excluded).</summary>
        public bool Contains(Vector2 point) { return point.x >= m_XMin && point.x < m_XMin + m_Width && point.y >= m_YMin && point.y < m_YMin + m_Height; }
        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_XMin, m_YMin, m_Width, m_Height); }
    }

    [Serializable]
    public partial struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public static Vector2Int zero { get { return new Vector2Int(0, 0); } }
    }
}
