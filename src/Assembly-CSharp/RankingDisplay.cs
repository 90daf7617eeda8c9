/*
 * Shows the player's race rank in a singleton UI panel, or a countdown or a plain "Ranking" label
 * when there is no rank to show. Refresh looks up the current StateInGame and requests the
 * leaderboard rank; in reduced mode it skips the request. The callback stores the result through
 * SetRank, and UpdateDisplay then picks which labels to show. The first valid response may also
 * push a one-time rank-progress message. The refresh button fetches opponent boat states, at most
 * once per refresh_delay seconds, and moves their boats. sig and loca are set only in Refresh, so
 * the display methods do nothing until Refresh has found an in-game state.
 */
using System;
using System.Collections.Generic;
using DataModels;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

#region RankingDisplay
public class RankingDisplay : Singleton<RankingDisplay>
{
	#region Inspector fields
	[SerializeField]
	private Text m_rankingLabelValue;

	[SerializeField]
	private Text m_rankingLabelSuffix;

	[SerializeField]
	private GameObject m_rankingContainer;

	[SerializeField]
	private Text m_startCounterLabel;

	[SerializeField]
	private ButtonScaleOnMouse m_refreshButton;
	#endregion Inspector fields
	#region HideInInspector fields
	[HideInInspector]
	public int localRank = 0;
	#endregion HideInInspector fields
	#region Internal fields
	private StateInGame sig = null;
	private Localizator loca = null;

	/// <summary>
	/// Cleared after the first valid leaderboard response, whether or not a progress message was
	/// pushed.
	/// </summary>
	private bool showProgressOnce = true;

	private TimeCounter timeCounterBeforeStart;
	private long refresh_timer = 0;
	/// <summary>
	/// Used both as the refresh-button throttle and as the countdown threshold for "Imminent
	/// start". It is compared with server Unix timestamps, which this code treats as seconds (see
	/// the *1000 in _OnGetFleet).
	/// </summary>
	const long refresh_delay = 60;
	#endregion Internal fields
	#region MonoBehaviour implementation
	protected override void OnAwake()
	{
		base.OnAwake();

		m_rankingLabelValue.text = null;
		m_rankingLabelSuffix.text = null;
		this.localRank = 0;

		timeCounterBeforeStart = gameObject.GetOrAddComponent<TimeCounter>();
		// UpdateDisplay returns early until Refresh has set sig, so a localization load before
		// that has no effect.
		Localizator.OnLocalizationLoaded += UpdateDisplay;
	}
	#endregion MonoBehaviour implementation

