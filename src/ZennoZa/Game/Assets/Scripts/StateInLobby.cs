/*
 * Drives the lobby state. On entry it shows a global blocker and makes sure the race leg list is
 * loaded, either reusing legs already present or forcing a refresh. It then routes to the
 * Maintenance or Lobby scene according to the refreshed list. Once the Lobby scene is loaded, it
 * either launches a race passed in through the Begin argument or runs the lobby start-up steps:
 * rating popup, gift popup, pending purchase check and pushed purchases. The refresh and
 * scene-loaded handlers are event subscriptions that End removes, and End also empties the leg
 * list.
 */
using UnityEngine;

public class StateInLobby : State
{
    public StateInLobby()
        : base("StateInLobby")
    {
        m_shouldOpenNotationPopup = false;
    }

	public static string receiviedNotifGift = null;
    const string notifGiftTS = "popupNotifGiftOpeningTS";
    const string notifGiftNb = "popupNotifGiftOpeningNb";
    /// <summary>
    /// Begin argument naming a race and leg to enter as soon as the Lobby scene is ready.
    /// StateLoginIn builds one when it was given a leg whose race id is above zero.
    /// </summary>
    public class PushedEnterRace
    {
        public int RaceId;
        public int LegNum;
    }
    /// <summary>
    /// _onSceneLoaded reads this and sets it to null, so a pushed race is launched at most once per
    /// Begin.
    /// </summary>
    PushedEnterRace m_pushedEnterRace;
    /// <summary>
    /// True only when Begin ran while the InGame scene was current. _onSceneLoaded reads it and
    /// clears it, so the rating popup is requested once.
    /// </summary>
    bool m_shouldOpenNotationPopup;

    public override void Begin(object arg = null)
    {
        // Any other argument type, or null, leaves no pushed race.
        m_pushedEnterRace = arg as PushedEnterRace;

        // Without network the state is entered but does nothing: no blocker, no subscription, no
        // refresh and no scene change.
        if (!Singleton<DisconnectedScreen>.Instance.CheckNetwork())
        {
            return;
        }
        Singleton<DisconnectedScreen>.Instance.CanCheckGS = true;

        // On success _OnRaceListRefreshed hides the blocker again. On failure the blocker stays
        // visible.
        Game.Instance.SetGlobalBlockerVisible(true);

        Game.Instance.RaceListManager.OnRacesListRefresh += _OnRaceListRefreshed;
        string debug = string.Empty;
        // With legs already loaded, the handler is called directly as a successful refresh.
        // Otherwise a refresh is requested with the handler as callback. In both cases the
        // collected debug text goes to the admin log.
        if (Game.Instance.RaceListManager.Legs.Count > 0)
        {
            debug += Game.Instance.RaceListManager.Legs.Count + " Legs already loaded: ";
            foreach (var leg in Game.Instance.RaceListManager.Legs)
            {
                debug += string.Format(" [ {0} , {1} : {2} ] ", leg.raceId, leg.legNum, leg.raceName);

            }
            _OnRaceListRefreshed(true);
        }
        else
        {
            debug += "Force legs refresh";
            Game.Instance.RaceListManager.Refresh(_OnRaceListRefreshed, 0);
        }
        Game.Instance.GameSparksManager.RequestAdminLogUser("StateInLobby.Begin", debug, 0, 0, "info");

        m_shouldOpenNotationPopup = false;
        if((Game.Instance.SceneController.CurrSceneName == "InGame")) {
            m_shouldOpenNotationPopup = true;
        }
    }

    public override void End()
    {
        m_pushedEnterRace = null;
        // Clearing the legs means the next Begin takes the forced refresh path unless the list is
        // filled again in between.
        Game.Instance.RaceListManager.OnRacesListRefresh -= _OnRaceListRefreshed;
        Game.Instance.SceneController.SignalOnSceneLoaded -= _onSceneLoaded;
        Game.Instance.RaceListManager.Legs.Clear();
    }

