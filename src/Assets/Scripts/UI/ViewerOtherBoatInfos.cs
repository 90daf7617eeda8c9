/*
 * Shows a selected opponent's name and flag slot in a panel, and toggles a player-info popup from
 * a button. Setup fills the panel through the nested struct and passes the flag Image and a
 * country code to a callback supplied by the caller. It also rebinds the button, so each Setup
 * replaces the earlier click listener. The popup is created once in Awake. currentPlayerShown
 * records whether it is open, so button presses alternate between show and hide. Setup and Disable
 * both close the popup.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using Services.GameSparks;
using GameSparks.Core;

public class ViewerOtherBoatInfos : MonoBehaviour
{

    [System.Serializable]
    struct BoatInfos
    {
        public GameObject container;
        public Text name;
        public Image flag;

        /// <summary>
        /// Shows the container and writes the name, using the real skipper name for cards of type
        /// "real" and the display name otherwise. It returns the flag Image, or null when none is
        /// assigned, so the caller knows whether a flag can be loaded.
        /// </summary>
        public Image Enable(ResponseGetUserCard playerCard)
        {
            if (container != null)
            {
                container.SetActive(true);
            }

            if (name != null)
            {
                if (playerCard.type == "real") {
                    name.text = playerCard.realSkipperName;
                }
                else {
                    name.text = playerCard.displayName;
                }
            }

            if (flag != null)
            {
                return flag;
            }
            return null;
        }

        public void Disable()
        {
            if (container != null) container.SetActive(false);
        }
    }

    [SerializeField] BoatInfos opponentInfos;
    [SerializeField] ButtonScaleOnMouse showPopupButton;

    private ResponseGetUserCard currentPlayerShown;

    [SerializeField] PlayerInfosPopupManager playerInfosPopupPrefab;
    [SerializeField] Transform playerInfosPopupParent;
    private PlayerInfosPopupManager playerInfosPopup;

    private void Awake() {
        // The popup is created once here, under the assigned parent when there is one and under
        // this object otherwise.
        playerInfosPopup = PlayerInfosPopupManager.Init(playerInfosPopupPrefab, playerInfosPopupParent ?? this.transform, false);
    }

    public void Setup(ResponseGetUserCard playerCard, System.Action<string, Image> callback = null)
    {
        Image flag = null;
        flag = opponentInfos.Enable(playerCard);
        // The country is chosen by the same "real" rule as the name. With no country the callback
        // is skipped, and the flag Image keeps whatever it showed before.
        if (flag != null && callback != null) {
            if (playerCard.type == "real")
            {
                if (!string.IsNullOrEmpty(playerCard.realSkipperCountry)) {
                    callback.Invoke(playerCard.realSkipperCountry, flag);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(playerCard.country)) {
                    callback.Invoke(playerCard.country, flag);
                }
            }
        }

        if (showPopupButton != null) {
            showPopupButton.RemoveAllClickListeners();
            // The lambda captures this playerCard, so a press always refers to the card from the
            // latest Setup.
            showPopupButton.AddClickListener(() => { this.OnShowPopup(playerCard); });
        }

        // Clearing this makes the next button press show the popup rather than hide it.
        currentPlayerShown = null;
        HidePopup();
    }

    private void OnShowPopup(ResponseGetUserCard playerCard)
    {
        // A null value means the popup is closed, so this press opens it for the card. Otherwise
        // this press closes it.
        if (currentPlayerShown == null)
        {
            ShowPopup(playerCard);
            currentPlayerShown = playerCard;
        }
        else
        {
            HidePopup();
            currentPlayerShown = null;
        }
    }

    private void ShowPopup(ResponseGetUserCard playerCard) 
    {
        if (playerInfosPopup != null) {
            playerInfosPopup.OpenOrShow(null, playerCard);
        }
    }

    public void Disable()
    {
        HidePopup();
    }

    public void HidePopup()
    {
        if (playerInfosPopup != null) {
            playerInfosPopup.Close();
        }
    }
}