	#region Public Methods
	public void Refresh()
	{
		sig = Game.Instance.FSM.CurrState as StateInGame;
		loca = Game.Instance.Localizator;

		if (null == sig)
			return;

		// In reduced mode no request is made, and the rank becomes 0, which shows the countdown or
		// the default label.
		if (null != Game.Instance.ReducedModeManager && Game.Instance.ReducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
		{
			_OnLeaderboardRetrieved(null);
			return;
		}

		Game.Instance.GameSparksManager.GetLeaderboardRank(_OnLeaderboardRetrieved,
												  new LeaderboardFilter(
														  sig.EnterRaceData.RaceId,
														  sig.EnterRaceData.LegNum,
														  LeaderboardPartition.world,
														  "0"),
												  null, null, true);

	}

	private void _OnLeaderboardRetrieved(ResponseGetLeaderboardRank response)
	{
		if (null == response || false == response.IsValid)
		{
			SetRank(0);
			return;
		}
		SetRank(response.me.rank);

		if (showProgressOnce)
		{
			Game game = Game.Instance;
			ReducedModeManager reducedModeManager = game != null ? game.ReducedModeManager : null;

			// The progress message is shown only in normal mode or when no ReducedModeManager
			// exists.
			if ((reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal))
			{
				ActionMessages am = Singleton<ActionMessages>.Instance;
				if (null != am)
				{
					StateInGame sig = game.FSM.CurrState as StateInGame;
					// Example: lastSeenRank 120, rankProgressThreshold 10, localRank 100 gives 110
					// > 100, so the message reports a gain of 20, provided lastSeenRankTS plus the
					// cooldown is already in the past.
					if (null != sig &&
						sig.EnterRaceData.CurrentBoatState.boatState.lastSeenRankTS.HasValue &&
						sig.EnterRaceData.CurrentBoatState.boatState.lastSeenRank.HasValue &&
						sig.EnterRaceData.CurrentBoatState.boatState.lastSeenRankTS.Value + Game.ServerSettings.rankProgressCooldown < TimeUtils.UnixTimeStampNowServer &&
						sig.EnterRaceData.CurrentBoatState.boatState.lastSeenRank.Value - Game.ServerSettings.rankProgressThreshold > localRank)
					{
						am.Push(
							string.Format(loca.GetLoc("vro.app.ranking.rankingProgress", string.Empty), Game.Instance.PlayersManager.Me.Name, sig.EnterRaceData.CurrentBoatState.boatState.lastSeenRank.Value - localRank),
							ActionMessage.Type.GoodNews,
							"RankingProgress"
						);
					}
				}
			}

			showProgressOnce = false;
		}
	}

	/// <summary>
	/// Updates labels according to the player's rank
	/// </summary>
	/// <param name="rank">Player's rank</param>
	public void SetRank(int rank)
	{
		this.localRank = rank;
		UpdateDisplay();
	}
	#endregion Public Methods

	#region Internal Methods
	/// <summary>
	/// Shows the rank container with a "-" placeholder and hides the start counter.
	/// </summary>
	private void _Reset()
	{
		if (null == this)
		{
			return;
		}

		// Should always display the rank in game, even before the race official starting time
		m_rankingContainer.SetActive(true);
		m_startCounterLabel.gameObject.SetActive(false);

		m_rankingLabelSuffix.text = null;
		m_rankingLabelValue.text = "-";
	}
	private void _ResetToDefault()
	{
		// null == this uses Unity's overloaded equality, so it also catches an already destroyed
		// component.
		if (null == this || null == sig) return;

		m_startCounterLabel.text = loca.GetLoc("vro.app.general.Ranking", "Ranking");
		m_rankingContainer.SetActive(false);
		m_startCounterLabel.gameObject.SetActive(true);
	}

	private void UpdateDisplay()
	{
		if (sig == null) return;
		long elapsedSinceStart = TimeUtils.UnixTimeStampNowServer - sig.EnterRaceData.StartDateTS;
		if (Game.Features.fleet_refresh && sig.EnterRaceData.CurrentBoatState.boatState.fullpack && sig.EnterRaceData.RaceInfos.state == StateInRace.racing && sig.EnterRaceData.RaceInfos.status == LegStatus.started)
		{
			m_refreshButton.gameObject.SetActive(true);
		}
		else
		{
			m_refreshButton.gameObject.SetActive(false);
		}
		// Should always display the rank in game, even before the race official starting time
		// 30sec tweaked to 1 hour - Will never get a value above 0 otherwise
		if (this.localRank <= 0 || (sig != null && sig.EnterRaceData.RaceInfos.raceType == RaceType.@record && (elapsedSinceStart < Constants.kHour)))
		{
			// No ranking in loading/leg test => show start counter
			// No start time => only this case, display start counter
			long timeUntilStartRace = sig.EnterRaceData.StartDateTS - TimeUtils.UnixTimeStampNowServer;

			// The clock and the leg status disagree here: either the start is still ahead but the
			// status is past started, or the start has passed but the status is not yet past
			// started. In both cases only the default label is shown.
			if ((timeUntilStartRace >= 0 && sig.EnterRaceData.RaceInfos.status > LegStatus.started)
				|| (timeUntilStartRace < 0 && sig.EnterRaceData.RaceInfos.status <= LegStatus.started))
			{
				_ResetToDefault();
				return;
			}

			if (timeUntilStartRace >= 0)
			{
				// Display countdown before start
				if (timeUntilStartRace < refresh_delay)
				{
					m_startCounterLabel.text = loca.GetLoc("vro.app.information.raceInfoImminentStart", "Imminent start");
				}
				else
				{
					Timer timerStart = new Timer(sig.EnterRaceData.StartDateTS)
					{
						targetText = this.m_startCounterLabel
					};

					// The handlers are cleared before they are added, so repeated UpdateDisplay
					// calls do not stack duplicate subscriptions.
					timeCounterBeforeStart.OnCounterUpdate = null;
					timeCounterBeforeStart.OnCounterUpdate += OnCounterUpdate;
					timeCounterBeforeStart.OnCounterEnd = null;
					timeCounterBeforeStart.OnCounterEnd += OnCounterEnd;

					// When the counter ends, OnCounterEnd calls UpdateDisplay again. By then the
					// time until start is negative, so a later branch is chosen.
					timeCounterBeforeStart.Go(timerStart);
				}
				m_rankingContainer.SetActive(false);
				m_startCounterLabel.gameObject.SetActive(true);
			}
			else
			{
				_ResetToDefault();
			}
		}
		else
		{
			VRStringUtils.FormatRank(this.localRank,
									 loca,
									 this.m_rankingLabelValue,
									 this.m_rankingLabelSuffix);
			if (null != this)
			{
				this.m_rankingContainer.SetActive(true);
				this.m_startCounterLabel.gameObject.SetActive(false);
			}
		}
	}

	private void OnCounterUpdate(long remainingTimeSeconds)
	{
		bool isRecord = sig.EnterRaceData.RaceInfos.raceType == RaceType.@record;
		// Record races use the key with a "Record" suffix and the "Open in" fallback text.
		string locid = isRecord ? "vro.app.information.raceInfoStartDate" + "Record" : "vro.app.information.raceInfoStartDate";
		this.m_startCounterLabel.text = string.Format(loca.GetLoc(locid, isRecord ? "Open in {0}" : "Start in {0}"), VRStringUtils.FormatDuration(remainingTimeSeconds, loca));
	}
	private void OnCounterEnd()
	{
		UpdateDisplay();
	}

	private void OnDestroy()
	{
		Localizator.OnLocalizationLoaded -= UpdateDisplay;
		CancelInvoke();
	}





	public void OnClickOnRefreshButton()
	{
		// Example: with refresh_timer at 1000, a press at 1060 is ignored and one at 1061 goes
		// through. Because the timer starts at 0, the first press always passes.
		if (TimeUtils.UnixTimeStampNowServer > refresh_timer + refresh_delay)
		{
			refresh_timer = TimeUtils.UnixTimeStampNowServer;
			var game = Game.Instance;

			var playerManager = game != null ? game.PlayersManager : null;
			if (playerManager != null)
			{
				List<string> players = new List<string>();
				for (var i = 0; i < playerManager.AllPlayers.Count; i++)
				{
					var pl = playerManager.AllPlayers[i];
					// Only opponents are requested, and boats whose status is "pilotBoat" are left
					// out.
					if (pl.PlayerType == PlayerType.Opponent && pl.Status != "pilotBoat")
						players.Add(pl.Id);
				}
				game.GameSparksManager.GetFleet(_OnGetFleet, sig.EnterRaceData.RaceId, sig.EnterRaceData.LegNum, players);
			}
			// The boat-state refresh runs whenever the throttle passes, even if no fleet request
			// was sent.
			if (Singleton<RefreshManager>.Instance != null)
				Singleton<RefreshManager>.Instance.CallBoatStateRefresh("RankingDisplay.RefreshButon(1)");
		}
	}

	private void _OnGetFleet(ResponseGetOpponents response)
	{
		var g = Game.Instance;
		var PlayerManager = g != null ? g.PlayersManager : null;
		if (PlayerManager != null && response != null && response.IsValid)
		{
			if (response.BoatStates != null)
			{
				PlayerBase pl;
				DataBoatState bs;
				for (int i = 0; i < response.BoatStates.Count; i++)
				{
					bs = response.BoatStates[i];
					if (bs == null) continue;
					// Entries without a user id cannot be matched to a player and are skipped; so
					// are ids that GetById does not resolve.
					if (string.IsNullOrEmpty(bs._id.user_id)) continue;
					pl = PlayerManager.GetById(bs._id.user_id);
					if (pl != null)
					{
						pl.BoatState = bs;
						pl.Coords = bs.pos.ToVector2();
						// The boat is repositioned from the new Coords right after they are copied
						// from the response position.
						sig.ResetBoatByUser(pl, false, 1.0f, false);

						// A point is appended only to a trajectory that already has points. It
						// takes y then x, with the current server time converted to milliseconds.
						if (pl.trajectoryPoints != null && pl.trajectoryPoints.Count > 0)
						{
							pl.trajectoryPoints.Add(new TrajectoryPoint(pl.Coords.y, pl.Coords.x, TimeUtils.UnixTimeStampNowServer * 1000, false));
							sig.UpdateBoatTrajectory(pl, false);
						}
					}
				}
			}
		}
	}
	#endregion
}
#endregion RankingDisplay
