using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A map projection (ProjectionTypes.Make): conversions between coordinates (lat, lon), the map grid and the world
/// </summary>
public interface IProjection
{
    // Latitudes and longitudes of the grid's rows and columns
    List<float> Latitudes { get; }
    List<float> Longitudes { get; }

    void Init();
    void UpdateCoords();
    // Keeps the grid within maxLat; true if it was moved
    bool CheckBounds(float maxLat);
    // Projected latitude (degrees)
    float Projection(float lat);

    Vector3 GetWorldPos3DFromCoord(float lat, float lon, float yOffset = 0f, bool alwaysOnScreen = true);
    Vector4 GetWorldPos3DFromCoordWithOffset(float lat, float lon, float forceXOffset = float.NaN, float yOffset = 0f, bool alwaysOnScreen = true);
    Vector2 GetWorldPos2DFromCoord(float lat, float lon, bool alwaysOnScreen = false);
    Vector3[] GetWorldPos3DPairFromCoord(float lat1, float lon1, float lat2, float lon2, float yOffset = 0f);
    Vector2 GetGridPosFromWorldPos(float x, float y);
    Coord GetCoordFromWorldPos(float x, float y);
    Vector2 GetCoordFromWorldPosVec2(float x, float y);
    Vector2 GetCoordFromGridPos(float x, float y);
    Vector3 GetWorldPosFromCanvasPos(Vector3 position, float yOffset = 0f);
    float GetLat(int gridY);
    float GetLon(int gridX);
    void GetGridBounds(ref ProjectionChunckGridBounds bounds, ChunkLoader tile, int offsetLon);

    Vector3 GetViewCenterWorldPosition(float yOffset = 0f);
    Vector2 GetViewCenterCoord();
    Vector2 GetBotLeftCoordFromCenteredCoord(float lat, float lon, float xRatio = 0.5f, float yRatio = 0.5f);
    Rect GetCoordBorders();
    Rect GetWorldSpaceBorders();
    Rect GetCoordViewRectBorders();
    bool CheckIfInvisibleOnScreenFromWorldPos(Vector3 worldPosition);
    bool CheckIfInvisibleOnScreenFromCoord(float lat, float lon);
    bool CheckIfOutOfScreenFromCoord(float lat, float lon, Rect? forcedCoordBorders = null);

    Vector3[] GetOrthoLineWorldPointsFromCoords(List<Vector2> coords, Vector2 to, float yOffset = 0f, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10);
    Vector3[] GetOrthoLineWorldPointsFromCoords(Vector2 from, Vector2 to, float yOffset = 0f, float segmentsDistanceMiles = 5f, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10);
}