    void _OnRaceListRefreshed(bool success)
    {
        Debug.Log(success ? "Race list refreshed successfuly".ColorTo(ColorType.Success) : "Race list failed to refresh".ColorTo(ColorType.Warning));

        // While a tutorial is running in the Tutorial scene, the refresh result is ignored
        // entirely, and the blocker stays visible.
        if(Game.Instance.SceneController.CurrSceneName == "Tutorial" && TutorialController.Instance != null && TutorialController.Instance.IsRunning) {
            return;
        }

        if (!success)
        {
            // A failed refresh with network returns to login. Without network, nothing more
            // happens here.
            if (Singleton<DisconnectedScreen>.Instance.CheckNetwork())
            {
                Game.Instance.ChangeState("StateLoginIn");
            }
            return;
        }
        Game.Instance.SetGlobalBlockerVisible(false);

        if (Game.Instance.RaceListManager.maintenanceMode)
        {
            if (Game.Instance.SceneController.CurrSceneName != "Maintenance")
            {
                // Removing before adding keeps a single subscription if this handler runs more
                // than once. For Maintenance, _onSceneLoaded returns early and stays subscribed
                // until End removes it.
                Game.Instance.SceneController.SignalOnSceneLoaded -= _onSceneLoaded;
                Game.Instance.SceneController.SignalOnSceneLoaded += _onSceneLoaded;
                Game.Instance.SceneController.ChangeScene("Maintenance");
            }
            else
            {
                _onSceneLoaded("Maintenance");
            }
        }
        else
        {
            if (Game.Instance.SceneController.CurrSceneName != "Lobby")
            {
                Game.Instance.SceneController.SignalOnSceneLoaded -= _onSceneLoaded;
                Game.Instance.SceneController.SignalOnSceneLoaded += _onSceneLoaded;
                Game.Instance.SceneController.ChangeScene("Lobby");
            }
            else
            {
                // Force process launch if in Lobby scene
                _onSceneLoaded("Lobby");
            }
            GameSparksManager.HasBeenToLobby = true;
        }
    }

    void _onSceneLoaded(string scene)
    {
        // Only the Lobby scene goes further. The handler unsubscribes itself here, so later scene
        // loads do nothing.
        if (scene != "Lobby")
        {
            return;
        }
        Game.Instance.SceneController.SignalOnSceneLoaded -= _onSceneLoaded;
        
        // A pushed race whose leg is not found in the race list falls through to the normal lobby
        // steps.
        if (m_pushedEnterRace != null)
        {
            int raceId = m_pushedEnterRace.RaceId;
            int legNum = m_pushedEnterRace.LegNum;
            m_pushedEnterRace = null;
            if (Game.Instance.RaceListManager != null)
            {
                var raceInfos = Game.Instance.RaceListManager.GetLegInfos(raceId, legNum);
                if (raceInfos != null)
                {
                    OnRaceLaunched(raceInfos);
                    return;
                }
            }
        }
        // Asks the rating popup handler with false. The flag is cleared whether or not a handler
        // was set.
        if (m_shouldOpenNotationPopup && (RatingManager.OnShowRatingPopup != null)) RatingManager.OnShowRatingPopup(false);
        m_shouldOpenNotationPopup = false;
        HandleNotifGiftPopup();
        // Needs to be here and not before to check language priority
        if (Singleton<CreditsShopManager>.Instance != null)
        {
            Debug.Log("Trying to verify pending purchases".ColorTo(ColorType.Message));
            if (Singleton<CreditsShopManager>.Instance.TryVerifyPendingPurchases())
            {
                return; // we are popping a popup to validate purchase by switching OpenCreditsPopupState
            }
        }

        // Reached only when no pending purchase verification opened a popup.
        if (Singleton<ReconnectionManager>.Instance != null)
        {
            Singleton<ReconnectionManager>.Instance.ProcessPushedPurchase();
        }
    }

    
    public void HandleNotifGiftPopup()
	{
	}

	private void OpenPopupNotifGiftDone() {
		
	}

	private void OpenPopupNotifGift()
	{
	}

	/// <summary>
	/// Builds race entry data with a start resolution of 100 and only the race infos set. It then
	/// clears any pending reconnection data and switches the state machine to StateEnterRace.
	/// </summary>
	public static void OnRaceLaunched(RaceLegInfos raceInfos)
    {
        EnterRaceData data = new EnterRaceData();
        data.StartData.Resolution = 100;
        data.RaceInfos = raceInfos;
        data.PartnerCode = null;
        data.CurrentBoatState = null;
        data.LegInfos = null;
        if (Singleton<ReconnectionManager>.Instance != null)
        {
            Singleton<ReconnectionManager>.Instance.Clear();
        }
        Game.Instance.FSM.ChangeState("StateEnterRace", data);
    }
}
