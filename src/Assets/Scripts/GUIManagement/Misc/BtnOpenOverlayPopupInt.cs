/*
 * Variant of the popup button that also passes intPopupParam to the popup manager when it opens
 * popupTag. Failures are logged as warnings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BtnOpenOverlayPopupInt : BtnOpenOverlayPopup {

    [SerializeField]
    protected int intPopupParam;

    protected override void OnButtonClicked() {
        try {
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(popupTag, intPopupParam);
        }
        catch (Exception e) {
            Debug.LogWarningFormat("Can't find overlay popup: {0}", e.Message);
        }
    }

}
