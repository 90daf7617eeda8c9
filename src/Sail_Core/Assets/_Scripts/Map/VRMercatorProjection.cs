using UnityEngine;

/// <summary>
/// The game's own Mercator map: Web Mercator maths, with the map kept within 79° (ProjectionTypes.GetMaxLat)
/// </summary>
public class VRMercatorProjection : WebMercatorProjection
{
    public VRMercatorProjection(MapDisplayGrid grid, RectTransform viewRectTopLeftTransform, RectTransform viewRectBotRightTransform)
        : base(grid, viewRectTopLeftTransform, viewRectBotRightTransform)
    {
    }
}
