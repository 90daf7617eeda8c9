/// <summary>
/// Overlay popup with no behaviour beyond that of OverlayPopupBase.
/// </summary>
public class OverlayPopupModifyRace: OverlayPopupBase
{
}
