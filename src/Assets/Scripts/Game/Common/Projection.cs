using UnityEngine;

public sealed class ProjectionTypes
{
    public const string EQU_CYL = "EquCyl";
    public const string VR_MERCATOR = "VRMercator";
    public const string WEB_MERCATOR = "WebMercator";

    private ProjectionTypes() { }

    /// <summary>
    /// Create a new instance of a projection depending on projection type
    /// </summary>
    /// <param name="type">Projection type, see definitions at the top of the file</param>
    /// <param name="grid">MapDisplayGrid to attach projection which will managed</param>
    /// <param name="viewRectTopLeftTransform"></param>
    /// <param name="viewRectBotRightTransform"></param>
    /// <returns>Instance of IProjection, depending on type</returns>
    public static IProjection Make(string type, MapDisplayGrid grid, RectTransform viewRectTopLeftTransform, RectTransform viewRectBotRightTransform)
    {
        if (type == WEB_MERCATOR)
        {
            return new WebMercatorProjection(grid, viewRectTopLeftTransform, viewRectBotRightTransform);
        }
        if (type == VR_MERCATOR)
        {
            return new VRMercatorProjection(grid, viewRectTopLeftTransform, viewRectBotRightTransform);
        }
        return new EquiCylProjection(grid, viewRectTopLeftTransform, viewRectBotRightTransform);
    }

    /// <summary>
    /// Get the non-pole map size for matching projection type
    /// </summary>
    /// <param name="type">projection type</param>
    /// <returns></returns>
    public static float GetMaxLat(string type)
    {
        if (type == WEB_MERCATOR)
        {
            return 85;
        }
        if (type == VR_MERCATOR)
        {
            return 79;
        }
        return 90;
    }
} // ProjectionTypes
