/*
 * Animates wind particles over the map on the GPU. Wind U/V for each degree of latitude and
 * longitude is encoded into a 360x180 texture. Two pairs of ping-pong render textures hold
 * particle position and life state; each Update swaps each pair, advances it with a Blit through
 * the position and life materials, and draws a line mesh whose material samples those buffers.
 * Refresh pulls raw wind data from the game's wind manager for the selected forecast hour and
 * rewrites the texture, or resets it to zero wind when any cell is missing. OnAwake must build the
 * texture before SetupRessources binds it to the materials.
 */
using UnityEngine;

public class WindStreamDisplay : Singleton<WindStreamDisplay>
{
    [SerializeField] private Texture2D windDir;
    [SerializeField] private MapDisplayGrid grid;
    [SerializeField] private WindsListController m_windListController;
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
    /// Added to the projected corner coordinates before they are normalized to the 0..1 range.
    /// </summary>
    [SerializeField] private Vector2 offset = Vector2.zero;

    /// <summary>
    /// Each texel of a particle buffer is one particle, so 256x127 gives 32512 particles, and
    /// CreateMesh builds one line segment per texel.
    /// </summary>
    private readonly int BufferWidth = 256;
    private readonly int BufferHeight = 127;

    private Mesh _mesh;

    private float currentDeltaHours;

    public bool lowQuality = false;

    private Vector2 startPos;
    private Vector2 endPos;
    private Vector4 pos;

    #region Private Methods

    private Material CreateMaterial(Shader shader) { return new Material(shader); }

    /// <summary>
    /// Point filtering lets the shaders read each particle's texel exactly, without blending it
    /// with its neighbours.
    /// </summary>
    private RenderTexture CreateBuffer()
    {
        var buffer = new RenderTexture(BufferWidth,
            BufferHeight,
            0, RenderTextureFormat.ARGB32);
        buffer.filterMode = FilterMode.Point;
        buffer.wrapMode = TextureWrapMode.Repeat;
        buffer.anisoLevel = 0;
        return buffer;
    }

    private void CreateWindTexture()
    {
        // One texel per degree; bilinear filtering interpolates wind between whole degrees.
        windDir = new Texture2D(360, 180, TextureFormat.RGBA32, false, false);
        windDir.anisoLevel = 0;
        windDir.wrapMode = TextureWrapMode.Repeat;
        windDir.filterMode = FilterMode.Bilinear;

        windDirCols = windDir.GetPixels();
        for (var i = 0; i < windDirCols.Length; ++i)
        {
            // With Refresh's encoding (U*0.005+1)*0.5, a zero wind component maps to 0.5, so this
            // fills the texture with calm wind.
            var c = new Color(0.5f, 0.5f, 0);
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
        // The outer loop runs over the buffer width and the inner over its height; the two
        // vertices of a particle share its uv, e.g. y=128, x=0 gives uv (0.5, 0).
        for (var y = 0; y < w; ++y)
        for (var x = 0; x < h; ++x)
        {
            vertices[i] = new Vector3(1, 0, 0);
            vertices[i + 1] = new Vector3(0, 0, 0);
            var u = (float) y / w;
            var v = (float) x / h;
            uvs[i] = uvs[i + 1] = new Vector2(u, v);
            i += 2;
        }

        var indices = new int[vertices.Length];
        // With Lines topology each consecutive index pair forms one segment, so the identity index
        // list yields one segment per particle.
        for (i = 0; i < vertices.Length; ++i) indices[i] = i;

        var mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Lines, 0);
        // The stored vertices only span a unit length, so a 1000-unit bounding box keeps the mesh
        // from being culled.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);

        return mesh;
    }

    #endregion

    #region Private Methods

