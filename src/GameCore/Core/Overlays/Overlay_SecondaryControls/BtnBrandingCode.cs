/// <summary>
/// Opens the branding-code popup, using the tag "PopupBrandingCode" when none is set, but only once
/// the local player exists and has a boat state.
/// </summary>
public class BtnBrandingCode : BtnOpenOverlayPopup
{
    protected override void OnButtonClicked()
    {
        if (popupTag == null)
            popupTag = "PopupBrandingCode";

        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;
        PlayerMe playerMe = playersManager != null ? playersManager.Me : null;

        if (playerMe != null && playerMe.BoatState != null)
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(popupTag);
    }
}
