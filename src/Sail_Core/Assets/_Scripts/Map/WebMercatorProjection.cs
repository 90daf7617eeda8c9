using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mercator IProjection: the map's vertical axis is the Mercator ordinate of the latitude (in degrees, 180 at 85.05°).
/// The grid's BotLeftLat is that ordinate at its bottom row, as the grid moves it (MapDisplayGrid.MoveBy and ZoomBy step it
/// by rows / Resolution): a row is 1 / Resolution of ordinate as a column is 1 / Resolution of longitude. Works through an
/// EquiCylProjection fed with the ordinates in place of the latitudes.
/// </summary>
public class WebMercatorProjection : IProjection
{
    private MapDisplayGrid m_grid;
    private EquiCylProjection m_equiCyl;

    public WebMercatorProjection(MapDisplayGrid grid, RectTransform viewRectTopLeftTransform, RectTransform viewRectBotRightTransform)
    {
        m_grid = grid;
        m_equiCyl = new EquiCylProjection(grid, viewRectTopLeftTransform, viewRectBotRightTransform);
    }

    public List<float> Latitudes { get { return m_equiCyl.Latitudes; } }
    public List<float> Longitudes { get { return m_equiCyl.Longitudes; } }

    #region Mercator
    // Mercator ordinate, in degrees
    public float Projection(float lat)
    {
        lat = Mathf.Clamp(lat, -89.9f, 89.9f);
        return Mathf.Log(Mathf.Tan(Mathf.PI / 4f + lat * Mathf.Deg2Rad / 2f)) * Mathf.Rad2Deg;
    }

    public float InvertedProjection(float y)
    {
        return (2f * Mathf.Atan(Mathf.Exp(y * Mathf.Deg2Rad)) - Mathf.PI / 2f) * Mathf.Rad2Deg;
    }

    private float _ToEqui(float lat)
    {
        return Projection(lat);
    }

    private float _FromEqui(float equiLat)
    {
        return InvertedProjection(equiLat);
    }

    private Vector2 _FromEqui(Vector2 equiCoord)
    {
        return new Vector2(equiCoord.x, _FromEqui(equiCoord.y));
    }

    private Rect _FromEqui(Rect equiRect)
    {
        float top = _FromEqui(equiRect.y);
        float bottom = _FromEqui(equiRect.y - equiRect.height);
        return new Rect(equiRect.x, top, equiRect.width, top - bottom);
    }
    #endregion

    public void Init()
    {
        m_equiCyl.Init();
    }

    // The rows' latitudes follow the Mercator scale
    public void UpdateCoords()
    {
        m_equiCyl.UpdateCoords();
        List<float> latitudes = m_equiCyl.Latitudes;
        for (int y = 0; y < latitudes.Count; y++)
            latitudes[y] = InvertedProjection(latitudes[y]);
    }

    public bool CheckBounds(float maxLat)
    {
        return m_equiCyl.CheckBounds(Projection(maxLat));
    }

    public Vector3 GetWorldPos3DFromCoord(float lat, float lon, float yOffset = 0f, bool alwaysOnScreen = true)
    {
        return m_equiCyl.GetWorldPos3DFromCoord(_ToEqui(lat), lon, yOffset, alwaysOnScreen);
    }

    public Vector4 GetWorldPos3DFromCoordWithOffset(float lat, float lon, float forceXOffset = float.NaN, float yOffset = 0f, bool alwaysOnScreen = true)
    {
        return m_equiCyl.GetWorldPos3DFromCoordWithOffset(_ToEqui(lat), lon, forceXOffset, yOffset, alwaysOnScreen);
    }

    public Vector2 GetWorldPos2DFromCoord(float lat, float lon, bool alwaysOnScreen = false)
    {
        return m_equiCyl.GetWorldPos2DFromCoord(_ToEqui(lat), lon, alwaysOnScreen);
    }

    public Vector3[] GetWorldPos3DPairFromCoord(float lat1, float lon1, float lat2, float lon2, float yOffset = 0f)
    {
        return m_equiCyl.GetWorldPos3DPairFromCoord(_ToEqui(lat1), lon1, _ToEqui(lat2), lon2, yOffset);
    }

    public Vector2 GetGridPosFromWorldPos(float x, float y)
    {
        return m_equiCyl.GetGridPosFromWorldPos(x, y);
    }

