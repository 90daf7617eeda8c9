/*
 * Drives entry into a race leg. Begin reuses a boat state already held for the same race and leg,
 * or loads cached leg infos from local storage and then requests a boat state from
 * GameSparksManager. That response decides the next step: fall back to the lobby, show the
 * enter-race screen or the challenge popup, switch to the viewer, or exit successfully. EnterLeg
 * and EnterChallenge lead through _OnLegEntered to a full boat state, which is stored with its leg
 * infos before a successful Exit. Every step reads and writes the shared m_raceData.
 */
using System;
using UnityEngine;
using Services.GameSparks;

public class StateEnterRace : StatePreRace
{
	public StateEnterRace() : base("StateEnterRace")
	{

	}

	override public void Begin(object arg = null)
	{
		base.Begin(arg);

		// base.Begin may leave m_hasBegun false, in which case nothing further runs.
		if (!m_hasBegun)
			return;

        // A stored boat state whose race id and leg number match the current ones is handled
        // directly, with no network request.
        if (
            m_raceData.CurrentBoatState != null
            && m_raceData.CurrentBoatState.boatState._id.race_id == m_raceData.RaceId
            && m_raceData.CurrentBoatState.boatState._id.leg_num == m_raceData.LegNum)
        {
            _OnGetBoatState(m_raceData.CurrentBoatState);
            return;
        }

        Game game = Game.Instance; ;
        GameSparksManager gsManager = game != null ? game.GameSparksManager : null;
        if (gsManager == null)
        {
            Exit(false, "[StateEnterRace] Could not find GameSparksManager");
            return;
        }

        int raceId = m_raceData.RaceId;
        int legNum = m_raceData.LegNum;

        // Load cached infos if any
        LegInfos cachedInfos = Game.Instance.LocalStorage.LoadObject<LegInfos>(m_raceData.LegInfosFilename);
		// Cached leg infos are kept only if their timestamp is not older than LastLegUpdateTS; for
		// example, cached 100 against a last update of 120 discards them.
		m_raceData.LegInfos = cachedInfos != null && cachedInfos.lastUpdateTS >= m_raceData.LastLegUpdateTS ? cachedInfos : null;
		Debug.LogFormat("[StateEnterRace] Should get leg infos : {0}".ColorTo("ffce00ff"), m_raceData.ShouldGetLegInfos);

        // Both error callbacks go to the same handler, which exits back to the lobby.
        gsManager.GetBoatState(
			_OnGetBoatState,
			raceId, legNum, m_raceData.ShouldGetLegInfos,
			_OnGetBoatStateError, _OnGetBoatStateError
		);
    }

    /// <summary>
    /// Properly exit the state
    /// </summary>
	override public void End()
	{
		base.End();
	}

    /// <summary>
    /// Used on error!
    /// </summary>
    /// <returns></returns>
    override public string FallbackState()
    {
        return "StateInLobby";
    }

    private void _OnGetBoatState (ResponseGetBoatState response)
	{
		m_raceData.CurrentBoatState = response;
		m_raceData.OnNewBoatState(response);

		// Cached data if needed
		if (m_raceData.CurrentBoatState != null && m_raceData.CurrentBoatState.leg == null && m_raceData.LegInfos != null)
		{
			// When the response carries no leg, the cached leg infos fill it in.
			m_raceData.CurrentBoatState.leg = m_raceData.LegInfos;
		}

		// Previous leg
		StateEnterRace thisState = FSM.CurrState as StateEnterRace;
		if (thisState.RaceInfos.status == LegStatus.ended)
		{
			if (!thisState.RaceInfos.hasPendingPayment)
			{
				// For an ended leg with no pending payment, the player falls back unless the
				// response shows they completed it. A record race needs a state of at least
				// finished and no waiting state without remaining attempts. A normal race needs a
				// state of at least ended.
				if (response == null ||
					response.boatState == null ||
					(thisState.RaceInfos.raceType == RaceType.record && ((int)response.boatState.state < (int) StateInRace.finished || (response.boatState.state == StateInRace.waiting && (thisState.RaceInfos.record == null || thisState.RaceInfos.record.attemptCounter <= 0))))
					|| (thisState.RaceInfos.raceType == RaceType.race && (int)response.boatState.state < (int) StateInRace.ended))
				{
					thisState.Fallback();
					return;
				}
			}

			// Clear recconection
			if(Singleton<ReconnectionManager>.Instance != null)
			{
				// After an ended leg has passed these checks, any reconnection data is dropped.
				Singleton<ReconnectionManager>.Instance.Clear();
			}
		}

		if (response == null)
		{
			if(Singleton<ReconnectionManager>.Instance != null)
			{
				Singleton<ReconnectionManager>.Instance.Clear();
			}

			// With no response at all, the start data is reset to defaults and the entry UI opens.
			m_raceData.StartData.FromDefault();

			_OpenEnterRace();
		}
		else
		{
			if (response.boatState == null)
			{
				if(Singleton<ReconnectionManager>.Instance != null)
				{
					Singleton<ReconnectionManager>.Instance.Clear();
				}

				m_raceData.StartData.FromDefault();
				// A response without a boat state still supplies the partner code used by the
				// entry UI.
				m_raceData.PartnerCode = response.partnerCode;

				_OpenEnterRace();
			}
			else
			{
				// An unset state marks the tutorial as seen and opens the viewer. Any other state
				// exits successfully, and the Exit override marks the tutorial as seen there too.
				if(response.boatState.state == StateInRace.unset)
				{
					_FlagTutorialAsSeen();
					ChangeState("StateInViewer", m_raceData);
				}
				else
				{
					Exit(true);
				}
			}
		}
	}

