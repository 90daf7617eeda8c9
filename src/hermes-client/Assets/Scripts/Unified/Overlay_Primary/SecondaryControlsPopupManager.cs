/// <summary>
/// Popup manager for the secondary controls overlay; all its behavior is inherited.
/// </summary>
public class SecondaryControlsPopupManager :  OverlayPopupsManager<SecondaryControlsPopupManager>
{
}
