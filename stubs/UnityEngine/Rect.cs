// Stand-in for UnityEngine.Rect and Vector2Int (Unity cannot run here): plain value types.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

        public float x { get { return m_x; } }
        public float y { get { return m_y; } }
        public float width { get { return m_width; } }
        public float height { get { return m_height; } }
        public Vector2 size { get { return new Vector2(m_width, m_height); } }
        /// <summary>Whether a point lies inside (the far edges excluded).</summary>
        public bool Contains(Vector2 point) { return point.x >= m_x && point.x < m_x + m_width && point.y >= m_y && point.y < m_y + m_height; }
        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height); }
    }

    [Serializable]
    public partial struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public static Vector2Int zero { get { return new Vector2Int(0, 0); } }
    }
}