    private void UpdateKernelShader()
    {
        if (grid != null && grid.Projection != null)
        {

            // The map's world-space corners, shifted by the grid offset, are converted to
            // coordinates through the grid projection.
            startPos = new Vector2(-MapDisplayGrid.Width * 0.5f - grid.WorldOffset.x, -MapDisplayGrid.Height * 0.5f - grid.WorldOffset.z);
            startPos = grid.Projection.GetCoordFromWorldPosVec2(startPos.x, startPos.y);
            endPos = new Vector2(MapDisplayGrid.Width * 0.5f - grid.WorldOffset.x, MapDisplayGrid.Height * 0.5f - grid.WorldOffset.z);
            endPos = grid.Projection.GetCoordFromWorldPosVec2(endPos.x, endPos.y);

            pos = new Vector4(startPos.x + offset.x, startPos.y + offset.y, endPos.x + offset.x, endPos.y + offset.y);

            // Maps -180..180 onto 0..1, e.g. -180 gives 0, 0 gives 0.5 and 180 gives 1; the y and
            // w values first pass through Projection.Projection.
            pos.x = (pos.x + 180) / 360;
            pos.y = (grid.Projection.Projection(pos.y) + 180) / 360;
            pos.z = (pos.z + 180) / 360;
            pos.w = (grid.Projection.Projection(pos.w) + 180) / 360;

            _kernelPosMaterial.SetVector("a_Pos", pos);
            _lineMaterial.SetVector("a_Pos", pos);
            windMapMat.SetVector("a_Pos", pos);

            _kernelPosMaterial.SetVector("a_EmitterSize", _emitterSize);

            _kernelPosMaterial.SetTexture("a_ParticleLifeTex", _particleLifeBuffer1);

            _kernelPosMaterial.SetFloat("a_zoom", Mathf.Clamp(this.grid.ZoomLinear, 0.001f, 0.999f));
            // Scales from 0.5 at zero width to 1.0 at 1920 pixels or more, e.g. 960 pixels gives
            // 0.5+0.5*0.5 = 0.75.
            _kernelPosMaterial.SetFloat("a_res",
                0.5f + Mathf.Clamp01(Screen.width / 1920f) * 0.5f);
        }
    }

    private void SetupRessources()
    {
        // Assigning a Vector2 to this Vector3 field leaves z at 0.
        _emitterSize = new Vector2(MapDisplayGrid.Width, MapDisplayGrid.Height);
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
        Refresh();
    }

    /// <summary>
    /// Callback passed to GetRawWindData; the arguments are ignored and Refresh simply requests the
    /// same hour again.
    /// </summary>
    private void _onWindLoaded(WindData windData, float latitude, float longitude)
    {
        Refresh();
    }

    #endregion

    #region Public Methods

    public void Refresh()
    {
        if(Game.Instance == null)
            return;
        var windManager = Game.Instance.WindsManager;
        if (windManager == null || !windManager.IsStarted)
            return;

        var deltaHours = (int)m_windListController.PrevisionTimeSelection + windManager.StartDeltaHours;
        // Skips work when the hour is already shown; because currentDeltaHours starts as NaN, the
        // first call never matches.
        if (currentDeltaHours == deltaHours)
            return;
    
        var windDirData = windManager.GetRawWindData(deltaHours,0, _onWindLoaded);

        bool isValid = true;
        // Needs exactly 180 rows of latitude by 360 columns of longitude, stored row by row at
        // lat*360+lon.
        if (windDirData != null  && windDirData.Length == 180 * 360)
        {
			for(int lat=0; lat < 180; ++lat)
			{
				for (int lon = 0; lon < 360; ++lon)
                {
                    if (windDirData[lat, lon].HasValue)
                    {
                        // Scales a component by 0.005 into -1..1 and then to 0..1, e.g. U=100
                        // gives 0.75 and U=-200 gives 0, which is clamped to 0.001.
                        var u = Mathf.Clamp((windDirData[lat, lon].Value.U * 0.005f + 1) * 0.5f, 0.001f, 0.999f);
                        var v = Mathf.Clamp((windDirData[lat, lon].Value.V * 0.005f + 1) * 0.5f, 0.001f, 0.999f);

                        var c = new Color(u, v, 0);
                        windDirCols[(lat * 360) + lon] = c;
                    }
                    else
                        isValid = false;
				}
			}
        }
        else
            isValid = false;

        if (isValid)
        {
            // The hour is cached only when the data is complete, so incomplete data is requested
            // again on the next Refresh.
            currentDeltaHours = deltaHours;

            windDir.SetPixels(windDirCols);
        }
        else
        {
            // Replaces windDir with a new calm texture, which is why the three materials are bound
            // to it again below.
            CreateWindTexture();
        }

        windDir.Apply();

        _kernelPosMaterial.SetTexture("a_WindDirTex", windDir);
        _lineMaterial.SetTexture("a_WindDirTex", windDir);
        windMapMat.SetTexture("a_WindDirTex", windDir);
    }

