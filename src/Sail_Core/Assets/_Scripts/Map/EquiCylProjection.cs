/*
 * Converts between latitude/longitude, grid positions and world positions for a map whose world X
 * grows linearly with longitude and world Z (or 2D y) with latitude. Both are scaled by the grid's
 * Resolution and centred so that world (0,0) is the middle of the grid. The grid's BotLeftLat,
 * BotLeftLon and Resolution are read on every call, so conversions follow the grid as it pans and
 * zooms. Only the half-sizes cached by Init and the per-row and per-column coordinate lists built
 * by UpdateCoords are snapshots that must be refreshed. Coordinate rectangles use x as the left
 * longitude and y as the top latitude, with height measured downward.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquiCylProjection : IProjection
{
    /// <summary>
    /// Shared with other code; CheckBounds writes BotLeftLat back into it.
    /// </summary>
    private MapDisplayGrid m_grid;

    /// <summary>
    /// UI anchors whose screen positions mark the visible map corners for GetCoordViewRectBorders.
    /// </summary>
    private RectTransform m_viewRectTopLeftTransform;
    private RectTransform m_viewRectBotRightTransform;

    /// <summary>
    /// Cached by Init from the static grid size; rerun Init if that size changes.
    /// </summary>
    private float m_gridHalfWidth;
    private float m_gridHalfHeight;

    /// <summary>
    /// One latitude per grid row and one longitude per grid column, filled by UpdateCoords; empty
    /// until it is first called.
    /// </summary>
    private List<float> m_latitudes = new List<float>();
    private List<float> m_longitudes = new List<float>();

    public EquiCylProjection(MapDisplayGrid grid,
                             RectTransform viewRectTopLeftTransform,
                             RectTransform viewRectBotRightTransform)
    {
        m_grid = grid;

        m_viewRectTopLeftTransform = viewRectTopLeftTransform;
        m_viewRectBotRightTransform = viewRectBotRightTransform;

        // Caches the half-sizes so conversions work right away; the coordinate lists still need
        // UpdateCoords.
        Init();
    }

    public List<float> Latitudes { get { return m_latitudes; } }

    public List<float> Longitudes { get { return m_longitudes; } }

    public void Init()
    {
        float width = MapDisplayGrid.Width;
        float height = MapDisplayGrid.Height;

        m_gridHalfWidth = width / 2f;
        m_gridHalfHeight = height / 2f;
    }

    public bool CheckBounds(float maxLat)
    {
        bool boundsAdjusted = false;

        // Keep the grid's latitudes within the allowed limits
        if (m_grid.BotLeftLat < -maxLat)
        {
            m_grid.BotLeftLat = -maxLat;
            boundsAdjusted = true;
        }

        // The span in degrees is Height / Resolution; e.g. maxLat 80, Height 100, Resolution 1 and
        // BotLeftLat 0 give top 100, so BotLeftLat becomes -20. This check runs after the bottom
        // clamp.
        float topRightLat = m_grid.BotLeftLat + MapDisplayGrid.Height / m_grid.Resolution;
        if (topRightLat > maxLat)
        {
            m_grid.BotLeftLat = maxLat - MapDisplayGrid.Height / m_grid.Resolution;
            boundsAdjusted = true;
        }

        return boundsAdjusted;
    }

    public Vector3 GetWorldPos3DFromCoord(float lat, float lon, float yOffset = 0f, bool alwaysOnScreen = true)
    {
        float hWidth = m_gridHalfWidth;

        // Degrees from the grid's left edge times units per degree, then shifted so the grid
        // centre is 0; e.g. Resolution 1, Width 400, BotLeftLon 100 and lon -170 give x = -470.
        float x = (lon - m_grid.BotLeftLon) * m_grid.Resolution - hWidth;
        float z = (lat - m_grid.BotLeftLat) * m_grid.Resolution - m_gridHalfHeight;

        if (alwaysOnScreen)
        {
            // One full turn of longitude in world units; x is shifted by at most one turn toward
            // the visible half-width.
            float width = 360f * m_grid.Resolution;
            if (x < -hWidth)
            {
                // Continuing the example, -470 + 360 = -110, which lies inside ±200. If a shift
                // overshoots the other side, it is undone and the original x is kept.
                x += width;

                if (x > hWidth)
                    x -= width;
            }
            else if (x > hWidth)
            {
                x -= width;

                if (x < -hWidth)
                    x += width;
            }
        }

        return new Vector3(x, yOffset, z);
    }

    /// <summary>
    /// Same mapping as GetWorldPos3DFromCoord, but w returns the x shift that was applied. Passing
    /// that w back as forceXOffset makes later points reuse one shift, so a shape is not split
    /// across the wrap. With alwaysOnScreen false, w is returned exactly as it was passed in (NaN
    /// by default).
    /// </summary>
    public Vector4 GetWorldPos3DFromCoordWithOffset(float lat,
                                                    float lon,
                                                    float forceXOffset = float.NaN,
                                                    float yOffset = 0f,
                                                    bool alwaysOnScreen = true)
    {
        float hWidth = m_gridHalfWidth;

        float x = (lon - m_grid.BotLeftLon) * m_grid.Resolution - hWidth;
        float z = (lat - m_grid.BotLeftLat) * m_grid.Resolution - m_gridHalfHeight;

        if (alwaysOnScreen)
        {
            // NaN marks "no shift given yet", so one is computed here from this point alone.
            if (float.IsNaN(forceXOffset))
            {
                forceXOffset = 0f;

                float width = 360f * m_grid.Resolution;
                if (x < -hWidth)
                {
                    x += width;
                    forceXOffset += width;

                    if (x > hWidth)
                    {
                        x -= width;
                        forceXOffset -= width;
                    }
                }
                else if (x > hWidth)
                {
                    x -= width;
                    forceXOffset -= width;

                    if (x < -hWidth)
                    {
                        x += width;
                        forceXOffset += width;
                    }
                }
            }
            else
            {
                x += forceXOffset;
            }
        }

        return new Vector4(x, yOffset, z, forceXOffset);
    }

    /// <summary>
    /// Unlike the 3D version, no longitude wrap is applied by default.
    /// </summary>
    public Vector2 GetWorldPos2DFromCoord(float lat, float lon, bool alwaysOnScreen = false)
    {
        float hWidth = m_gridHalfWidth;

        float x = (lon - m_grid.BotLeftLon) * m_grid.Resolution - hWidth;
        float y = (lat - m_grid.BotLeftLat) * m_grid.Resolution - m_gridHalfHeight;

        if (alwaysOnScreen)
        {
            float width = 360f * m_grid.Resolution;
            if (x < -hWidth)
            {
                x += width;

                if (x > hWidth)
                    x -= width;
            }
            else if (x > hWidth)
            {
                x -= width;

                if (x < -hWidth)
                    x += width;
            }
        }

        return new Vector2(x, y);
    }

    /// <summary>
    /// Moves the origin from the grid centre to its bottom-left corner, in grid units.
    /// </summary>
    public Vector2 GetGridPosFromWorldPos(float x, float y)
    {
        return new Vector2(x + m_gridHalfWidth, y + m_gridHalfHeight);
    }

    public Coord GetCoordFromWorldPos(float x, float y)
    {
        // Exact inverse of the unwrapped mapping in GetWorldPos2DFromCoord.
        float lon = (x + m_gridHalfWidth) / m_grid.Resolution + m_grid.BotLeftLon;
        float lat = (y + m_gridHalfHeight) / m_grid.Resolution + m_grid.BotLeftLat;

        return new Coord(lat, lon);
    }

    public Vector2 GetCoordFromWorldPosVec2(float x, float y)
    {
        float lon = (x + m_gridHalfWidth) / m_grid.Resolution + m_grid.BotLeftLon;
        float lat = (y + m_gridHalfHeight) / m_grid.Resolution + m_grid.BotLeftLat;

        // Returns x = lon and y = lat, the order used by the other Vector2 coordinates in this
        // class.
        return new Vector2(lon, lat);
    }

    public Vector2 GetCoordFromGridPos(float x, float y)
    {
        float lon = x / m_grid.Resolution + m_grid.BotLeftLon;
        float lat = y / m_grid.Resolution + m_grid.BotLeftLat;

        return new Vector2(lon, lat);
    }

    public Vector3 GetViewCenterWorldPosition(float yOffset = 0f)
    {
        Vector2 coord = GetViewCenterCoord();
        // The Vector2 holds (lon, lat), so its components are swapped into the (lat, lon)
        // parameters.
        return GetWorldPos3DFromCoord(coord.y, coord.x, yOffset);
    }

    public Vector2 GetViewCenterCoord()
    {
        Rect coordRect = GetCoordViewRectBorders();
        // The view rect's y is its top latitude, so the centre latitude lies half a height below
        // it.
        return new Vector2(coordRect.x + coordRect.width * 0.5f, coordRect.y - coordRect.height * 0.5f);
    }

    /// <summary>
    /// Returns the bottom-left (lon, lat) that places the given coordinate at xRatio and yRatio
    /// across the grid. With Resolution 1 and Width 360, lon 20 at ratio 0.5 gives a left edge of
    /// 20 - 180 = -160 whatever the current BotLeftLon is.
    /// </summary>
    public Vector2 GetBotLeftCoordFromCenteredCoord(float lat, float lon, float xRatio = 0.5f, float yRatio = 0.5f)
    {
        Vector2 wp = GetWorldPos2DFromCoord(lat, lon);

        wp.x -= MapDisplayGrid.Width * xRatio;
        wp.y -= MapDisplayGrid.Height * yRatio;

        Vector2 coord = GetCoordFromWorldPosVec2(wp.x, wp.y);

        return coord;
    }

    public Rect GetCoordBorders()
    {
        // These spans use 360 and 180 degrees, not the grid's Width and Height.
        float width = 360f / m_grid.Resolution;
        float height = 180f / m_grid.Resolution;

        float x = m_grid.BotLeftLon;

        SailUtils.ClampLon(ref x);

        // y is the top latitude, following the rect convention of this class.
        float y = m_grid.BotLeftLat+height;

        return new Rect(x, y, width, height);
    }

    public Rect GetWorldSpaceBorders()
    {
        Rect coordBorders = GetCoordBorders();
        Vector2 topLeft = GetWorldPos2DFromCoord(coordBorders.y, coordBorders.x);
        Vector2 botRight = GetWorldPos2DFromCoord(coordBorders.y - coordBorders.height, coordBorders.x + coordBorders.width);
        // Height is top minus bottom, so it is positive when the top lies above the bottom.
        return new Rect(topLeft.x, topLeft.y, botRight.x - topLeft.x, topLeft.y - botRight.y);
    }

    public Rect GetCoordViewRectBorders()
    {
        // The map lies in the XZ plane, so the world z of each anchor is used as the latitude
        // axis.
        var screenPoint = m_grid.MapGUIBotCamera.ScreenToWorldPoint(m_viewRectTopLeftTransform.position);
        Vector2 topLeft = GetCoordFromWorldPosVec2(screenPoint.x, screenPoint.z);

        screenPoint = m_grid.MapGUIBotCamera.ScreenToWorldPoint(m_viewRectBotRightTransform.position);
        Vector2 botRight = GetCoordFromWorldPosVec2(screenPoint.x, screenPoint.z);

        Rect coordViewRect = new Rect(topLeft.x, topLeft.y, botRight.x - topLeft.x,
                                      topLeft.y - botRight.y);

        return coordViewRect;
    }

    public Vector3 GetWorldPosFromCanvasPos(Vector3 position, float yOffset = 0f)
    {
        // The camera's depth result is replaced by yOffset so the point sits at the wanted map
        // height.
        Vector3 worldPos = m_grid.MapGUIBotCamera.ScreenToWorldPoint(position);
        worldPos.y = yOffset;
        return worldPos;
    }

    /// <summary>
    /// Tests against the current view rect rather than the whole grid.
    /// </summary>
    public bool CheckIfInvisibleOnScreenFromWorldPos(Vector3 worldPosition)
    {
        Vector2 coord = GetCoordFromWorldPosVec2(worldPosition.x, worldPosition.z);
        return CheckIfInvisibleOnScreenFromCoord(coord.y, coord.x);
    }

    public bool CheckIfInvisibleOnScreenFromCoord(float lat, float lon)
    {
        return CheckIfOutOfScreenFromCoord(lat, lon, GetCoordViewRectBorders());
    }

    /// <summary>
    /// Without a forced rect, the test uses GetCoordBorders. Points exactly on an edge count as on
    /// screen, and longitude is compared without any wrap.
    /// </summary>
    public bool CheckIfOutOfScreenFromCoord(float lat, float lon, Rect? forcedCoordBorders = null)
    {
        Rect coordBorders = forcedCoordBorders != null ? forcedCoordBorders.Value : GetCoordBorders();
        if (lat > coordBorders.y)
            return true;

        if (lon < coordBorders.x)
            return true;

        if (lat < coordBorders.y - coordBorders.height)
            return true;

        if (lon > coordBorders.x + coordBorders.width)
            return true;

        return false;
    }

    public Vector3[] GetOrthoLineWorldPointsFromCoords(List<Vector2> coords,
                                                       Vector2 to,
                                                       float yOffset = 0f,
                                                       bool shouldExcludeFirst = true,
                                                       bool shouldExcludeLast = false,
                                                       int maxNumPoints = 10)
    {
        // If there are no coords passed, return.
        if (coords == null || coords.Count == 0)
            return new Vector3[0];

        // Check how many points should be collected to respect the specified maxNumPoints.
        int coordsCount = coords.Count;
        // Thins the samples so at most maxNumPoints coordinates are taken; e.g. 25 coords with
        // maxNumPoints 10 give step 3, and starting at index 1 this picks 8 points. The end point
        // `to` may add one more.
        int step = 1;
        if (maxNumPoints < coordsCount)
            step = Mathf.CeilToInt((float)coordsCount / (float)maxNumPoints);

        List<Vector3> worldPoints = new List<Vector3>();

        // Skipping index 0 lets a caller chain segments without repeating a shared start point.
        int startIdx = shouldExcludeFirst ? 1 : 0;
        for (int i = startIdx; i < coordsCount; i += step)
        {
            Vector2 coord = coords[i];
            worldPoints.Add(GetWorldPos3DFromCoord(coord.y, coord.x, yOffset));
        }

        // `to` is added separately because the stepping may skip the last coordinate.
        Vector3 toWp = GetWorldPos3DFromCoord(to.y, to.x, yOffset);
        if (worldPoints.Count == 0)
        {
            if (!shouldExcludeLast)
                worldPoints.Add(toWp);
            return worldPoints.ToArray();
        }

        Vector3 lastWp = worldPoints[worldPoints.Count - 1];
        // Exact float compare on x and z, so `to` is only appended when it differs from the last
        // sampled point. When they match and the last point should be excluded, that point is
        // removed instead.
        if (toWp.x != lastWp.x || toWp.z != lastWp.z)
        {
            if (!shouldExcludeLast)
                worldPoints.Add(toWp);
        }
        else if (shouldExcludeLast)
            worldPoints.RemoveAt(worldPoints.Count - 1);

        return worldPoints.ToArray();
    }

    public Vector3[] GetOrthoLineWorldPointsFromCoords(Vector2 from,
                                                       Vector2 to,
                                                       float yOffset = 0f,
                                                       float segmentsDistanceMiles = 5f,
                                                       bool shouldExcludeFirst = true,
                                                       bool shouldExcludeLast = false,
                                                       int maxNumPoints = 10)
    {
        // The coords are Vector2 values with x as longitude and y as latitude, matching how the
        // overload above reads them.
        List<Vector2> coords = SailUtils.GetOrthoLineCoords(from, to, segmentsDistanceMiles);
        return GetOrthoLineWorldPointsFromCoords(coords, to, yOffset, shouldExcludeFirst, shouldExcludeLast, maxNumPoints);
    }

    /// <summary>
    /// Reads the lists built by UpdateCoords, so gridX and gridY must be in range. Clamping applies
    /// to the returned copies only.
    /// </summary>
    public Vector2 GetCoord(int gridX, int gridY)
    {
        float lon = m_longitudes[gridX];
        float lat = m_latitudes[gridY];

        SailUtils.ClampCoord(ref lat, ref lon);

        return new Vector2(lon, lat);
    }

    public float GetLat(int gridY)
    {
        float lat = m_latitudes[gridY];

        SailUtils.ClampLat(ref lat);

        return lat;
    }

    public float GetLon(int gridX)
    {
        float lon = m_longitudes[gridX];

        SailUtils.ClampLon(ref lon);

        return lon;
    }

    /// <summary>
    /// Rebuilds the per-row and per-column coordinates; call it after BotLeftLat, BotLeftLon or
    /// Resolution change. Each step adds 1 / Resolution, so Resolution 4 from lat 10 gives 10,
    /// 10.25, 10.5 and so on.
    /// </summary>
    public void UpdateCoords()
    {
        m_latitudes.Clear();
        float botLat = m_grid.BotLeftLat;
        int height = (int)MapDisplayGrid.Height;
        var invResolution = 1f / m_grid.Resolution;
        float lat = botLat;
        for (int y = 0; y < height; y++)
        {
            m_latitudes.Add(lat);
            lat += invResolution;
        }

        float botLon = m_grid.BotLeftLon;
        int width = (int)MapDisplayGrid.Width;
        m_longitudes.Clear();
        float lon = botLon;
        for (int x = 0; x < width; x++)
        {
            m_longitudes.Add(lon);
            lon += invResolution;
        }
    }

    public void GetGridBounds(ref ProjectionChunckGridBounds bounds, ChunkLoader tile, int offsetLon)
    {
        // The tile's Coord.y is treated as its top latitude and Coord.x as its left longitude,
        // with offsetLon added to that longitude.
        int latMax = (int)tile.Coord.y,
            latMin = latMax - tile.DegreeStep,
            lonMin = (int)tile.Coord.x + offsetLon,
            lonMax = lonMin + tile.DegreeStep;

        bool minSet = false, maxSet = false;
        int latsCount = m_latitudes.Count;
        int lonsCount = m_longitudes.Count;
        float v;
        // MinY is the first row above latMin. MaxY is the first later row above latMax, so it lies
        // one past the tile. E.g. Resolution 1 from lat 0 with a tile spanning 10 to 20 gives MinY
        // 11 and MaxY 21.
        for (int i = 0; i < latsCount; i++)
        {
            v = m_latitudes[i];
            if (!minSet)
            {
                if (v > latMin)
                {
                    bounds.MinY = i;
                    minSet = true;
                }
            }
            else if (!maxSet)
            {
                if (v > latMax)
                {
                    bounds.MaxY = i;
                    maxSet = true;
                    break;
                }
            }
        }

        if (!minSet)
        {
            // No row lies above the tile's bottom. Fields written before this return keep their
            // values, so callers should read IsSet first.
            bounds.IsSet = false;
            return;
        }

        // The tile reaches past the top of the grid, so the bounds are cut at the last row.
        if (!maxSet)
            bounds.MaxY = (int)MapDisplayGrid.Height - 1;

        minSet = false; maxSet = false;
        for (int i = 0; i < lonsCount; i++)
        {
            v = m_longitudes[i];
            if (!minSet)
            {
                if (v > lonMin)
                {
                    bounds.MinX = i;
                    minSet = true;
                }
            }
            else if (!maxSet)
            {
                if (v > lonMax)
                {
                    bounds.MaxX = i;
                    maxSet = true;
                    break;
                }
            }
        }

        if (!minSet)
        {
            bounds.IsSet = false;
            return;
        }

        if (!maxSet)
            bounds.MaxX = (int)MapDisplayGrid.Width - 1;

        bounds.IsSet = true;
    }

    public float GetAngleDegreesFromOrtho(float angleDegrees, float latitude)
    {
        // Delegates to SailUtils with the latitude, since the converted angle depends on it.
        return SailUtils.GetLoxoAngleFromOrthAngle(angleDegrees, latitude);
    }

    /// <summary>
    /// Latitude maps linearly in this projection, so both directions return the input unchanged.
    /// </summary>
    public float Projection(float lat)
    {
        return lat;
    }

    public float InvertedProjection(float lat)
    {
        return lat;
    }

    public Vector3[] GetWorldPos3DPairFromCoord(float lat1, float lon1, float lat2, float lon2, float yOffset = 0f)
    {
        return new Vector3[]
        {
            Vector3.zero,
            Vector3.zero
        };
    }
}
