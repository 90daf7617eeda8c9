// Stand-in for UnityEngine.Mesh and MeshFilter (Unity cannot run here): the geometry arrays the game
// sets, held and read back; nothing is drawn.
namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Lines = 3 }

    public sealed partial class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_indices = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get { return (int[])m_indices.Clone(); } set { m_indices = (int[])value.Clone(); } }
        public Bounds bounds { get; set; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { m_indices = (int[])indices.Clone(); }
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
    }

    public partial class MeshFilter : Component
    {
        Mesh m_mesh;
        /// <summary>The mesh shown; an empty one is made when none is set (no mesh asset is wired here).</summary>
        public Mesh mesh { get { return m_mesh ? m_mesh : (m_mesh = new Mesh()); } set { m_mesh = value; } }
        public Mesh sharedMesh { get { return mesh; } set { m_mesh = value; } }
    }
}