    private void _OnGetBoatStateError(ResponseGetBoatState response)
    {
        ExitAndSetAll(false, "[StateEnterRace] GetUserBoatState GS call error, going back to lobby state");
    }

    private void _OpenEnterRace()
    {
		// Challenge races use a popup instead of the enter-race screen.
		if(!m_raceData.RaceInfos.challenge)
		{
			if(EnterRaceScreen.Instance != null)
				EnterRaceScreen.Instance.Show(m_raceData);
		}
		else
		{
			LobbyPopupManager.Instance.OpenPopupByTag("PopupEnterChallenge", m_raceData);
		}        
    }

    public void EnterLeg(string partnerCode = null)
    {
		Game.Instance.SceneController.FadeIn();
        // An empty partner code is sent as null.
        Game.Instance.GameSparksManager.EnterLeg(_OnLegEntered, m_raceData.RaceInfos.raceId, m_raceData.RaceInfos.legNum, string.IsNullOrEmpty(partnerCode) ? null : partnerCode,
			_OnLegEnterFailed, _OnLegEnterFailed);
    }

	public void EnterChallenge()
	{
		// Passing null makes _OnLegEntered fetch the full boat state itself.
		_OnLegEntered(null);
	}

	public override void Exit(bool success, string errorLog = null, string overrideFallbackState = null)
	{
		// Only successful exits clear the per-leg tutorial flag.
		if (success)
			_FlagTutorialAsSeen();
		base.Exit(success, errorLog, overrideFallbackState);
	}

	private void _FlagTutorialAsSeen()
	{
		PlayerPrefs.SetInt(TutorialSlidesManager.GetPlayerPrefsKeyShouldShowTutorialPerLeg(m_raceData.RaceInfos.raceId, m_raceData.RaceInfos.legNum), 0);
		PlayerPrefs.Save();
	}

    private void _OnLegEntered(ResponseGetBoatState response)
    {
		Debug.LogFormat("_OnLegEntered response {0}: ".ColorTo("7a92ffff"), response);
        // Check the leg and the legInfos separatly
        if (this.m_raceData.ShouldGetLegInfos || response == null || !response.IsValid)
        {
            // The full state, including leg infos, is fetched when leg infos are needed or when
            // the entry response is missing or invalid.
            Game.Instance.GameSparksManager.GetBoatState(_OnFullBoatStateRetrieved, this.m_raceData.RaceInfos.raceId, this.m_raceData.RaceInfos.legNum, true, _OnFullBoatStateError, _OnFullBoatStateError);
        }
        else
        {
            _OnFullBoatStateRetrieved(response);
        }
    }

    private void _OnLegEnterFailed (ResponseGetBoatState response)
    {
		// The fade started in EnterLeg is undone before the error exit.
		Game.Instance.SceneController.FadeOut();

        string id = string.Empty;
        // Known error subtypes get readable text; any other subtype leaves the id empty.
        if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR101)
            id = "Unknown partner code";
        else if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR102)
            id = "Partner code already used";
        else if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR103)
            id = "Wrong email domain";

        Exit(false, string.Format("Can't enter leg : {0} : {1} ", id, response.ErrorMessage));
    }

    private void _OnFullBoatStateRetrieved(ResponseGetBoatState response)
    {
        // The response is flagged as freshly entered before it is stored.
        response.justEntered = true;
		m_raceData.CurrentBoatState = response;
        if (response.leg != null)
        {
			// Stamping the leg with LastLegUpdateTS lets the cached copy pass the freshness check
			// in Begin next time.
			response.leg.lastUpdateTS = m_raceData.LastLegUpdateTS;
            m_raceData.LegInfos = response.leg; // reassign to cache
        }

        Exit(true);
    }

    private void _OnFullBoatStateError(ResponseGetBoatState response)
    {
        Exit(false, "Can't load full boat state: " + response.ErrorMessage);
    }

}
