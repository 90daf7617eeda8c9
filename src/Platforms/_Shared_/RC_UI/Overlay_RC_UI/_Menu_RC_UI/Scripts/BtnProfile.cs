/*
 * Profile button that replaces the base click handling. Nothing happens until GameSparks reports
 * an authenticated session and a LobbyPopupManager exists. Registered players get the popup tagged
 * popupTag; guests get the one tagged popupTagGuest.
 */
using UnityEngine;

public class BtnProfile : BtnOpenOverlayPopup
{
    [SerializeField]
    private string popupTagGuest = "PopupInfoGuest";

    protected override void OnButtonClicked()
    {
        if (!GameSparks.Core.GS.Authenticated)
        {
            return;
        }

        if (LobbyPopupManager.Instance == null)
        {
            return;
        }

        bool isReg = GameSparksManager.IsPlayerRegistered;
        // With the default guest tag, an unregistered player is sent into the registration flow
        // instead of a popup.
        if (!isReg && this.popupTagGuest == "PopupInfoGuest")
        {
            OverlayPopupRecommendedRegistering.EngageProcess(null, PurchaseProductType.Unknown);
            return;
        }

        var popup = LobbyPopupManager.Instance.FindPopupByTag(isReg ? this.popupTag : this.popupTagGuest);
        if (popup != null)
        {
            LobbyPopupManager.Instance.OpenPopup(popup, null, 0f);
        }
    }
}
