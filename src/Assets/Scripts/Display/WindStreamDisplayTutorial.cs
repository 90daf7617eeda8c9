/*
 * Simulates and draws wind streamlines on the GPU. A uniform 16x16 wind texture is built from u
 * and v. Particle position and life states live in pairs of 256x127 render textures, which are
 * ping-ponged each frame through two kernel materials. A line mesh with one segment per texel is
 * then drawn with the line material reading those textures. Start must build the wind texture
 * before SetupRessources, because that method binds the texture to three materials.
 */
using UnityEngine;

public class WindStreamDisplayTutorial : MonoBehaviour
{
    [SerializeField] private Texture2D windDir;
    [SerializeField] private Material windMapMat;
    [SerializeField] private Shader _kernelPosShader;
    [SerializeField] private Shader _kernelLifeShader;
    [SerializeField] private Shader _lineShader;
    [SerializeField] private float thickness;

    private Color[] windDirCols;
    private Vector3 _emitterSize;
    private Material _kernelPosMaterial;
    private Material _kernelLifeMaterial;
    private Material _lineMaterial;
    private RenderTexture _particleBuffer1;
    private RenderTexture _particleBuffer2;
    private RenderTexture _particleLifeBuffer1;
    private RenderTexture _particleLifeBuffer2;
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private float _tail = 1f;

    /// <summary>
    /// The buffer size fixes the particle count at 256 * 127 = 32512 particles. Each particle is a
    /// two-vertex line, giving 65024 vertices, which stays under the 65535 limit of a mesh's
    /// default 16-bit index format.
    /// </summary>
    private readonly int BufferWidth = 256;
    private readonly int BufferHeight = 127;
    private Mesh _mesh;
    public float u;
    public float v;
    private bool m_isInit;

    public void Start()
    {
        CreateWindTexture();
        SetupRessources();
        m_isInit = true;
    }

    #region Private Methods
    private Material CreateMaterial(Shader shader) { return new Material(shader); }

    private RenderTexture CreateBuffer()
    {
        var buffer = new RenderTexture(BufferWidth,
            BufferHeight,
            0, RenderTextureFormat.ARGB32);
        // Point filtering keeps each texel a separate particle state, so reads never blend
        // neighbouring particles.
        buffer.filterMode = FilterMode.Point;
        buffer.wrapMode = TextureWrapMode.Repeat;
        buffer.anisoLevel = 0;
        return buffer;
    }

    private void CreateWindTexture()
    {
        // Replaces any texture assigned to windDir in the inspector with a freshly built one.
        windDir = new Texture2D(16, 16, TextureFormat.RGBA32, false, false);
        windDir.anisoLevel = 0;
        windDir.wrapMode = TextureWrapMode.Repeat;
        windDir.filterMode = FilterMode.Bilinear;

        windDirCols = windDir.GetPixels();
        // Every pixel gets the same (u, v) in red and green, so the wind field is uniform; u and v
        // are read only here, so changing them after Start has no effect.
        for (var i = 0; i < windDirCols.Length; ++i)
        {
            var c = new Color(u, v, 0);
            windDirCols[i] = c;
        }

        windDir.SetPixels(windDirCols);
        windDir.Apply();
    }

    private Mesh CreateMesh()
    {
        var w = BufferWidth;
        var h = BufferHeight;
        var vertices = new Vector3[w * h * 2];
        var uvs = new Vector2[w * h * 2];

        var i = 0;
        for (var y = 0; y < w; ++y)
        for (var x = 0; x < h; ++x)
        {
            // Each particle is a segment from (1,0,0) to (0,0,0) whose two ends share one UV, the
            // address of its texel in the particle buffers; for y = 128 and x = 0 the UV is (0.5,
            // 0).
            vertices[i] = new Vector3(1, 0, 0);
            vertices[i + 1] = new Vector3(0, 0, 0);
            var u = (float) y / w;
            var v = (float) x / h;
            uvs[i] = uvs[i + 1] = new Vector2(u, v);
            i += 2;
        }

        var indices = new int[vertices.Length];
        // Identity indices let Lines topology pair vertices 0-1, 2-3 and so on.
        for (i = 0; i < vertices.Length; ++i) indices[i] = i;

        var mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Lines, 0);
        // Large fixed bounds keep the mesh, whose own vertices span only one unit, from being
        // culled.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);

