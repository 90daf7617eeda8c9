// Stand-in for UnityEngine.Bounds (Unity cannot run here): an axis-aligned box and its overlap test.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Bounds
    {
        Vector3 m_center, m_extents;

        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center { get { return m_center; } }
        public Vector3 size { get { return m_extents * 2f; } }
        public Vector3 extents { get { return m_extents; } }
        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        public bool Intersects(Bounds other)
        {
            Vector3 a0 = m_center - m_extents, a1 = m_center + m_extents, b0 = other.m_center - other.m_extents, b1 = other.m_center + other.m_extents;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }
        public override string ToString() { return "Center: " + m_center + ", Extents: " + m_extents; }
    }
}
