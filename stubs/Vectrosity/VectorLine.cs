// Stand-in for Vectrosity.VectorLine (the Vectrosity library cannot run here): keeps its points,
// colour, width and its object in the scene; MakeCurve and MakeSpline compute the points,
// GetLength and GetPoint3D01 measure along them. Nothing is drawn: Draw3D only gives the object
// the MeshRenderer that a drawn 3D line carries.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }
    public enum Joins { Fill, Weld }

    public class VectorLine
    {
        readonly GameObject m_object;
        readonly LineType m_lineType;
        List<Vector3> m_points;
        float[] m_distances;

        public VectorLine(string name, List<Vector3> points, float width) : this(name, points, null, width, LineType.Continuous, Joins.Fill) { }
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType) : this(name, points, null, width, lineType, Joins.Fill) { }
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins) : this(name, points, null, width, lineType, joins) { }
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            m_object = new GameObject(name);
            m_points = points ?? new List<Vector3>();
            m_lineType = lineType;
            lineWidth = width;
        }

        public string name { get { return m_object.name; } set { m_object.name = value; } }
        public Color color { get; set; } = Color.white;
        public float lineWidth { get; set; }
        public float textureScale { get; set; }
        public RectTransform rectTransform { get { return m_object ? (RectTransform)m_object.transform : null; } }
        public bool active { get { return m_object.activeSelf; } set { m_object.SetActive(value); } }
        public List<Vector3> points3 { get { return m_points; } set { m_points = value; m_distances = null; } }

        public void SetColor(Color c) { color = c; }

        public void Draw3D()
        {
            if (m_object.GetComponent<MeshRenderer>() == null) { m_object.AddComponent<MeshRenderer>(); }
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) { return; }
            Object.Destroy(line.m_object);
            line = null;
        }

        /// <summary>A cubic Bezier curve from anchor1 to anchor2, over as many points as the line holds (or was sized for).</summary>
        public void MakeCurve(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2)
        {
            Fill(t =>
            {
                float u = 1f - t;
                return anchor1 * (u * u * u) + control1 * (3f * u * u * t) + control2 * (3f * u * t * t) + anchor2 * (t * t * t);
            });
        }

        /// <summary>A Catmull-Rom spline through the given points.</summary>
        public void MakeSpline(Vector3[] splinePoints)
        {
            int last = splinePoints.Length - 1;
            if (last < 1) { return; }
            Fill(t =>
            {
                float f = t * last;
                int i = Mathf.Min((int)f, last - 1);
                float s = f - i;
                Vector3 p0 = splinePoints[Mathf.Max(i - 1, 0)], p1 = splinePoints[i], p2 = splinePoints[i + 1], p3 = splinePoints[Mathf.Min(i + 2, last)];
                return 0.5f * ((2f * p1) + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
            });
        }

        /// <summary>Measures the line now, for GetLength and GetPoint3D01.</summary>
        public void SetDistances()
        {
            var segments = Segments();
            m_distances = new float[segments.Count + 1];
            for (int i = 0; i < segments.Count; i++) { m_distances[i + 1] = m_distances[i] + Vector3.Distance(segments[i].Item1, segments[i].Item2); }
        }

        public float GetLength()
        {
            if (m_distances == null) { SetDistances(); }
            return m_distances[m_distances.Length - 1];
        }

        /// <summary>The point at this fraction (0..1) of the line's length.</summary>
        public Vector3 GetPoint3D01(float distance)
        {
            if (m_distances == null) { SetDistances(); }
            var segments = Segments();
            if (segments.Count == 0) { return m_points.Count > 0 ? m_points[0] : Vector3.zero; }
            float at = Mathf.Clamp01(distance) * GetLength();
            int i = 0;
            while (i < segments.Count - 1 && m_distances[i + 1] < at) { i++; }
            float length = m_distances[i + 1] - m_distances[i];
            return Vector3.Lerp(segments[i].Item1, segments[i].Item2, length > 0f ? (at - m_distances[i]) / length : 0f);
        }

        List<Tuple<Vector3, Vector3>> Segments()
        {
            var list = new List<Tuple<Vector3, Vector3>>();
            int step = m_lineType == LineType.Discrete ? 2 : 1;
            for (int i = 0; i + 1 < m_points.Count; i += step) { list.Add(Tuple.Create(m_points[i], m_points[i + 1])); }
            return list;
        }

        void Fill(Func<float, Vector3> at)
        {
            int n = Math.Max(m_points.Count >= 2 ? m_points.Count : m_points.Capacity, 2);
            int segments = m_lineType == LineType.Discrete ? Math.Max(n / 2, 1) : n - 1;
            m_points.Clear();
            for (int i = 0; i < segments; i++)
            {
                if (m_lineType == LineType.Discrete || i == 0) { m_points.Add(at((float)i / segments)); }
                m_points.Add(at((float)(i + 1) / segments));
            }
            m_distances = null;
        }
    }
}
