/// <summary>
/// Welcome popup behind tag "PopupWelcome": sign in, sign up or play as a guest (StateLoginIn)
/// </summary>
public class OverlayPopupWelcome : OverlayPopupBase
{
}
