// Stand-in for UnityEngine.Bounds (Unity cannot run here): an axis-aligned box and its overlap test.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Bounds
    {
        Vector3 m_Center, m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get { return m_Center; } }
        public Vector3 size { get { return m_Extents * 2f; } }
        public Vector3 extents { get { return m_Extents; } }

        public bool Intersects(Bounds other)
        {
            Vector3 a0 = m_Center - m_Extents, a1 = m_Center + m_Extents, b0 = other.m_Center - other.m_Extents, b1 = other.m_Center + other.m_Extents;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }
        public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
    }
}
