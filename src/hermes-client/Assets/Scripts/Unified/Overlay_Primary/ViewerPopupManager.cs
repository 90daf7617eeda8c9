/// <summary>
/// Popup manager for the viewer overlay; its body adds nothing to the base.
/// </summary>
public class ViewerPopupManager : OverlayPopupsManager<ViewerPopupManager>
{

}
