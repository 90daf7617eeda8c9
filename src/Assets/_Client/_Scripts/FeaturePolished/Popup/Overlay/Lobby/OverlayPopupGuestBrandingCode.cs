/// <summary>
/// Popup whose connection button hides the shown race-entry screen, if any, then closes itself.
/// </summary>
public class OverlayPopupGuestBrandingCode : OverlayPopupBase
{
    public void OnClickOnConnection()
    {
        if (Singleton<EnterRaceScreen>.Instance != null && Singleton<EnterRaceScreen>.Instance.IsShown)
        {
            Singleton<EnterRaceScreen>.Instance.Hide();
        }
        Close();
    }
}