        return mesh;
    }

    #endregion
    #region Private Methods
    private void UpdateKernelShader()
    {
        pos = new Vector4(0, 0, 1, 1);

        _kernelPosMaterial.SetVector("a_Pos", pos);
        _lineMaterial.SetVector("a_Pos", pos);
        windMapMat.SetVector("a_Pos", pos);

        _kernelPosMaterial.SetVector("a_EmitterSize", _emitterSize);

        _kernelPosMaterial.SetTexture("a_ParticleLifeTex", _particleLifeBuffer1);

        _kernelPosMaterial.SetFloat("a_zoom", 0);
        // a_res grows from 0.5 to 1 with screen width, capped at 1920 px: a 960 px screen gives
        // 0.5 + 0.5 * 0.5 = 0.75.
        _kernelPosMaterial.SetFloat("a_res",
            0.5f + Mathf.Clamp01(Screen.width / 1920f) * 0.5f);
    }

    private void SetupRessources()
    {
        // The Vector2 converts to a Vector3 with z = 0.
        _emitterSize = new Vector2(512, 512);
        _mesh = CreateMesh();
        _particleBuffer1 = CreateBuffer();
        _particleBuffer2 = CreateBuffer();
        _particleLifeBuffer1 = CreateBuffer();
        _particleLifeBuffer2 = CreateBuffer();
        _kernelPosMaterial = CreateMaterial(_kernelPosShader);
        _kernelLifeMaterial = CreateMaterial(_kernelLifeShader);
        _lineMaterial = CreateMaterial(_lineShader);
        _kernelPosMaterial.SetTexture("a_WindDirTex", windDir);
        _lineMaterial.SetTexture("a_WindDirTex", windDir);
        windMapMat.SetTexture("a_WindDirTex", windDir);
    }

    private Vector4 pos;

    #endregion

    #region MonoBehaviour Functions
    private RenderTexture temp;

    private void Update()
    {
        if (!m_isInit)
            return;
        UpdateKernelShader();

        // Swapping first leaves buffer1 holding the last written state and buffer2 as the target,
        // so each Blit reads one texture and writes the other, as a pass cannot read the texture
        // it writes.
        temp = _particleBuffer1;
        _particleBuffer1 = _particleBuffer2;
        _particleBuffer2 = temp;

        temp = _particleLifeBuffer1;
        _particleLifeBuffer1 = _particleLifeBuffer2;
        _particleLifeBuffer2 = temp;

        Graphics.Blit(_particleBuffer1, _particleBuffer2, _kernelPosMaterial);
        Graphics.Blit(_particleLifeBuffer1, _particleLifeBuffer2, _kernelLifeMaterial);

        // The line pass samples buffer1, the state the kernels just read, not the freshly written
        // buffer2.
        _lineMaterial.SetTexture("a_ParticleTex1", _particleBuffer1);
        _lineMaterial.SetTexture("a_ParticleLifeTex", _particleLifeBuffer1);
        _lineMaterial.SetColor("a_TrailColor", _color);
        _lineMaterial.SetFloat("a_Tail", _tail);
        _lineMaterial.SetFloat("a_zoom", 0);

        _lineMaterial.SetVector("a_EmitterSize", _emitterSize);

        // Four copies offset diagonally by thickness in X and Z widen the one-pixel lines; with a
        // thickness of 0 they all overlap.
        Graphics.DrawMesh(_mesh, transform.position + new Vector3(1.0f, 0.0f, 1.0f) * thickness, transform.rotation, _lineMaterial,
            LayerMask.NameToLayer("Winds"));
        Graphics.DrawMesh(_mesh, transform.position + new Vector3(1.0f, 0.0f, -1.0f) * thickness, transform.rotation, _lineMaterial,
            LayerMask.NameToLayer("Winds"));
        Graphics.DrawMesh(_mesh, transform.position + new Vector3(-1.0f, 0.0f, 1.0f) * thickness, transform.rotation, _lineMaterial,
            LayerMask.NameToLayer("Winds"));
        Graphics.DrawMesh(_mesh, transform.position + new Vector3(-1.0f, 0.0f, -1.0f) * thickness, transform.rotation, _lineMaterial,
            LayerMask.NameToLayer("Winds"));
    }

    #endregion
}
