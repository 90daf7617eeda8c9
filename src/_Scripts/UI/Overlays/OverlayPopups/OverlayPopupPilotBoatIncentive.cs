/*
 * Offers the player a paid move to the pilot boat during a race. _Setup takes a Vector2 whose x is
 * the miles gained and y the credit price, fills the labels and wires the OK button. Pressing OK
 * either sends the player to the credits shop or, after a confirmation popup, opens the purchased
 * popup in its loading state, asks the server to move the boat and closes itself. The server
 * response later updates the local boat state and balance, removes the pilot boat from the scene
 * and sets the purchased popup to its success or error state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupPilotBoatIncentive : OverlayPopupBase
{
    [SerializeField]
    Text mainLabel;
    [SerializeField]
    Text costLabel;
    [SerializeField]
    ButtonScaleOnMouse okButton;

    /// <summary>
    /// Looked up once by tag and reused; the response handler drives it after this popup has
    /// closed.
    /// </summary>
    OverlayPopupPilotBoatPurchased pilotBoatPopup;

    int state = 0;
    int pricePilotBoat = 0;

    protected override IEnumerator _Setup(object data = null)
    {
        yield return base._Setup(data);

        // Both values are truncated to int and default to 0 when data is not a Vector2; for
        // (120.7, 50) the labels show 120 miles and 50 credits.
        int distanceGainedByPilotBoat = (data as Vector2?).HasValue ? (int)(data as Vector2?).Value.x : 0;
        pricePilotBoat = (data as Vector2?).HasValue ? (int)(data as Vector2?).Value.y : 0;

        mainLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatIncentiveDesc", "Would you like to join the fregate and gain {0} miles ?"), distanceGainedByPilotBoat);
        costLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatIncentivePrice", "Cost : {0} credits"), pricePilotBoat);
        // Close removes this listener, so a later _Setup does not add a second one.
        okButton.AddClickListener(() => OpenPilotBoatPayPopup());
    }

    public override void Close()
    {
        okButton.RemoveAllClickListeners();
        base.Close();
    }

    void OpenPilotBoatPayPopup()
    {
        if (pilotBoatPopup == null)
        {
            pilotBoatPopup = LobbyPopupManager.Instance.FindPopupByTag("PopupPilotBoatPurchased") as OverlayPopupPilotBoatPurchased;
        }

        StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;

        // Compares against the race boat balance total; with a total of 40 and a price of 50 the
        // player is sent to the CreditsShop popup instead.
        if (stateInGame.EnterRaceData.CurrentBoatState.balance.Total >= pricePilotBoat)
        {
            string warning = string.Empty;

            ProgramControlManager programControlManager = ProgramControlManager.Instance;
            WaypointsControlManager waypointsControlManager = WaypointsControlManager.Instance;

            // The warning text is filled only while a program is activated or waypoints exist;
            // otherwise the confirmation shows an empty warning.
            if ((programControlManager != null && programControlManager.IsProgramActivated) ||
                (waypointsControlManager != null && waypointsControlManager.HasWaypoints))
            {
                warning = Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatWarning");
            }

            LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
                                                      new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel, "vro.app.options.PilotBoatName",
                                                      string.Empty, string.Empty, warning, false, string.Empty, string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatJoinPrice"), pricePilotBoat),
                                                      delegate (bool yes)
                {
                    // Only the OK answer acts; nothing is done on cancel.
                    if (yes)
                    {
                        // Opens the purchased popup in state 1, its loading display, before
                        // sending the request so progress shows while waiting.
                        pilotBoatPopup.Open(1);

                        Game.Instance.GameSparksManager.MoveToPilotBoat(OnResponsePilotBoatPurchase, stateInGame.RaceInfos.raceId, stateInGame.RaceInfos.legNum);

                        Close();
                    }
                }));
        }
        else
        {
            LobbyPopupManager.Instance.OpenPopupByTag("CreditsShop");
        }
    }

    void OnResponsePilotBoatPurchase(Services.GameSparks.ResponseBuyPilotBoat response)
    {
        if (response != null && response.IsValid)
        {
            if (response.boatState != null)
            {
                // Copies the new balance total into the returned boat state before it is passed to
                // RefreshManager.
                response.boatState.credits = response.balance.Total;
            }

            if (RefreshManager.Instance != null &&
                response.boatState != null)
            {
                RefreshManager.Instance.RefreshBoatState("OverlayPopupPilotBoatIncentive.OnResponsePilotBoatPurchase(1)", response.boatState);
            }

            PlayersManager playersManager = Game.Instance.PlayersManager;

            PlayerMe player = playersManager.Me;
            if (player != null)
            {
                player.SetBalance(response.balance);
            }

            // The pilot boat is tracked as a player with id "pilotBoat"; after a successful move
            // its trajectory line is cleared, its game object destroyed and the player entry
            // removed.
            PlayerBase pilotBoat = playersManager.GetById("pilotBoat");
            if (pilotBoat != null)
            {
                if (pilotBoat.BoatGameObject != null)
                {
                    BoatTrajectoryLine line = pilotBoat.BoatGameObject.GetComponent<BoatTrajectoryLine>();
                    if (line != null)
                    {
                        line.Clear();
                    }

                    Destroy(pilotBoat.BoatGameObject);
                }

                if (playersManager != null)
                {
                    playersManager.RemoveById(pilotBoat.Id);
                }
            }

            // State 2 shows success and state 3 shows an error in the purchased popup.
            pilotBoatPopup.UpdateState(2);
        }
        else
        {
            pilotBoatPopup.UpdateState(3);
        }
    }
}