    public void SetResolution(int width, int height)
    {
        _emitterSize = new Vector3(width, height, 0);
    }

    #endregion

    #region MonoBehaviour Functions

    protected override void OnAwake()
    {
        base.OnAwake();

        //useful on high res device to keep good performance
        lowQuality = false;
        CreateWindTexture();
        // Set before SetupRessources, whose Refresh call depends on the NaN never matching a real
        // hour.
        currentDeltaHours = float.NaN;
        SetupRessources();
    }

    private RenderTexture temp;

    private void Update()
    {
        if (grid != null)
        {
            UpdateKernelShader();

            // After the swap, the previous frame's output becomes the Blit source, and the Blit
            // writes into the older buffer.
            temp = _particleBuffer1;
            _particleBuffer1 = _particleBuffer2;
            _particleBuffer2 = temp;

            temp = _particleLifeBuffer1;
            _particleLifeBuffer1 = _particleLifeBuffer2;
            _particleLifeBuffer2 = temp;

            // The position pass runs before the life pass; UpdateKernelShader bound its life
            // texture before the swap.
            Graphics.Blit(_particleBuffer1, _particleBuffer2, _kernelPosMaterial);
            Graphics.Blit(_particleLifeBuffer1, _particleLifeBuffer2, _kernelLifeMaterial);

            // The line material samples buffer1, the state the previous frame's Blit produced.
            _lineMaterial.SetTexture("a_ParticleTex1", _particleBuffer1);
            _lineMaterial.SetTexture("a_ParticleLifeTex", _particleLifeBuffer1);
            _lineMaterial.SetColor("a_TrailColor", lowQuality ? Color.white : _color);
            _lineMaterial.SetFloat("a_Tail", _tail * (lowQuality ? 1.5f : 1f));
            _lineMaterial.SetFloat("a_zoom", Mathf.Clamp(grid.ZoomLinear, 0.001f, 0.999f));

            _lineMaterial.SetVector("a_EmitterSize", _emitterSize);

            // Low quality draws the mesh once with a white trail and a tail 1.5 times longer.
            if (lowQuality)
            {
                Graphics.DrawMesh(_mesh, transform.position, transform.rotation, _lineMaterial,
                    LayerMask.NameToLayer("Winds"));
            }
            else
            {
                // Four copies, offset diagonally in X and Z by th, widen the lines; e.g. thickness
                // 0.5 with a ratio of 2 offsets each copy by 1 on both axes.
                float th = thickness * grid.ResolutionRatioMultiplier;
                Graphics.DrawMesh(_mesh, transform.position + new Vector3(1.0f, 0.0f, 1.0f) * th, transform.rotation, _lineMaterial,
                    LayerMask.NameToLayer("Winds"));
                Graphics.DrawMesh(_mesh, transform.position + new Vector3(1.0f, 0.0f, -1.0f) * th, transform.rotation, _lineMaterial,
                    LayerMask.NameToLayer("Winds"));
                Graphics.DrawMesh(_mesh, transform.position + new Vector3(-1.0f, 0.0f, 1.0f) * th, transform.rotation, _lineMaterial,
                    LayerMask.NameToLayer("Winds"));
                Graphics.DrawMesh(_mesh, transform.position + new Vector3(-1.0f, 0.0f, -1.0f) * th, transform.rotation, _lineMaterial,
                    LayerMask.NameToLayer("Winds"));
            }
        }
    }

    #endregion
}