    public Coord GetCoordFromWorldPos(float x, float y)
    {
        Vector2 coord = GetCoordFromWorldPosVec2(x, y);
        return new Coord(coord.y, coord.x);
    }

    public Vector2 GetCoordFromWorldPosVec2(float x, float y)
    {
        return _FromEqui(m_equiCyl.GetCoordFromWorldPosVec2(x, y));
    }

    public Vector2 GetCoordFromGridPos(float x, float y)
    {
        return _FromEqui(m_equiCyl.GetCoordFromGridPos(x, y));
    }

    public Vector3 GetWorldPosFromCanvasPos(Vector3 position, float yOffset = 0f)
    {
        return m_equiCyl.GetWorldPosFromCanvasPos(position, yOffset);
    }

    public float GetLat(int gridY)
    {
        return m_equiCyl.GetLat(gridY);
    }

    public float GetLon(int gridX)
    {
        return m_equiCyl.GetLon(gridX);
    }

    public void GetGridBounds(ref ProjectionChunckGridBounds bounds, ChunkLoader tile, int offsetLon)
    {
        m_equiCyl.GetGridBounds(ref bounds, tile, offsetLon);
    }

    public Vector3 GetViewCenterWorldPosition(float yOffset = 0f)
    {
        return m_equiCyl.GetViewCenterWorldPosition(yOffset);
    }

    public Vector2 GetViewCenterCoord()
    {
        return _FromEqui(m_equiCyl.GetViewCenterCoord());
    }

    // The grid's BotLeftLon and BotLeftLat (an ordinate) that put the coordinate at the given ratios of the grid
    public Vector2 GetBotLeftCoordFromCenteredCoord(float lat, float lon, float xRatio = 0.5f, float yRatio = 0.5f)
    {
        return m_equiCyl.GetBotLeftCoordFromCenteredCoord(_ToEqui(lat), lon, xRatio, yRatio);
    }

    public Rect GetCoordBorders()
    {
        return _FromEqui(m_equiCyl.GetCoordBorders());
    }

    public Rect GetWorldSpaceBorders()
    {
        return m_equiCyl.GetWorldSpaceBorders();
    }

    public Rect GetCoordViewRectBorders()
    {
        return _FromEqui(m_equiCyl.GetCoordViewRectBorders());
    }

    public bool CheckIfInvisibleOnScreenFromWorldPos(Vector3 worldPosition)
    {
        return m_equiCyl.CheckIfInvisibleOnScreenFromWorldPos(worldPosition);
    }

    public bool CheckIfInvisibleOnScreenFromCoord(float lat, float lon)
    {
        return m_equiCyl.CheckIfInvisibleOnScreenFromCoord(_ToEqui(lat), lon);
    }

    public bool CheckIfOutOfScreenFromCoord(float lat, float lon, Rect? forcedCoordBorders = null)
    {
        Rect coordBorders = forcedCoordBorders != null ? forcedCoordBorders.Value : GetCoordBorders();
        return lat > coordBorders.y || lon < coordBorders.x || lat < coordBorders.y - coordBorders.height || lon > coordBorders.x + coordBorders.width;
    }

    public Vector3[] GetOrthoLineWorldPointsFromCoords(List<Vector2> coords, Vector2 to, float yOffset = 0f, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10)
    {
        int count = coords != null ? coords.Count : 0;
        List<Vector2> equiCoords = new List<Vector2>(count);
        for (int i = 0; i < count; i++)
            equiCoords.Add(new Vector2(coords[i].x, _ToEqui(coords[i].y)));
        return m_equiCyl.GetOrthoLineWorldPointsFromCoords(equiCoords, new Vector2(to.x, _ToEqui(to.y)), yOffset, shouldExcludeFirst, shouldExcludeLast, maxNumPoints);
    }

    public Vector3[] GetOrthoLineWorldPointsFromCoords(Vector2 from, Vector2 to, float yOffset = 0f, float segmentsDistanceMiles = 5f, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10)
    {
        List<Vector2> coords = SailUtils.GetOrthoLineCoords(from, to, segmentsDistanceMiles);
        return GetOrthoLineWorldPointsFromCoords(coords, to, yOffset, shouldExcludeFirst, shouldExcludeLast, maxNumPoints);
    }
}
