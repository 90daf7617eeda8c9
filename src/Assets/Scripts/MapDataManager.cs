/*
 * Keeps a pool of chunk loaders fetching height tiles at five degree steps and writes their
 * heights into the display grid. Starting it preloads every tile of the coarsest step. After that,
 * Update launches a coroutine each frame that acts on three flags in turn: seek (request tiles
 * covering the projection's lat/lon range at the current step), refresh data (sample loaded tiles
 * into grid vertices, colors and GlobalHeightMap) and refresh grid. Refresh sets the resolution
 * and step from outside, and loaders report back through _onTileLoaded. When the pool runs dry,
 * _PurgeTilesData frees finer levels; the flags and the pending and loaded dictionaries are the
 * state these paths share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class MapDataManager : MonoBehaviour
{
    [SerializeField]
    private GameObject m_tilesContainer;

    [SerializeField]
    private ChunkLoaderPool m_chunkLoaderPool;

    /// <summary>
    /// Loaders whose download is in flight, keyed by "lat_lon_step" plus an optional "?" suffix
    /// from server settings; a key leaves when its loader reports back or is cancelled by a seek or
    /// clear.
    /// </summary>
    private Dictionary<string, ChunkLoader> m_tilesToLoad;

    /// <summary>
    /// Set from the resolution by _UpdateDegStep, and temporarily LastDegStep while _PreloadData
    /// runs.
    /// </summary>
    public int CurrDegStep = 1;

    /// <summary>
    /// Heights written by _RefreshChunkData, indexed [column, row] over the grid's Width by Height.
    /// </summary>
    public float[,] GlobalHeightMap;
    /// <summary>
    /// Finished loaders per degree step; Awake creates an inner dictionary for every entry of
    /// DegSteps, because the code indexes it by step without checking.
    /// </summary>
    private Dictionary<int, Dictionary<string, ChunkLoader>> m_tilesLoaded;

    /// <summary>
    /// Tile sizes in degrees from finest to coarsest; index i pairs with ResSteps[i] in
    /// CalculateDegStepForResolution.
    /// </summary>
    public static int[] DegSteps = new int[] { 1, 6, 18, 30, 45 };
    /// <summary>
    /// The coarsest step (45); its tiles are preloaded for the whole globe and drawn as a fallback
    /// while finer tiles load.
    /// </summary>
    public static int LastDegStep = DegSteps[DegSteps.Length - 1];

    private float m_resolution;

    [SerializeField]
    private MapDisplayGrid m_grid;

    private string m_mapChunksBasePath = string.Empty;

    [SerializeField]
    private bool m_shouldRefreshData;

    [SerializeField]
    private bool m_shouldRefreshGrid;

    [SerializeField]
    private bool m_shouldSeekData;

    private bool m_hasDegStepChanged;

    /// <summary>
    /// Count of running _SeekData coroutines; each one increments it on entry and decrements it
    /// when it finishes or exits early.
    /// </summary>
    [SerializeField]
    private int m_numSeekDataCocoutines;
    /// <summary>
    /// Map longitude -180..180 and latitude -90..90 onto 0..1 for the red and green vertex color
    /// channels.
    /// </summary>
    public const float lonToU = 1f / 360f;
    public const float latToV = 1f / 180f;

    public bool IsStarted
    {
        get
        {
            return m_isStarted;
        }

        set
        {
            // Setting the same value again does nothing, so a repeated true does not start a
            // second preload.
            if (m_isStarted == value)
            {
                return;
            }

            m_isStarted = value;

            // Stopping drops every tile but does not preload again.
            if (value == false)
            {
                ClearAll(false);
                return;
            }

            StartCoroutine(_PreloadData());
        }
    }

    public IProjection Projection
    {
        set
        {
            m_projection = value;
        }
    }

    /// <summary>
    /// True only once started and while neither a seek nor a data refresh is pending; only those
    /// two flags are consulted.
    /// </summary>
    public bool IsLoaded
    {
        get
        {
            if (!m_isStarted)
            {
                return false;
            }

            if (m_shouldSeekData || m_shouldRefreshData)
            {
                return false;
            }

            return true;
        }
    }

    public GameObject TilesContainer
    {
        get
        { 
            return m_tilesContainer;
        }
    }

    /// <summary>
    /// Counts pending keys whose part before '?' ends in "_" + LastDegStep, that is, coarsest-step
    /// requests still in flight, since keys end with their step. _PreloadData waits for this to
    /// reach zero. Example: a key "45_90_45?x" has base "45_90_45", which ends in "_45" and is
    /// counted.
    /// </summary>
    private int _NumTilesToPreload
    {
        get
        {
            var isLastDegStep = 0;
            var key = "_" + LastDegStep;
            var length = key.Length;
            var tilesToLoadKeys = m_tilesToLoad.Keys.ToList();

            for (int i = 0, imax = tilesToLoadKeys.Count; i < imax; ++i)
            {
                var tile = tilesToLoadKeys[i];

                var baseLength = tile.IndexOf('?');
                if (baseLength < 0)
                {
                    baseLength = tile.Length;
                }

                // The length check keeps the ordinal comparison from starting at a negative
                // offset.
                if (baseLength >= length && string.CompareOrdinal(tile, baseLength - length, key, 0, length) == 0)
                {
                    isLastDegStep++;
                }
            }

            return isLastDegStep;
        }
    }

    private void Awake()
    {
        m_mapChunksBasePath = Constants.MAP_DATA_BASE_URL;

        m_chunkLoaderPool.Init(m_tilesContainer.transform);

        m_resolution = m_grid.Resolution;
        // Lets the player keep running, and so keep downloading through coroutines, while the
        // application is unfocused.
        Application.runInBackground = true;

        m_tilesToLoad = new Dictionary<string, ChunkLoader>();

        m_tilesLoaded = new Dictionary<int, Dictionary<string, ChunkLoader>>();
        for (int i = 0; i < DegSteps.Length; i++)
        {
            m_tilesLoaded[DegSteps[i]] = new Dictionary<string, ChunkLoader>();
        }

        GlobalHeightMap = new float[MapDisplayGrid.Width, MapDisplayGrid.Height];
    }

    // Update the Map Data based on the Map Grid
    private void Update()
    {
        // Nothing runs before IsStarted is set, nor while the grid is changing its resolution.
        if (!m_isStarted)
        {
            return;
        }

        if (m_grid.IsChangingGridResolution)
        {
            return;
        }
        // Started by name so that StopCoroutine("_SeekData") inside it applies to seek coroutines
        // started the same way; a new enumerator starts every frame, so several may overlap while
        // they yield.
        StartCoroutine("_UpdateEnumerator");
    }

    /// <summary>
    /// Returns the position of step in DegSteps, or -1 if it is not one of them.
    /// </summary>
    public int IndexOfDegreeStep(int step)
    {
        for (int i = 0, imax = DegSteps.Length; i < imax; i++)
        {
            if (DegSteps[i] == step)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Higher resolution picks a finer step: &gt;=100 gives 1, &gt;=50 gives 6, &gt;=20 gives 18,
    /// &gt;=10 gives 30, and anything lower, zero or negative included, gives 45. Example: 30 fails
    /// the 100 and 50 tests and passes 20, giving 18.
    /// </summary>
    public int CalculateDegStepForResolution(float resolution)
    {
        if (resolution >= ResSteps[0])
        {
            return DegSteps[0];
        }

        if (resolution >= ResSteps[1])
        {
            return DegSteps[1];
        }

        if (resolution >= ResSteps[2])
        {
            return DegSteps[2];
        }

        if (resolution >= ResSteps[3])
        {
            return DegSteps[3];
        }

        return DegSteps[4];
    }

    public void Refresh(float lat, float lon, float resolution, bool shouldForce = false)
    {
        m_resolution = resolution;

        m_grid.BotLeftLon = MathsUtils.ClampAngle180(lon);

        _UpdateDegStep();
        m_projection.UpdateCoords();

        m_shouldSeekData = true;

        // Forcing redraws at once from tiles already loaded and clears the pending refresh flags;
        // otherwise the next Update performs the data refresh.
        if (shouldForce)
        {
            m_shouldRefreshData = false;
            m_shouldRefreshGrid = false;
            _RefreshTilesData();
            m_grid.RefreshHeights();
        }
        else
        {
            m_shouldRefreshData = true;
        }
    }

    /// <summary>
    /// Stops every coroutine (preload, seek and update), resets the flags and the seek cache, and
    /// returns every pending and loaded loader to the pool.
    /// </summary>
    public void ClearAll(bool shouldPreloadData = true)
    {
        StopAllCoroutines();

        m_numSeekDataCocoutines = 0;
        m_shouldSeekData = false;
        m_shouldRefreshData = false;
        m_shouldRefreshGrid = false;

        // Zeroing the cache makes the next _SeekData request tiles even if the view did not move.
        m_previousDegStep = 0;
        m_previousMinLat = 0;
        m_previousMinLon = 0;
        m_previousResolution = 0;

        if (m_tilesToLoad != null)
        {
            foreach (var kvp in m_tilesToLoad)
            {
                var loader = kvp.Value;
                m_chunkLoaderPool.Push(loader);
            }

            m_tilesToLoad.Clear();
        }

        foreach (var kvp in m_tilesLoaded)
        {
            var tiles = kvp.Value;
            var keys = tiles.Keys.ToList();

            for (int i = 0, imax = keys.Count; i < imax; i++)
            {
                var key = keys[i];

                var loader = tiles[key];
                m_chunkLoaderPool.Push(loader);
            }
            tiles.Clear();
        }

        if (shouldPreloadData)
        {
            StartCoroutine(_PreloadData());
        }
    }

    /// <summary>
    /// While a step change is pending and the current step is not the coarsest, only coarsest tiles
    /// are drawn for as long as requests are in flight or a seek is queued. The data refresh is
    /// re-armed so this is checked again, and the grid refreshes only when nothing is pending. Once
    /// both are clear, the change flag drops and the current step's tiles are drawn.
    /// </summary>
    private void _RefreshTilesData()
    {
        if (m_hasDegStepChanged)
        {
            var lastDeStep = LastDegStep;
            if (CurrDegStep != lastDeStep)
            {
                bool isToLoadEmpty = m_tilesToLoad.Count == 0;

                if (!isToLoadEmpty || m_shouldSeekData)
                {
                    _RefreshTilesDataByDegreeStep(lastDeStep);
                    m_shouldRefreshData = true;
                    m_shouldRefreshGrid = isToLoadEmpty;
                    return;
                }
            }
            m_hasDegStepChanged = false;
        }
        _RefreshTilesDataByDegreeStep(CurrDegStep);
        m_shouldRefreshGrid = true;
    }

    /// <summary>
    /// Iterates a snapshot of the keys so invalid loaders can be removed and returned to the pool
    /// mid-loop; valid ones are sampled into the grid.
    /// </summary>
    private void _RefreshTilesDataByDegreeStep(int degreeStep)
    {
        var tilesForDegLevel = m_tilesLoaded[degreeStep];
        var tilesForDegLevelKeys = tilesForDegLevel.Keys.ToList();
        var numTilesForDegLevelKeys = tilesForDegLevelKeys.Count;

        for (int i = 0; i < numTilesForDegLevelKeys;)
        {
            var key = tilesForDegLevelKeys[i];
            var tile = tilesForDegLevel[key];

            ChunkLoader toLoader;
            toLoader = tile;

            if (!tile.IsValid)
            {
                tilesForDegLevel.Remove(key);
                m_chunkLoaderPool.Push(toLoader);
                ++i;
            }
            else
            {
                _RefreshChunkData(toLoader);
                ++i;
            }
        }
    }

    private void _UpdateDegStep()
    {
        CurrDegStep = CalculateDegStepForResolution(m_resolution);
        if (CurrDegStep != m_previousTargetDegStep)
        {/// means degstep changed
            // The flag stays set until _RefreshTilesData clears it, even if the step returns to
            // its old value in between.
            m_hasDegStepChanged = true;
        }
        m_previousTargetDegStep = CurrDegStep;
    }

    /// <summary>
    /// Resolution thresholds paired with DegSteps[0..3]; below the last one the coarsest step is
    /// used.
    /// </summary>
    private static float[] ResSteps = new float[] { 100, 50, 20, 10 };

    /// <summary>
    /// Samples one tile into every grid vertex inside the bounds the projection reports for it,
    /// storing a bilinear height and a lat/lon color. GetGridBounds is called with 360 and then 0
    /// as its lat argument; a pass with unset bounds is skipped, and the loop ends after the 0 pass
    /// or as soon as the bounds report IsFullDrawn.
    /// </summary>
    private void _RefreshChunkData(ChunkLoader tile)
    {
        var degreeZoomStep = tile.DegreeStep;
        var heightMapScale = tile.Header.Step;
        var heightStepsCnt = heightMapScale;
        
        var dotsPerDegreZoom = degreeZoomStep;

        var invDotsPerDegreeInv = 1f / dotsPerDegreZoom;

        // Height samples per degree: Header.Step divided by the tile's degree step. Example:
        // Header.Step 60 on a 6 degree tile gives 10.
        var invDenseStep = heightMapScale * invDotsPerDegreeInv;


        var currProjection = m_projection;


        var gridBound = m_currentChunckBounds;

        var lat = 360;
        var color = new Color(0, 0, 0);

        while (lat > -1)
        {
            currProjection.GetGridBounds(ref gridBound, tile, lat);

            if (!gridBound.IsSet)
            {
                lat -= 360;
                continue;
            }

            var maxY = gridBound.MaxY;
            var minY = gridBound.MinY;


            var minX = gridBound.MinX;
            var maxX = gridBound.MaxX;

            var gridx = minY;
            // Row-major index of the row start, row times grid width; it advances by one width per
            // row.
            var gridi = gridx * (int)MapDisplayGrid.Width;
            var gridj = minX;
            while (gridx < maxY)
            {
                var lati = currProjection.GetLat(gridx);

                // Green encodes latitude: -90 gives 0, 0 gives 0.5, 90 gives 1; red below does the
                // same for longitude over 360.
                color.g = (90f + lati) * latToV;

                while (gridj < maxX)
                {
                    var loni = currProjection.GetLon(gridj);

                    color.r = (180f + loni) * lonToU;

                    // get all Tiles dense grid coordinates
                    var h_x = Mathf.Floor(loni * invDotsPerDegreeInv) * dotsPerDegreZoom - loni;
                    // Distance of the coordinate above the step-aligned boundary below it, made
                    // positive. Example: step 6, lon 14.53 gives floor(2.42)*6 = 12, so -2.53
                    // becomes 2.53.
                    if (h_x < 0)
                    {
                        h_x = -h_x;
                    }
                    var h_y = Mathf.Floor(lati * invDotsPerDegreeInv) * dotsPerDegreZoom - lati;
                    if (h_y < 0)
                    {
                        h_y = -h_y;
                    }

                    // Converts to sample units, with x capped at the last index. Example at 10
                    // samples per degree: 2.53 becomes 25.3.
                    var r_x = Mathf.Min(h_x * invDenseStep, heightStepsCnt - 1);
                    var r_y = h_y * invDenseStep;

                    // round down coordinate
                    var cr_x = (int)r_x;
                    var cr_y = (int)r_y;

                    // One minus the fractional part, the weight of the lower sample: r_x 25.3 with
                    // cr_x 25 gives 0.7.
                    var lerpX = 1f - r_x + cr_x;
                    var lerpY = 1f - r_y + cr_y;

                    var scale = lerpX * lerpY;

                    // The upper neighbour stays at cr when cr is already the last index.
                    var cr_xplus =
                            cr_x < heightStepsCnt - 1
                                ? cr_x + 1
                                : cr_x;
                    var cr_yplus =
                        cr_y < heightStepsCnt - 1
                            ? cr_y + 1
                            : cr_y;

                    var totalGridCoord = gridi + gridj;

                    ref var gridVertexPos = ref m_grid.Vertices[totalGridCoord];


                    float n1 = tile.HeightMap[cr_xplus, cr_yplus];
                    float n0 = tile.HeightMap[cr_x, cr_yplus];
                    float n2 = tile.HeightMap[cr_xplus, cr_y];

                    // Expanded bilinear blend: with lerpX = lerpY = 1 it reduces to
                    // HeightMap[cr_x, cr_y], with both 0 to n1, and with lerpX 1, lerpY 0 to n0.
                    // The same value goes to the vertex y and to GlobalHeightMap at (column, row).
                    GlobalHeightMap[gridj, gridx]
                        = gridVertexPos.y
                        = (n0 - n1) * lerpX + (n2 - n1) * lerpY + (tile.HeightMap[cr_x, cr_y] - n2 + n1 - n0) * scale + n1;
                    m_grid.Colors[totalGridCoord] = color;

                    gridj++;
                }
                // Columns restart at MinX for the next row.
                gridj = minX;
                gridx++;
                gridi += (int)MapDisplayGrid.Width;
            }

            if (gridBound.IsFullDrawn)
            {
                break;
            }

            lat -= 360;
        }

    }

    /// <summary>
    /// Requests every coarsest-step tile over the globe, one request per frame, with CurrDegStep
    /// set to LastDegStep meanwhile. It then waits until none are pending, restores the step and
    /// queues a seek unless the restored step is the coarsest.
    /// </summary>
    private IEnumerator _PreloadData()
    {
        int previousDegStep = CurrDegStep;

        CurrDegStep = LastDegStep;

        var currDegStep = CurrDegStep;
        // With step 45, lon runs -180 to 135 and lat -45 to 90: 8 by 4, so 32 requests.
        var maxLon = 180 - currDegStep;
        var minLat = -90 + currDegStep;

        var stringBuilder = new StringBuilder();
        for (int lon = -180; lon <= maxLon; lon += currDegStep)
        {
            for (int lat = minLat; lat <= 90; lat += currDegStep)
            {
                stringBuilder.Length = 0;
                // URL shape: base/step/(int)(lon*0.1)/(int)(lat*0.1)/step_lon_lat.deg, the casts
                // truncating toward zero. Example: lon -135, lat 45 gives
                // base/45/-13/4/45_-135_45.deg.
                stringBuilder.Append(m_mapChunksBasePath)
                    .Append("/")
                    .Append(currDegStep)
                    .Append("/")
                    .Append((int)(lon * 0.1f))
                    .Append("/")
                    .Append((int)(lat * 0.1f))
                    .Append("/")
                    .Append(currDegStep)
                    .Append("_")
                    .Append(lon)
                    .Append("_")
                    .Append(lat)
                    .Append(".deg");

                var urlTile = stringBuilder.ToString();
                _DownloadTile(urlTile, currDegStep, lat, lon);

                yield return null;
            }
        }

        // Polled once per frame.
        while (_NumTilesToPreload > 0)
        {
            yield return null;
        }

        CurrDegStep = previousDegStep;
        if (CurrDegStep != LastDegStep)
        {
            m_shouldSeekData = true;
        }
    }

    /// <summary>
    /// _PurgeTilesData stops clearing levels once loaded tiles drop to half this number, 50.
    /// </summary>
    public const int MaxTileLoaders = 100;
    /// <summary>
    /// _UpdateEnumerator stops the seek coroutines once this many are counted.
    /// </summary>
    const int MaxNumSeekDataCoroutines = 10;

    private IProjection m_projection;

    private bool m_isStarted = false;

    /// <summary>
    /// Inputs of the last seek that started requesting; _SeekData skips work when step, clamped
    /// minimums and resolution all match. ClearAll and _PurgeTilesData zero them to force the next
    /// seek.
    /// </summary>
    private int m_previousDegStep = 0;
    private float m_previousMinLat = 0;
    private float m_previousMinLon = 0;
    private float m_previousResolution = 0;
    private int m_previousTargetDegStep;

    /// <summary>
    /// Scratch list of levels _PurgeTilesData may clear, one slot per step except the coarsest.
    /// </summary>
    private int[] m_degStepsToRemove = new int[DegSteps.Length - 1];

    /// <summary>
    /// Requests tiles of the current step covering the projection's first-to-last latitudes and
    /// longitudes, one per frame, after cancelling pending loaders that belong to neither this step
    /// nor the coarsest.
    /// </summary>
    private IEnumerator _SeekData()
    {
        m_numSeekDataCocoutines++;
        IProjection projection = m_projection;

        int degStep = CurrDegStep;
        var minLat = projection.Latitudes[0];
        var maxLat = projection.Latitudes[projection.Latitudes.Count - 1];
        var minLon = projection.Longitudes[0];
        var maxlon = projection.Longitudes[projection.Longitudes.Count - 1];

        var clampedMinLat = minLat;///clamp all data
        var clampedMinLon = minLon;
        SailUtils.ClampLat(ref clampedMinLat);
        SailUtils.ClampLon(ref clampedMinLon);

        if (m_previousDegStep == degStep &&
            m_previousMinLat == clampedMinLat &&
            m_previousMinLon == clampedMinLon &&
            m_previousResolution == m_resolution)
        {
            m_numSeekDataCocoutines--;
            yield break;
        }

        var degStepf = (float)degStep;
        // Bounds snap outward to multiples of the step. Example: step 6, minLat -13 and maxLat 20
        // give floor(-2.17)*6 = -18 and ceil(3.33)*6 = 24. A minimum at or below -90 becomes -90 +
        // step; a maximum latitude of 180 or more becomes 180 - step.
        var minLatInt = Mathf.FloorToInt(minLat / degStepf) * degStep;
        if (minLatInt <= -90f)
        {
            minLatInt = -90 + degStep;
        }
        var maxLatInt = Mathf.CeilToInt(maxLat / degStepf) * degStep;

        var minLonInt = Mathf.FloorToInt(minLon / degStepf) * degStep;
        var maxLonInt = Mathf.CeilToInt(maxlon / degStepf) * degStep;
        if (maxLatInt >= 180)
        {
            maxLatInt = 180 - degStep;
        }

        // Recorded before any request, so a repeat with the same inputs exits early even if this
        // run is later stopped.
        m_previousDegStep = degStep;
        m_previousMinLat = clampedMinLat;
        m_previousMinLon = clampedMinLon;
        m_previousResolution = m_resolution;

        var lonIt = minLonInt;
        var latIt = minLatInt;
        var stringBuilder = new StringBuilder();

        var loadersKeyToRemove = new List<string>();

        var lastDegStep = LastDegStep;

        // Cancelled keys are collected and removed after the loop, since a Dictionary cannot
        // change while it is enumerated.
        foreach (var keyPair in m_tilesToLoad)
        {
            var loader = keyPair.Value;

            if (loader == null)
            {
                continue;
            }

            if (loader.DegreeStep == lastDegStep)
            {
                continue;
            }

            if (loader.DegreeStep == degStep)
            {
                continue;
            }

            m_chunkLoaderPool.Push(loader);
            loadersKeyToRemove.Add(keyPair.Key);
        }

        var numKeys = loadersKeyToRemove.Count;

        for (int i = 0; i < numKeys; i++)
        {
            m_tilesToLoad.Remove(loadersKeyToRemove[i]);
        }

        // Longitude is the outer loop and latitude the inner; latIt resets to minLatInt for each
        // column, and coordinates pass through ClampCoord before the URL and key are built.
        while (lonIt <= maxLonInt)
        {
            while (latIt <= maxLatInt)
            {
                var lat = latIt;
                var lon = lonIt;
                SailUtils.ClampCoord(ref lat, ref lon);

                stringBuilder.Length = 0;
                stringBuilder
                    .Append(m_mapChunksBasePath)
                    .Append("/")
                    .Append(degStep)
                    .Append("/")
                    .Append((int)(lon * 0.1f))
                    .Append("/")
                    .Append((int)(lat * 0.1f))
                    .Append("/")
                    .Append(degStep)
                    .Append("_")
                    .Append(lon)
                    .Append("_")
                    .Append(lat)
                    .Append(".deg");
                var urlTile = stringBuilder.ToString();
                _DownloadTile(urlTile, degStep, lat, lon);


                yield return null;

                latIt += degStep;
            }

            latIt = minLatInt;
            lonIt += degStep;
        }

        m_numSeekDataCocoutines--;
    }

    /// <summary>
    /// Starts a download only for the coarsest or current step and a key neither pending nor
    /// loaded, then returns true. The key is "lat_lon_step", plus "?" and the server's last update
    /// value for that step when one exists; the same suffix goes to the loader. If the pool yields
    /// no loader, loaded data is purged and false returned.
    /// </summary>
    private bool _DownloadTile(string urlTile, int degStep, int lat, int lon)
    {
        var sbKeyName = new StringBuilder()
            .Append(lat)
            .Append("_")
            .Append(lon)
            .Append("_")
            .Append(degStep);

        var lastMapTilesUpdateParamForUrlTile = string.Empty;
        if (Game.ServerSettings.lastMapTilesUpdates != null && Game.ServerSettings.lastMapTilesUpdates.ContainsKey(degStep))
        {
            lastMapTilesUpdateParamForUrlTile = $"?{Game.ServerSettings.lastMapTilesUpdates[degStep]}";
            sbKeyName.Append(lastMapTilesUpdateParamForUrlTile);
        }

        var key = sbKeyName.ToString();
        var isOneOfEligibleDegSteps = degStep == DegSteps[DegSteps.Length - 1] || degStep == CurrDegStep;
        var isTileNotProcessed =
            m_tilesLoaded != null
            && !m_tilesToLoad.ContainsKey(key)
            && !m_tilesLoaded[degStep].ContainsKey(key);


        if (!isOneOfEligibleDegSteps || !isTileNotProcessed)
        {
            return false;
        }

        var tile = m_chunkLoaderPool.Pull();

        if (tile == null)
        {
            _PurgeTilesData();
            return false;
        }

        m_tilesToLoad.Add(key, tile);
        tile.Load(m_grid.ResolutionRatioMultiplier, degStep, urlTile, key, _onTileLoaded, lastMapTilesUpdateParamForUrlTile);
        return true;
    }

    /// <summary>
    /// Moves a finished loader from pending to loaded and hides its object. A valid loader already
    /// stored under the key wins and the new one returns to the pool; otherwise any old loader is
    /// pooled and replaced. Either way a data refresh is queued.
    /// </summary>
    private void _onTileLoaded(ChunkLoader tile)
    {
        var key = tile.Key;
        m_tilesToLoad.Remove(key);
        tile.gameObject.SetActive(false);
        bool hasTile = m_tilesLoaded[tile.DegreeStep].TryGetValue(key, out var currentLoader);
        if (hasTile && currentLoader.IsValid)
        {
            m_chunkLoaderPool.Push(tile);
        }
        else
        {
            if (currentLoader != null)
            {
                m_chunkLoaderPool.Push(currentLoader);
            }
            m_tilesLoaded[tile.DegreeStep][key] = tile;
        }

        m_shouldRefreshData = true;
    }

    /// <summary>
    /// Acts only when the pool is empty. Stops every coroutine, then clears finer levels in the
    /// order built below until at most 50 tiles remain, never touching the coarsest step; it
    /// finally resets the seek cache and queues a seek.
    /// </summary>
    private void _PurgeTilesData()
    {
        if (m_chunkLoaderPool.Count > 0)
        {
            return;
        }

        StopAllCoroutines();
        m_numSeekDataCocoutines = 0;

        var degSteps = DegSteps;
        var numDegSteps = degSteps.Length;
        var numTotalTilesLoaded = 0;
        for (int i = numDegSteps - 1; i >= 0; i--)
        {
            var tiles = m_tilesLoaded[degSteps[i]];
            numTotalTilesLoaded += tiles.Count;
        }

        // Fills the buffer from 30 down to 1, skipping the current step, then puts the current
        // step last so it is cleared only if still needed. Example: current 6 gives [30, 18, 1,
        // 6]; current 45 gives [30, 18, 6, 1].
        var lastIndexDegStepToRemove = numDegSteps - 2;
        int stepDegIndex = lastIndexDegStepToRemove, index = 0;
        while (stepDegIndex >= 0)
        {
            if (degSteps[stepDegIndex] == CurrDegStep)
            {
                --index;
            }
            else
            {
                m_degStepsToRemove[index] = degSteps[stepDegIndex];
            }
            --stepDegIndex;
            ++index;
        }
        if (CurrDegStep != LastDegStep)
        {
            m_degStepsToRemove[lastIndexDegStepToRemove] = CurrDegStep;
        }
        ++lastIndexDegStepToRemove;
        for (int i = 0; i < lastIndexDegStepToRemove; i++)
        {
            var lod = m_degStepsToRemove[i];
            var tiles = m_tilesLoaded[lod];
            var keys = tiles.Keys.ToList();
            var keyNum = keys.Count;

            for (int k = 0; k < keyNum; k++)
            {
                var key = keys[k];

                var loader = tiles[key];
                m_chunkLoaderPool.Push(loader);
            }
            m_tilesLoaded[lod].Clear();

            numTotalTilesLoaded -= keyNum;
            // Clearing stops once the remaining count is at or below 50.
            if (numTotalTilesLoaded <= MaxTileLoaders / 2f)
            {
                break;
            }
        }

        m_previousDegStep = 0;
        m_previousMinLat = 0;
        m_previousMinLon = 0;
        m_previousResolution = 0;

        m_shouldSeekData = true;
    }

    /// <summary>
    /// Acts on the seek, data-refresh and grid-refresh flags in that order, yielding one frame
    /// after each of the first two; each flag is cleared before its work runs, so work that sets it
    /// again runs on a later pass.
    /// </summary>
    private IEnumerator _UpdateEnumerator()
    {
        if (m_shouldSeekData)
        {
            m_shouldSeekData = false;

            // At the cap, the seek coroutines are stopped by name and the counter brought to zero
            // before a fresh one starts.
            if (m_numSeekDataCocoutines >= MaxNumSeekDataCoroutines)
            {
                while (m_numSeekDataCocoutines > 0)
                {
                    StopCoroutine("_SeekData");
                    --m_numSeekDataCocoutines;
                }
            }
            StartCoroutine("_SeekData");
            yield return null;
        }

        if (m_shouldRefreshData)
        {
            m_shouldRefreshData = false;
            _RefreshTilesData();
            yield return null;
        }

        if (m_shouldRefreshGrid)
        {
            m_shouldRefreshGrid = false;
            m_grid.RefreshHeights();
            yield break;
        }
    }

    /// <summary>
    /// Starting value of the bounds that _RefreshChunkData passes by ref to GetGridBounds.
    /// </summary>
    private ProjectionChunckGridBounds m_currentChunckBounds = default;

}
