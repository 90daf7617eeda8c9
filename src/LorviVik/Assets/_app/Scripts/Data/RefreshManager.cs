/*
 * Advances the local player's boat from the last server-computed timestamp up to server time, one
 * step of at most a minute per loop pass. Each step replays queued heading and sail actions,
 * follows waypoints or timed programs through PredictionManager projections, and writes the result
 * back to the boat and the control managers. A boat state from the server, through
 * RefreshBoatState or the GameSparks refresh callback, reseeds CurrentTimestampS and the server*
 * fields that the steps then move forward. Requests to the server are throttled by
 * m_isBoatStateRefreshCalled, which a delayed Invoke clears after the cooldown. Each pass ends
 * with Refresh and _OnDone, which redraw wind, navigation and end-of-race UI.
 */
using System;
using UnityEngine;
using Services.GameSparks;
using System.Collections.Generic;
using Utils;

public class RefreshManager : Singleton<RefreshManager> {

	/// <summary>
	/// One second expressed in hours. _Update stops chaining waypoints once the leftover time of a
	/// step drops to this or below.
	/// </summary>
	private const float OneSecondInHours = 0.00027777778f; //1f / 3600f;

	//=============================================
	// EXPOSED MEMBERS
	//=============================================
	#region Exposed

	[SerializeField]
	private WindsListElement m_windsListTimeDisplay;

	[SerializeField]
	private WaypointsDisplay m_wpDisplay;

	[SerializeField]
	private MapDisplayGrid m_grid;

	[SerializeField]
	private SailControlManager scm;

	[SerializeField]
	private HeadingControlManager hcm;

	[SerializeField]
	private StealthControlManager stcm;

	[SerializeField]
	private WaypointsControlManager wpcm;

	[SerializeField]
	private ProgramControlManager pcm;

	[HideInInspector]
	public long lastServerRefreshTS;

	[SerializeField]
	float m_refreshBoatStateCooldownS = 55;
	#endregion

	//=============================================
	// PROPERTIES
	//=============================================
	#region Properties

	/// <summary>
	/// Gets the current timestamp in seconds of last bslocalcomputation.
	/// </summary>
	/// <value>The current timestamp in seconds.</value>
	public long CurrentTimestampS { get; private set; }

	/// <summary>
	/// Gets the min Timestamp of the calculation when race started.
	/// </summary>
	/// <value>The current or start date timestamp s.</value>
	public long CurrentOrStartDateTimestampS {
		// Returns the later of CurrentTimestampS and race start plus 60 s. For example, with start
		// 1000 and current 900 it returns 1060. Without a current FSM state it returns
		// CurrentTimestampS.
		get {
			long minBoatCalcTS = Singleton<RefreshManager>.Instance.CurrentTimestampS;
			Game game = Game.Instance;
			FSM fsm = game != null ? game.FSM : null;
			State state = fsm != null ? fsm.CurrState : null;
			long startTS = state != null ? state.RaceInfos.StartDateTS + 60 : minBoatCalcTS;
			return startTS > minBoatCalcTS ? startTS : minBoatCalcTS;
		}
	}

	#endregion

	//=============================================
	// PUBLIC METHODS
	//=============================================
	#region Public Methods

	protected override void OnAwake()
	{

		// An unassigned grid is looked up by the "MapDisplay" tag, and stays null if no such
		// object exists.
		if(m_grid == null)
		{
			GameObject mapObj = GameObject.FindWithTag("MapDisplay");
			m_grid = mapObj != null ? mapObj.GetComponent<MapDisplayGrid>() : null;
		}

		m_isBoatProcessingArrival = false;
		CurrentTimestampS = 0;
		// Starting with the flag set blocks CallBoatStateRefresh until the Invoke below clears it
		// after the cooldown.
		m_isBoatStateRefreshCalled = true;

		Invoke("_CanRefreshBoatState", m_refreshBoatStateCooldownS);

		// The catch-up loop in Update stays off until RefreshBoatState receives a first boat state
		// and sets this to true.
		isInitialized = false;

		_OnDone();
	}

	void OnDisable()
	{
		// Drops any pending _CanRefreshBoatState call, so the refresh flag is not cleared while
		// the component is disabled.
		CancelInvoke();
	}

	void Update()
	{
		// Every link of this chain is needed by the step code below. If any is missing, or the
		// game is not in StateInGame, the boat does not move this frame.
		if (Game.Instance == null || Game.Instance.PlayersManager == null || Game.Instance.PlayersManager.Me == null
		                                          || Game.Instance.PlayersManager.Me.BoatState == null
		                                          || Game.Instance.FSM == null
		                                          || Game.Instance.FSM.CurrState == null
		                                          || !(Game.Instance.FSM.CurrState is StateInGame)
		                                          || Game.Instance.VPPDataManager == null
		                                          || Game.Instance.VPPDataManager.BoatPolar == null)
		{
			return;
		}

		PlayerMe me = Game.Instance.PlayersManager.Me;
		StateInGame si = (Game.Instance.FSM.CurrState as StateInGame);
		// The server's action list for the current boat state. Each step rescans it and applies
		// every action due at or before the step's start time.
		List<BoatAction> actions = si.EnterRaceData.CurrentBoatState.actions;

		BoatPolar polar = Game.Instance.VPPDataManager.BoatPolar;

		// Cleared each frame so Refresh runs only when at least one step moved the simulated time
		// forward.
		hasBeenUpdated = false;

		ReducedModeManager rmm = Game.Instance.ReducedModeManager;
		bool isReduced = rmm != null ? rmm.CurrentMode == ReducedModeManager.Mode.Reduced : false;

		if (!isReduced)
		{
			// Outside reduced mode this counter accumulates frame time and drops by 60 once it has
			// passed 60 seconds.
			if (counterTimeOpponent <= 60)
				counterTimeOpponent += Time.deltaTime;
			else
				counterTimeOpponent -= 60 ;
		}


		// Each pass simulates one step and advances CurrentTimestampS, until it reaches server
		// time. A zero timestamp means no server boat state has been applied yet.
		while ( isInitialized
				&& CurrentTimestampS > 0 && CurrentTimestampS < TimeUtils.UnixTimeStampNowServer)
		{
			// A step runs to the next whole server minute and is capped at 60 s when the gap is
			// under 10000 s. For example, current 1000 with the minute ceiling at 1120 gives 120,
			// capped to 60. Gaps of 10000 s or more are taken as one step.
			long refreshTimeS = TimeUtils.UnixTimeStampNowMinuteCeil - CurrentTimestampS;

			if(refreshTimeS < 10000)
			{
				refreshTimeS = refreshTimeS > 60 ? 60 : refreshTimeS;
			}
			else if(refreshTimeS <= 0)
			{
				refreshTimeS = 1;
			}

			bool gybing = false, tacking = false, sailChange = false;

			if(actions != null)
			{
				for (int i = 0; i < actions.Count; i++)
				{
					if (actions[i].TimestampS <= CurrentTimestampS)
					{
						if (actions[i].type == BoatActionType.heading)
						{
							// A negative product means the new TWA is on the other side of the
							// wind from the last one. For example, serverTWA 45 with an action of
							// -50 gives a negative product, and since |-50| < 90 it is a tack. The
							// end time is the action time plus the winch option's pro timer or the
							// standard timer.
							if(actions[i].value * serverTWA < 0)
							{
								if(Mathf.Abs(actions[i].value) < 90)
								{
									me.BoatState.tsEndOfTack = actions[i].TimestampS
										+ (me.HasOption(BoatOptionType.winch) ?  polar.winch.tack.proTimerSec : polar.winch.tack.stdTimerSec);
								}
								else
								{
									me.BoatState.tsEndOfGybe = actions[i].TimestampS
										+ (me.HasOption(BoatOptionType.winch) ?  polar.winch.gybe.proTimerSec : polar.winch.gybe.stdTimerSec);
								}
							}

							// The next heading action compares against this value. The heading
							// itself is taken from the heading control, not from the action.
							serverTWA = actions[i].value;
							serverAutoTWA = actions[i].autoTwa.GetValueOrDefault();
							serverHeading = hcm.Heading;
						}
						else if (actions[i].type == BoatActionType.sail)
						{
							// An action value of 10 is replaced in the shared action list by the
							// control's non-auto sail id before the comparison below.
							if ((int)actions[i].value == 10)
								actions[i].value = (int)scm.SailIdNoAuto;

							// The sail-change timer starts only when the sail really differs from
							// the one last applied. Replaying the same action again in later steps
							// does nothing.
							if ((int)actions[i].value != (int)serverSail)
							{
								serverSail = (Constants.SailsId)(int)actions[i].value;

								me.BoatState.tsEndOfSailChange = actions[i].TimestampS
									+ (me.HasOption(BoatOptionType.winch) ?  polar.winch.sailChange.proTimerSec :  polar.winch.sailChange.stdTimerSec);
							}
						}
					}
				}
			}

			// A maneuver still running at step start sets its flag, and the step is shortened to
			// end exactly when the maneuver does. For example, current 1000, step 60 and
			// tsEndOfGybe 1020 give a 20 s step. The tack and sail checks below can shorten it
			// further.
			if(me.BoatState.tsEndOfGybe != null && me.BoatState.tsEndOfGybe > CurrentTimestampS)
			{
				gybing = true;
				if(me.BoatState.tsEndOfGybe < CurrentTimestampS + refreshTimeS)
					refreshTimeS = (long)me.BoatState.tsEndOfGybe - CurrentTimestampS;
			}

			if(me.BoatState.tsEndOfTack != null && me.BoatState.tsEndOfTack > CurrentTimestampS)
			{
				tacking = true;
				if(me.BoatState.tsEndOfTack < CurrentTimestampS + refreshTimeS)
					refreshTimeS = (long)me.BoatState.tsEndOfTack - CurrentTimestampS;
			}

			if(me.BoatState.tsEndOfSailChange != null && me.BoatState.tsEndOfSailChange > CurrentTimestampS)
			{
				sailChange = true;
				if(me.BoatState.tsEndOfSailChange < CurrentTimestampS + refreshTimeS)
					refreshTimeS = (long)me.BoatState.tsEndOfSailChange - CurrentTimestampS;
			}

			// _Update works in hours. For example, a 60 s step is passed as 60/3600 ≈ 0.0167.
			_Update(refreshTimeS / 3600f, gybing, tacking, sailChange);

			CurrentTimestampS += refreshTimeS;
			hasBeenUpdated = true;

			Debug.Log("Updated player boat position for " + refreshTimeS + " seconds");
		}

		// The controls and UI are refreshed once per frame, after all steps, not after each step.
		if (hasBeenUpdated)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Moves every racing opponent other than the pilot boat by a wind projection over
	/// refreshTimeHours. On each call it also asks the server for the exact state of one opponent,
	/// chosen round-robin by indexRefreshOpponent. Returns early in reduced mode or before the
	/// local boat is racing.
	/// </summary>
	private void _OpponentUpdate(float refreshTimeHours)
	{

		Game game = Game.Instance;
		if (game == null || game.PlayerManager == null || game.PlayerManager.Me == null
			|| game.PlayersManager.Me.BoatState == null
			|| game.PlayersManager.Me.BoatState.state < StateInRace.racing
			|| game.FSM == null || game.FSM.CurrState == null || !(game.FSM.CurrState is StateInGame)
			|| game.PredictionManager == null || game.WindsManager == null)
		{
			return;
		}

		ReducedModeManager rmm = game.ReducedModeManager;
		if ((rmm != null ? rmm.CurrentMode == ReducedModeManager.Mode.Reduced : false))
		{
			return;
		}

		PlayerMe me = game.PlayersManager.Me;
		StateInGame state = game.FSM.CurrState as StateInGame;
		PredictionManager pm = game.PredictionManager;
		IWindManager wm = game.WindsManager;

		// The pilot boat and the local player are skipped. The check and wrap run twice, so two
		// such entries in a row are both passed over and the index stays inside AllPlayers.
		if (game.PlayersManager.AllPlayers[indexRefreshOpponent].Id == "pilotBoat" || game.PlayersManager.AllPlayers[indexRefreshOpponent] == me)
		{
			indexRefreshOpponent ++;
		}

		if (indexRefreshOpponent >= game.PlayersManager.AllPlayers.Count)
		{
			indexRefreshOpponent = 0;
		}

		if (game.PlayersManager.AllPlayers[indexRefreshOpponent].Id == "pilotBoat" || game.PlayersManager.AllPlayers[indexRefreshOpponent] == me)
		{
			indexRefreshOpponent ++;
		}

		if (indexRefreshOpponent >= game.PlayersManager.AllPlayers.Count)
		{
			indexRefreshOpponent = 0;
		}


		foreach (PlayerBase player in game.PlayersManager.AllPlayers)
		{
			if (player.PlayerType == PlayerType.Opponent && player.Id != "pilotBoat" && player.State == StateInRace.racing)
			{
				// The opponent is projected with no auto TWA and a NaN TWA, starting from its
				// current coords, heading and sail.
				PredictionPositionHelper pph = pm.GetOpponentProjectionPosition(player.Coords, player.Heading,
												refreshTimeHours, 0f, 1, wm.StartDeltaHours, player.SailId, false, float.NaN);
				player.Coords = pph.Position;
				player.Heading = pph.NextHeading;

				if (player.trajectoryPoints != null && player.trajectoryPoints.Count > 0)
				{
					// A trajectory point is added only after a move of more than 0.001 in
					// coordinate units and once a timestamp exists. The point's timestamp is
					// CurrentTimestampS × 1000, and y is passed before x.
					if (Vector2.Distance(player.trajectoryPoints[player.trajectoryPoints.Count - 1].Coords,player.Coords) > 0.001 && CurrentTimestampS > 0)
						player.trajectoryPoints.Add(new TrajectoryPoint(player.Coords.y, player.Coords.x, CurrentTimestampS * 1000, false, 0));
				}


				if (game.PlayersManager.AllPlayers[indexRefreshOpponent].Id == player.Id)
				{
					// The server reply comes back asynchronously. When it holds a boat state, it
					// overwrites the projected coords (lon into x, lat into y), heading and sail,
					// and clears that opponent's trajectory.
					Game.Instance.GameSparksManager.GetOpponentState((ResponseGetOpponentState response) =>
						{
							if (response != null && response.BoatStates != null && response.BoatStates.Count > 0)
							{
								player.Coords = new Vector2((float)response.BoatStates[0].pos.lon, (float)response.BoatStates[0].pos.lat);
								player.Heading = (float)response.BoatStates[0].heading;
								player.SailId = (Constants.SailsId)response.BoatStates[0].sail;
								state.ForceBoatTrajectoryClear(player);
							}
						}, player.Id, state.RaceInfos.raceId, state.RaceInfos.legNum);
				}
				
			}
		}

		// Moves the round-robin on, so the next call polls a different opponent.
		indexRefreshOpponent++;

		if (indexRefreshOpponent >= game.PlayersManager.AllPlayers.Count)
		{
			indexRefreshOpponent = 0;
		}

		if (state != null)
		{
			if (rmm != null ? rmm.CurrentMode != ReducedModeManager.Mode.Reduced : true)
			{
				foreach (PlayerBase player in game.PlayersManager.AllPlayers)
				{
					// Every non-pilot opponent that is not flagged IsNear is redrawn through
					// ResetBoatByUser.
					if (player.Id != "pilotBoat" && player != game.PlayersManager.Me && !player.IsNear)
					{
						state.ResetBoatByUser(player, false);
					}
				}
			}
		}
		
		StateInGame state2 = Game.Instance.FSM.CurrState as StateInGame;
		if(state2 != null)
		{
			RaceCourseDisplayManager _rcdm = state2.RaceCourseDisplayManager;
			_rcdm.Update();
		}
		

		Debug.Log("Updated opponents boats");
	}

	/// <summary>
	/// Refreshes the program, sail and waypoint lists, redraws the local boat, updates the winds
	/// time label, then runs _OnDone. It needs a game with a local player, otherwise it returns.
	/// </summary>
	public void Refresh()
	{
		Game game = Game.Instance;
		if (game == null || game.PlayerManager == null || game.PlayerManager.Me == null)
		{
			return;
		}

		ProgramControlListManager pclm = Singleton<ProgramControlListManager>.Instance;
		if (pclm != null)
		{
			pclm.Refresh();
		}

		SailsListControlManager slcm = Singleton<SailsListControlManager>.Instance;
		if (slcm != null)
		{
			slcm.Refresh();
		}

		WaypointsControlListManager wclm = Singleton<WaypointsControlListManager>.Instance;
		if (wclm != null)
		{
			wclm.Refresh();
		}

		FSM fsm = game.FSM;
		StateInGame state = fsm != null ? fsm.CurrState as StateInGame : null;
		if(state != null)
		{
			state.ResetBoatByUser(game.PlayersManager.Me, false);
		}

		if (m_windsListTimeDisplay != null)
		{
			m_windsListTimeDisplay.UpdateLabel(false);
		}

		_OnDone();
	}

	/// <summary>
	/// Called by name through Invoke after the cooldown, so its name must match the strings passed
	/// to Invoke.
	/// </summary>
	private void _CanRefreshBoatState()
	{
		m_isBoatStateRefreshCalled = false;
	}

	/// <summary>
	/// Asks the server for the boat state, at most once per cooldown. The flag is set before the
	/// request and cleared only by _CanRefreshBoatState. The stackTrace string travels with the
	/// request, and the response arrives in _OnBoatStateRefreshed.
	/// </summary>
	public void CallBoatStateRefresh(string stackTrace)
	{
		if(m_isBoatStateRefreshCalled)
		{
			return;
		}

		Debug.Log("Calling for BoatState refresh".ColorTo("7a92ffff"));
        
		m_isBoatStateRefreshCalled = true;

		if(Game.Instance != null 
            && Game.Instance.GameSparksManager != null 
            && Game.Instance.FSM != null
            && Game.Instance.FSM.CurrState != null
            && Game.Instance.FSM.CurrState is StateInGame)
		{
			StateInGame inGame = (Game.Instance.FSM.CurrState as StateInGame);
			if(inGame != null && inGame.EnterRaceData != null)
			{
				Game.Instance.GameSparksManager.RefreshBoatState(stackTrace, _OnBoatStateRefreshed,
					inGame.EnterRaceData.RaceId, inGame.EnterRaceData.LegNum, true);
			}
		}
	}

	#endregion

	//=============================================
	// PRIVATE METHODS
	//=============================================
	#region Private Methods

	private void _Update(float refreshTimeHours, bool gybing, bool tacking, bool sailChange)
	{
		// Runs one simulation step of refreshTimeHours for the local boat. It returns without
		// moving the boat unless the game is in a race state with a player boat at least racing,
		// and also stops on missing leg info, an ended leg or an aground boat.
		Game game = Game.Instance;
		if (game == null || game.PlayerManager == null || game.PlayerManager.Me == null
			|| game.PlayersManager.Me.BoatState == null
			|| game.PlayersManager.Me.BoatState.state < StateInRace.racing
			|| game.FSM == null || game.FSM.CurrState == null || !(game.FSM.CurrState is StateInGame)
			|| game.PredictionManager == null || (game.WindsManager == null && Game.Instance.VPPDataManager != null && Game.Instance.VPPDataManager.BoatPolar != null))
		{
			return;
		}

		PlayerMe me = game.PlayersManager.Me;
		StateInGame state = game.FSM.CurrState as StateInGame;
		BoatPolar polar = Game.Instance.VPPDataManager.BoatPolar;

		LegInfos legInfos = state.EnterRaceData.LegInfos;
		if (legInfos == null
		    || state.EnterRaceData.RaceInfos.status == LegStatus.ended)
		{
			return;
		}

		if(me.BoatState.aground)
		{
			return;
		}

		// Watchdog: with lastServerRefreshTS 1000 and server time 1301 the gap exceeds 300 s, so a
		// refresh is requested. The request is still subject to the cooldown throttle.
		if(lastServerRefreshTS  > 0
            && (lastServerRefreshTS + 300 < TimeUtils.UnixTimeStampNowServer)
			&& me.State != StateInRace.arrived)
		{
			Debug.LogWarning("RefreshManager: Manually calling BoatStateRefresh as its been more than 5 minutes without a boatState refresh from server");
			CallBoatStateRefresh("_RefreshManager._Update(1)");
		}

		// Arrived boats are held at the leg's end point and heading instead of being projected.
		if (me.State >= StateInRace.arrived)
		{
			me.Coords = legInfos.end.Coords;
			me.Heading = legInfos.end.heading;
		}
		else
		{
			PredictionManager pm = game.PredictionManager;
			IWindManager wm = game.WindsManager;
            
			float heading = serverHeading;
			bool autoTwa = serverAutoTWA;
			// The projection starts from the server values carried forward by earlier steps. TWA
			// is NaN when auto TWA is off.
			float twa = (autoTwa ? serverTWA : float.NaN);
			Vector2 srcPos;
			Constants.SailsId sailId = serverSail;
			PredictionPositionHelper pph;
			ProgData? firstProg;

			// Sail ids of 10 or more are auto sails. The best sail is recomputed, and 10 is added
			// back if auto sails will still be active at the end of this step. A change starts the
			// sail-change timer, measured from the step's end.
			if ((int)serverSail >= 10)
			{
				Constants.SailsId bestSail =  scm.GetBestSail(true, 0f, me.Coords.y, me.Coords.x, heading);
				if(me.WillAutoSailsBeActivated(CurrentTimestampS + (long)(refreshTimeHours * 3600)))
				{
					bestSail += 10;
				}

				if (bestSail != serverSail)
				{
					serverSail = bestSail;

					me.BoatState.tsEndOfSailChange = CurrentTimestampS + (long)(refreshTimeHours * 3600)
						+ (me.HasOption(BoatOptionType.winch) ?  polar.winch.sailChange.proTimerSec :  polar.winch.sailChange.stdTimerSec);

					sailChange = true;
				}
			}

			// The +10 auto offset is stripped for the projection. For example, 13 becomes 3.
			sailId = (Constants.SailsId)((int)serverSail > 10 ? (int)serverSail-10 : (int)serverSail);

			// Waypoint mode takes priority over programs. The heading is the great-circle bearing
			// from the boat to the first waypoint.
			Vector2? WpCoords = wpcm.FirstWaypoint;
			if (WpCoords != null)
			{
				Vector2 wpCoords = (Vector2)WpCoords;
				srcPos = me.Coords;

				float wpDistWhole = SphericalTrigo.GetDistOrthoMiles(srcPos, wpCoords);
				heading = SailUtils.GetAngleOrthoDegrees(srcPos, wpCoords);

				pph = pm.GetPlayerProjectionPosition(me.Coords, heading, refreshTimeHours, 0f, 1, wm.StartDeltaHours, sailId, false, float.NaN

					, tacking, gybing, sailChange);


				if(pph == null)
				{
					return;
				}

				// Distance covered in this step is measured as a rhumb line, while the distance to
				// the waypoint above is great-circle.
				float dist = SailUtils.GetDistLoxoMiles(me.Coords, pph.Position);
				sailId = pph.NextSail;

				// If the step reached or passed the waypoint, the waypoint is consumed and the
				// leftover time is spent sailing from it toward the next one. This repeats until
				// there is no waypoint left, the leftover time is too small, or a stop condition
				// is met.
				if (dist > 0f && dist >= wpDistWhole)
				{
					int count = 1;
                    
					while (true)
					{
						wpcm.OnFirstConsumed();

						WpCoords = wpcm.FirstWaypoint;
						if (WpCoords == null)
						{
							break;
						}

						srcPos = wpCoords;
						wpCoords = (Vector2)WpCoords;
						heading = SailUtils.GetAngleOrthoDegrees(srcPos, wpCoords);

						// Share of the step left after reaching the waypoint. For example, dist 2
						// mi, waypoint 1.5 mi and a 60 s step give (1 - 0.75) × 60 = 15 s.
						float timeGainHours = (1f - wpDistWhole / dist) * refreshTimeHours;

						if (timeGainHours <= OneSecondInHours) // if lower than 1 second
						{
							break;
						}

						wpDistWhole = SphericalTrigo.GetDistOrthoMiles(srcPos, wpCoords);

						pph = pm.GetPlayerProjectionPosition(srcPos, heading, timeGainHours, 0f, 1, wm.StartDeltaHours, sailId, false, float.NaN

							, tacking, gybing, sailChange);

						if(pph == null)
						{
							return;
						}

						dist = SailUtils.GetDistLoxoMiles(srcPos, pph.Position);
						sailId = pph.NextSail;

						// Check validated checkpoints
						if (legInfos.end.radius > 0 ? me.HasValidatedAllCheckpoints && SphericalTrigo.GetDistOrthoMiles(pph.Position, legInfos.end.Coords) <= legInfos.end.radius : state.FinishAsALine_GetIsArrived(pph.Position))
						{
							_ProcessArrival("_RefreshManager._Update(2)");
							break;
						}
						// Check checkpoints index
						if (state.GetNextCheckpointGroup(pph.Position) > state.GetNextCheckpointGroup(srcPos))
						{
							CallBoatStateRefresh("_RefreshManager._Update(3)");
							break;
						}

						// Chaining ends once a leg is not overshot, or after more than 1000 passes
						// as a hard limit.
						if (dist <= wpDistWhole || count > 1000)
						{
							break;
						}

						count += 1;
					}

					// The boat takes the last projected position and the bearing of the last leg.
					me.Coords = pph.Position;
					me.Heading = heading;

				}
				else
				{
					// Check validated checkpoints
					if (legInfos.end.radius > 0 ? me.HasValidatedAllCheckpoints && SphericalTrigo.GetDistOrthoMiles(pph.Position, legInfos.end.Coords) <= legInfos.end.radius : state.FinishAsALine_GetIsArrived(pph.Position))
					{
						_ProcessArrival("_RefreshManager._Update(4)");
					}
					// Check checkpoints index
					else if (state.GetNextCheckpointGroup(pph.Position) > state.GetNextCheckpointGroup(srcPos))
					{
						CallBoatStateRefresh("_RefreshManager._Update(5)");
					}

					me.Coords = pph.Position;
					me.Heading = heading;

				}



				// Stored in both places so the next step starts from this heading and the heading
				// control shows it.
				serverHeading = heading;
				hcm.SetHeading(heading);

				m_wpDisplay.Refresh();

				// The TWA from the heading control is compared against the last server TWA. A
				// change of side starts a tack (|TWA| < 90) or gybe timer measured from
				// CurrentTimestampS, which the next Update step reads from BoatState.
				if (hcm.Twa * serverTWA < 0 )
				{
					if(Mathf.Abs(hcm.Twa) < 90)
					{
						me.BoatState.tsEndOfTack = CurrentTimestampS +
							(me.HasOption(BoatOptionType.winch) ?  polar.winch.tack.proTimerSec : polar.winch.tack.stdTimerSec);
						tacking = true;
					}
					else
					{
						me.BoatState.tsEndOfGybe = CurrentTimestampS +
							(me.HasOption(BoatOptionType.winch) ?  polar.winch.gybe.proTimerSec : polar.winch.gybe.stdTimerSec);
						gybing = true;
					}

				}

				serverTWA = hcm.Twa;
			}
			else
			{
				// Program mode: the first queued program is applied only once its timestamp is at
				// or before the current step, and it is then consumed.
				firstProg = pcm.FirstProg;
                
				if (firstProg != null)
				{
					ProgData prog = firstProg.Value;

					if (prog.TimeStamp <= CurrentTimestampS)
					{
						// An auto-TWA program keeps the carried-over heading unless the program
						// gives a heading that is not NaN.
						if (prog.AutoTwa)
						{
							autoTwa = true;
							twa = prog.Twa;

							if (!float.IsNaN(prog.Heading))
							{
								heading = prog.Heading;
							}
						}
						else
						{
							autoTwa = false;
							heading = prog.Heading;
							twa = float.NaN;
						}

						pcm.OnFirstConsumed();

						serverHeading = heading;
						hcm.SetHeading(heading);
						hcm.SetAutoTwa(autoTwa);

						if ( hcm.Twa * serverTWA < 0)
						{
							if(Mathf.Abs(hcm.Twa) < 90)
							{
								me.BoatState.tsEndOfTack = CurrentTimestampS +
									(me.HasOption(BoatOptionType.winch) ?  polar.winch.tack.proTimerSec : polar.winch.tack.stdTimerSec);
								tacking = true;
							}
							else
							{
								me.BoatState.tsEndOfGybe = CurrentTimestampS +
									(me.HasOption(BoatOptionType.winch) ?  polar.winch.gybe.proTimerSec : polar.winch.gybe.stdTimerSec);
								gybing = true;
							}
						}

						// In auto mode the program's TWA becomes the reference for the next
						// side-change check. Otherwise the heading control's TWA does.
						serverTWA = (autoTwa ? twa : hcm.Twa);
					}
				}

				pph = pm.GetPlayerProjectionPosition(me.Coords, heading, refreshTimeHours, 0f, 1, wm.StartDeltaHours, sailId, autoTwa, twa

					, tacking, gybing, sailChange);

				if(pph == null)
				{
					return;
				}


				if (legInfos.end.radius > 0 ? me.HasValidatedAllCheckpoints && SphericalTrigo.GetDistOrthoMiles(pph.Position, legInfos.end.Coords) < legInfos.end.radius : state.FinishAsALine_GetIsArrived(pph.Position))
				{
					_ProcessArrival("_RefreshManager._Update(6)");
				}
				else if (state.GetNextCheckpointGroup(pph.Position) > state.GetNextCheckpointGroup(me.Coords))
				{
					CallBoatStateRefresh("_RefreshManager._Update(7)");
				}

				me.Coords = pph.Position;
				sailId = pph.NextSail;
			}

			// When the next program is due exactly now, its heading is shown on the boat even
			// though it is applied only in the next step.
			firstProg = pcm.FirstProg;
			if (firstProg != null)
			{
				ProgData prog = firstProg.Value;

				if(prog.TimeStamp == CurrentTimestampS)
				{
					me.Heading = prog.Heading;
				}
			}

			// The controls are re-anchored at the new position so their previews start from it.
			hcm.SetupCoords(me.Coords);
			pcm.SetupCoords(me.Coords);

			// The sail control gets sailId + 10 while auto sails stay active past this step.
			// Otherwise an auto id above 10 on the control is reset to the plain sail.
			if(me.WillAutoSailsBeActivated(CurrentTimestampS + (long)(refreshTimeHours * 3600)))
			{
				scm.Setup(-1, "_RefreshManager._Update(8)", me.Coords, (Constants.SailsId)((int)sailId + 10));
			}
			else if ((int)scm.SailId > 10)
			{
				scm.Setup(-1, "_RefreshManager._Update(9)", me.Coords, sailId);
			}

			wpcm.SetupCoords(me.Coords);

			serverAutoTWA = autoTwa;
		}
	}

	/// <summary>
	/// Handles the server's boat-state reply. The cooldown restarts first, even for null or invalid
	/// replies. Controls the user has not edited (IsDirty false) are rebuilt from the reply's
	/// actions when the server data is newer than their own action, and then the boat state is
	/// applied through RefreshBoatState.
	/// </summary>
	private void _OnBoatStateRefreshed(ResponseRefreshBoatState response)
	{
		CancelInvoke();
		Invoke("_CanRefreshBoatState", m_refreshBoatStateCooldownS);

		if(response == null || !response.IsValid)
		{
			return;
		}

		Game game = Game.Instance;
		PlayersManager pm = game != null ? game.PlayersManager : null;
		PlayerMe me = pm != null ? pm.Me : null;

		if (me == null)
		{
			return;
		}

		me.ClearTempData();

		FSM fsm = game != null ? game.FSM : null;
		StateInGame state = fsm != null ? fsm.CurrState as StateInGame : null;
		if (state == null)
		{
			return;
		}

		if(response.actions != null && response.actions.Count > 0)
		{
			if (!hcm.IsDirty)
			{
				BoatAction ba = BoatAction.GetBoatAction(response.actions, BoatActionType.heading);

				// The server heading is applied when the reply has no boat state, or when the
				// action's ts is newer than the heading control's action. Actions with a NaN value
				// are ignored.
				if (ba != null && (response.boatState == null || ba.ts > hcm.BoatAction.ts))
				{
					if (!float.IsNaN(ba.value))
					{
						bool autoTwa = ba.autoTwa != null ? (bool)ba.autoTwa : false;
						hcm.Setup(ba.value, autoTwa, response.boatState != null ? response.boatState.pos.ToVector2() : me.Coords, autoTwa);
					}
				}
			}

			if (!scm.IsDirty)
			{
				if (response.boatState == null || response.boatState.lastCalcDate == 0 || scm.BoatAction.ts == 0 || response.boatState.lastCalcDate > scm.BoatAction.TimestampS)
				{
					// The server gives the auto-sail end in milliseconds. Dividing by 1000
					// converts it to seconds for GetSailBoatAction.
					long? tsEnd = response.boatState != null && response.boatState.tsEndOfAutoSail != null ? (response.boatState.tsEndOfAutoSail ) / 1000 :  null;

					long raceStartTS = state.EnterRaceData.StartDateTS;
					long? autoSailEndTimestamp;

					BoatAction ba = BoatAction.GetSailBoatAction(response.actions, raceStartTS, tsEnd, out autoSailEndTimestamp);

					if (ba != null && !float.IsNaN(ba.value))
					{
						Constants.SailsId sailId = (Constants.SailsId)((int)ba.value);
						if(!scm.IsSailValid(sailId))
						{
							// An invalid sail id is logged and replaced with 1. In that case the
							// sail control is not set up in this branch.
							int result = 1;
							Debug.LogErrorFormat("Received wrong sail id ({0}), setting to {1}".ColorTo("ff4000ff"), ((int)sailId).ToString(), result.ToString());
							sailId = (Constants.SailsId)result;
						}
						else
						{
							if ((int)sailId >= 10)
							{
								me.AutoSailEndTimestampS = autoSailEndTimestamp;

								if (me.AutoSailEndTimestampS == null)
								{
									// With no server end time, the auto-sail end is the later of
									// race start and server now, plus max(qty,1) ×
									// autoSailDurationInHour hours. For example, now 5000, qty 2
									// and 1 h give 5000 + 7200 = 12200.
									me.AutoSailEndTimestampS = (long)((raceStartTS > TimeUtils.UnixTimeStampNowServer ? raceStartTS : TimeUtils.UnixTimeStampNowServer)
									                                  + TimeUtils.HoursToSeconds(Mathf.Max(ba.qty, 1) * Game.ServerSettings.autoSailDurationInHour));
								}
								else
								{
									// With an existing end time, qty × autoSailDurationInHour
									// hours are added to it.
									me.AutoSailEndTimestampS = (long)(me.AutoSailEndTimestampS 
								                                  + TimeUtils.HoursToSeconds(ba.qty * Game.ServerSettings.autoSailDurationInHour));
								}
							}
							else
							{
								me.AutoSailEndTimestampS = null;
							}

							// The trace is extended only when the reply carried one. Otherwise
							// null is passed on.
							string stackTrace = response != null ? response.StackTrace : null;
                            
							if(!string.IsNullOrEmpty(stackTrace))
							{
								stackTrace = string.Format("{0}>RefreshManager._OnBoatStateRefreshed(1)", stackTrace);
							}
							else
							{
								stackTrace = null;
							}

							scm.Setup(ba.qty, stackTrace, sailId, true);
						}
					}
				}
			}

			if (!pcm.IsDirty)
			{
				if (response.boatState == null || response.boatState.lastCalcDate == 0 || pcm.BoatAction.ts == 0 || response.boatState.lastCalcDate > pcm.BoatAction.TimestampS)
				{
					BoatAction ba = BoatAction.GetBoatAction(response.actions, BoatActionType.prog);
					if (ba != null && ba.values != null)
					{
						if (ba.values.Length > 0)
						{
							// Programs and waypoints are replaced only when the server action has
							// at least one value.
							pcm.Setup(true, ba.GetProgData());
						}
					}
				}
			}

			if (!wpcm.IsDirty)
			{
				if (response.boatState == null || response.boatState.lastCalcDate == 0 || wpcm.BoatAction.ts == 0 || response.boatState.lastCalcDate > wpcm.BoatAction.TimestampS)
				{
					BoatAction ba = BoatAction.GetBoatAction(response.actions, BoatActionType.wp);

					if (ba != null && ba.values != null)
					{
						if ((ba.values).Length > 0)
						{
							wpcm.Setup(true, ba.GetCoordsWithIndex());
						}
					}
				}
			}


			if (!stcm.IsDirty)
			{
				// Unlike the other controls, stealth has no zero-timestamp exception. The server's
				// data must be newer than the stealth action, or the reply must lack a boat state.
				if(response.boatState == null || response.boatState.lastCalcDate > stcm.BoatAction.TimestampS)
				{				
					bool hasStealth = false;
					int stealthQty = 0;

					long? stealthTS = null;
					BoatAction ba;

					if ((ba = BoatAction.GetBoatAction(response.actions, BoatActionType.stealth)) != null)
					{
						hasStealth = true;
						stealthQty = ba.qty;
					}

					if(response.boatState != null && response.boatState.stealthMode != null)
						stealthTS = response.boatState.stealthMode;

					if (hasStealth)
					{
						if(stealthTS == null)
						{
							long raceStartTS = state.EnterRaceData.StartDateTS;
							// The stealth start is the later of race start and server now,
							// converted to milliseconds.
							stealthTS = (long)((raceStartTS > TimeUtils.UnixTimeStampNowServer ? raceStartTS : TimeUtils.UnixTimeStampNowServer) *1000);
						}

						// Adds max(1, qty) days in milliseconds. For example, qty 0 still adds
						// 86400000 ms.
						stealthTS = (long)(stealthTS + TimeUtils.DaysToSeconds(Mathf.Max(1, stealthQty)) * 1000);
					}

					stcm.Setup(stealthTS, response.boatState != null ? response.boatState.tsNextAvailableStealth : (long?)null, true);
					stcm.ResetQty();
				}
			}
		}
		else if(response.boatState != null)
		{
			// With no actions in the reply, the local auto-sail end is written into the boat state
			// so RefreshBoatState keeps it.
			response.boatState.tsEndOfAutoSail = me.AutoSailEndTimestampMS;
		}
			

		if(response.boatState != null)
			RefreshBoatState(string.Format("{0}>RefreshManager._OnBoatStateRefreshed(L805)", response.StackTrace), response.boatState);

		// In record races, arrival reported by the server refreshes the record start and stop
		// buttons.
		if (state != null 
            && state.EnterRaceData != null 
            && state.EnterRaceData.RaceInfos != null
            && state.EnterRaceData.RaceInfos.raceType == RaceType.record
            && response.boatState != null
            && response.boatState.state == StateInRace.arrived)
		{

			RecordButtons rb = Singleton<RecordButtons>.Instance;
			if(rb != null)
            {
                rb.RefreshStartStopButtons(true);
            }
		}
	}

	/// <summary>
	/// Applies a server boat state as the new simulation base. It turns the catch-up loop on and
	/// sets CurrentTimestampS to lastCalcDate, so Update replays from there to now. Local unsent
	/// edits override the matching parts of the incoming state. The control managers are then set
	/// up from it and Refresh is called.
	/// </summary>
	public void RefreshBoatState(string stackTrace, DataBoatState boatState, bool reset = false)
	{
		if (boatState == null
		    || Game.Instance == null
		    || Game.Instance.FSM == null
		    || Game.Instance.PlayersManager == null || Game.Instance.PlayersManager.Me == null
		    || Game.Instance.FSM.CurrState == null
		    || !(Game.Instance.FSM.CurrState is StateInGame)
		    || Game.Instance.WindsManager == null)
		{

			return;
		}

		isInitialized = true;

		PlayerMe me = Game.Instance.PlayersManager.Me;
		StateInRace oldState = me.BoatState != null ? me.BoatState.state : StateInRace.none;

		// An aground boat or a missing calc date is treated as computed 60 s ago, giving the
		// catch-up loop one minute to replay.
		if (boatState.aground || boatState.lastCalcDate <= 0)
		{
			boatState.lastCalcDate = TimeUtils.UnixTimeStampNowServer - 60;
		}


		// Every step starts again from these server values. Values left over from earlier local
		// steps are discarded here.
		lastServerRefreshTS = boatState.lastCalcDate;

		CurrentTimestampS = boatState.lastCalcDate;
		serverTWA = boatState.twa != null ? (float)boatState.twa : 0;
		serverHeading = (float)boatState.heading;
		serverAutoTWA = boatState.isRegulated;
		serverSail = boatState.sail;

		Game.Instance.WindsManager.RefreshTime();

		Game game = Game.Instance;
		FSM fsm = game.FSM;
		PlayerManager pm = game.PlayerManager;
		StateInGame state = (fsm.CurrState as StateInGame);

		// Aground problem
		if (!boatState.aground)
		{
			pm.RemoveAllProblemFlags(RaceProblem.wasAground);
		}
		else
		{
			pm.ForceAground();
		}

		// Fix Boat Settings data
		if (scm.IsDirty || scm.BoatAction.TimestampS >= boatState.lastCalcDate)
		{
			Debug.LogWarningFormat("[boatStatePush][_OnScriptMessage] Ignoring boat state's sail from ScriptMessage as it is obsolete (bs.lastCalcDate : {0}, scm.LastPushTS {1}, scm.IsDirty : {2})".ColorTo("ffce00ff"),
			                boatState.lastCalcDate, scm.BoatAction.ts, scm.IsDirty.ToString());

			boatState.sail = scm.RawSailId;
			boatState.tsEndOfAutoSail = me.AutoSailEndTimestampMS;
		}

		// The same rule applies to heading: local heading, TWA, wind speed and auto-TWA values
		// replace the server's.
		if (hcm.IsDirty || hcm.BoatAction.TimestampS >= boatState.lastCalcDate)
		{
			Debug.LogWarningFormat("[boatStatePush][_OnScriptMessage] Ignoring boat state's heading data from ScriptMessage as it is obsolete (bs.lastCalcDate : {0}, hcm.LastPushTS {1}, hcm.IsDirty : {2})".ColorTo("ffce00ff"),
			                boatState.lastCalcDate, hcm.BoatAction.ts, hcm.IsDirty.ToString());

			boatState.heading = hcm.Heading;
			boatState.twa = hcm.Twa;
			boatState.tws = hcm.WindSpeedKnots;
			boatState.isRegulated = hcm.IsAutoTwaActivated;
			boatState.twaAuto = hcm.Twa;
		}

		// Fix stealth time override
		if (stcm == null || !stcm.isActiveAndEnabled)
		{
			boatState.stealthMode = null;
		}
		else if (stcm.IsDirty || stcm.BoatAction.TimestampS >= boatState.lastCalcDate)
		{
			Debug.LogWarningFormat("[boatStatePush][_OnScriptMessage] Ignoring boat state's stealth data from ScriptMessage as it is obsolete (bs.lastCalcDate : {0}, stcm.LastPushTS {1}, stcm.IsDirty : {2})".ColorTo("ffce00ff"),
			                boatState.lastCalcDate, stcm.BoatAction.ts, stcm.IsDirty.ToString());

			boatState.stealthMode = stcm.stealthMode;
		}


		me.BoatState = boatState;

		LegStatus legStatus = state.EnterRaceData.RaceInfos.status;
		// A boat already racing while the leg is still preStart is treated as a started leg
		// locally.
		if (boatState.state == StateInRace.racing && legStatus == LegStatus.preStart)
		{
			legStatus = LegStatus.started;
		}

		if(state.EnterRaceData.CurrentBoatState != null)
		{
			state.EnterRaceData.CurrentBoatState.boatState = boatState;
		}

		RaceLegInfos raceInfos = state.RaceInfos;
		raceInfos.status = legStatus;
		raceInfos.state = boatState.state;
		// The updated status and boat state are written back through the RaceInfos property.
		state.RaceInfos = raceInfos;

		if (OnBoatStateRefreshed != null)
		{
			OnBoatStateRefreshed(boatState);
		}

		Vector2 BsPos = boatState.pos.ToVector2();
		// With regulation (auto TWA) on, the auto TWA is passed where the heading goes, and the
		// heading is passed otherwise.
		hcm.Setup(boatState.isRegulated ? boatState.twaAuto : boatState.heading, boatState.isRegulated, BsPos, boatState.isRegulated, manualInterrupt: false);

        if(!string.IsNullOrEmpty(stackTrace))
        {
            stackTrace = string.Format("{0}>RefreshManager.RefreshBoatState(1)", stackTrace);
        }

        scm.Setup(-1, stackTrace, BsPos, boatState.sail, true);

		// A reset clears programs, waypoints and stealth and re-enables the controls popup. After
		// racing, or on an ended leg, programs and waypoints are cleared and the controls popup is
		// disabled. Otherwise the existing program and waypoint lists are re-anchored at the new
		// position.
		if (reset)
		{
			pcm.Setup(BsPos, false);
			wpcm.Setup(BsPos, false);
			stcm.Setup(null, null, false);

			ControlsPopupManager c_pm = Singleton<ControlsPopupManager>.Instance;
			if (c_pm != null)
			{
				c_pm.IsEnabled = true;
				c_pm.HideNonRelevant();
			}
		}
		else if (boatState.state > StateInRace.racing || legStatus == LegStatus.ended)
		{

			pcm.Setup(BsPos, false);
			wpcm.Setup(BsPos, false);

			ControlsPopupManager c_pm = Singleton<ControlsPopupManager>.Instance;
			if (c_pm != null)
			{
				c_pm.IsEnabled = false;
			}
		}
		else
		{
			pcm.Setup(BsPos, false, pcm.ProgList.ToArray());
			wpcm.Setup(BsPos, false, wpcm.Waypoints.ToArray());

			if (boatState.state == StateInRace.racing || boatState.state == StateInRace.waiting)
			{
				if (legStatus < LegStatus.ended)
				{
					
					// Coming from a state other than racing or waiting, info popups are closed and
					// the wind forecast is forced to its minimum time.
					bool wasNotRacing = oldState != StateInRace.racing && oldState != StateInRace.waiting;

					ControlsPopupManager c_pm = Singleton<ControlsPopupManager>.Instance;
					if (c_pm != null)
					{
						if (wasNotRacing)
						{
							InfoPopupManager ipm = Singleton<InfoPopupManager>.Instance;
							if(ipm != null)
							{
								ipm.CloseAllPopups();
							}

							c_pm.IsEnabled = true;
						}
						else
						{
							c_pm.IsEnabled = true;
						}
					}

					if (wasNotRacing)
					{
						WindsListController wlc;
						
						if ((wlc = Singleton<WindsListController>.Instance) != null)
						{
							wlc.ForcePrevision(Constants.PrevisionTime.Min);
						}
					}
				}
			}

			BoatActionsManager bam = Singleton<BoatActionsManager>.Instance;
			if(bam != null)
			{
				bam.IsActive = true;
			}
		}

		state.UpdateBoatTrajectory(me);
		state.UpdateCheckpointsAndGates();

		PredictionManager predictionMgr = Game.Instance.PredictionManager;
		if(predictionMgr != null)
		{
			StateInRace stateInRace = boatState.state;
			// Predictions run only while racing or waiting on a leg that has not ended.
			predictionMgr.IsActive = (stateInRace == StateInRace.racing || stateInRace == StateInRace.waiting) && legStatus < LegStatus.ended;
		}

		// The boat is placed at the server position last, just before Refresh redraws everything.
		me.Coords = BsPos;

		Refresh();
	}

	/// <summary>
	/// Refreshes the wind time, wind displays, navigation infos and best VMG. Then, while the
	/// in-game state is in Play, it opens the end popup that fits the case (ended leg, arrival,
	/// record, challenge) and hides predictions, or refreshes them while the race goes on. Record
	/// races also refresh the ghost and the race display.
	/// </summary>
	private void _OnDone()
	{
		Game game = Game.Instance;
		IWindManager wm = game != null ? game.WindsManager : null;

		if (wm != null)
		{
			wm.RefreshTime();

			if (wm.WindsDisplay != null)
			{
				wm.WindsDisplay.RefreshTime();
			}

			if(wm.WindStreamDisplay != null)
			{
				wm.WindStreamDisplay.Refresh();
			}
		}

		
		NavigationInfosManager nim = Singleton<NavigationInfosManager>.Instance;
		if (nim != null)
		{
			nim.RefreshAll();
		}

		BestVMG bvmg = Singleton<BestVMG>.Instance;
		if (bvmg != null)
		{
			bvmg.Refresh();
		}

		FSM fsm = game != null ? game.FSM : null;
		StateInGame state = fsm != null ? fsm.CurrState as StateInGame : null;
		if(state == null)
		{
			return;
		}

		RaceLegInfos raceInfos = state.RaceInfos;

		PlayersManager pm = game != null ? game.PlayersManager : null;
		PlayerMe me = pm != null ? pm.Me : null;

		if (me == null)
		{
			return;
		}

		PredictionManager pmang = game != null ? game.PredictionManager : null;
		bool isRecord = raceInfos.raceType == RaceType.record;

		if (state.CurrentUpdateState == StateInGame.UpdateState.Play)
		{
			if (raceInfos.status == LegStatus.ended)
			{
				if (isRecord)
				{
					EndRacePopupManager erpm = Singleton<EndRacePopupManager>.Instance;
					if (erpm != null)
					{
						erpm.Open();
					}
				}
				else if (me.State == StateInRace.arrived)
				{
					EndRacePopupManager erpm = Singleton<EndRacePopupManager>.Instance;
					if (erpm != null)
					{
						erpm.Open();
					}
				}
				else
				{
					EndRaceMessage erm = Singleton<EndRaceMessage>.Instance;
					if (erm != null)
					{
						erm.Show();
					}
				}

				if (pmang != null)
				{
					pmang.Hide(true);
				}
			}
			else if (me.State == StateInRace.arrived)
			{
				if (isRecord)
				{
					PopupEndRaceRecord perr_pm = Singleton<PopupEndRaceRecord>.Instance;
					if (perr_pm != null)
					{
						perr_pm.Open(false);
					}
				}
				else if (raceInfos.challenge)
				{
					EndChallengePopupManager ecpm = Singleton<EndChallengePopupManager>.Instance;
					if (ecpm != null)
					{
						ecpm.Open();
					}
				}
				else
				{
					EndRacePopupManager erpm = Singleton<EndRacePopupManager>.Instance;
					if (erpm != null)
					{
						erpm.Open();
					}
				}

				if (pmang != null)
				{
					pmang.Hide(true);
				}
			}
			else
			{
				if (pmang != null)
				{
					pmang.Refresh(true);
				}
			}
		}

		if (isRecord)
		{
			RecordGhostManager rgm = Singleton<RecordGhostManager>.Instance;
			if (rgm != null)
			{
				rgm.Refresh();
			}

			state.UpdateRaceDisplay(true);
		}
	}

	private void _ShowPreArrivalWarning()
	{
		if (ErrorLogDisplayer.Instance != null)
		{
			ErrorLogDisplayer.Instance.ShowTag("vro.app.information.PreArrivalWarning", "Arrival pending for approval", null, 3.0f);
		}
	}

	private void _ProcessArrival(string stackTrace)
	{
		// The first arrival detection only shows the pending-arrival warning. Later detections ask
		// the server to confirm. In the shown code the flag is reset only in OnAwake.
		if (!m_isBoatProcessingArrival)
		{
			_ShowPreArrivalWarning();
			m_isBoatProcessingArrival = true;
		}
		else
		{
            if(!string.IsNullOrEmpty(stackTrace))
            {
                stackTrace = string.Format("{0}>RefreshManager._ProcessArrival(1)", stackTrace);
            }

			CallBoatStateRefresh(stackTrace);
		}
	}

	#endregion

	//=============================================
	// MEMBERS
	//=============================================	
	#region Members

	public static Action<DataBoatState> OnBoatStateRefreshed;

	/// <summary>
	/// True while refresh requests are blocked. It is set by CallBoatStateRefresh and OnAwake, and
	/// cleared by _CanRefreshBoatState.
	/// </summary>
	private bool m_isBoatStateRefreshCalled;

	/// <summary>
	/// Index into AllPlayers of the opponent to poll next in _OpponentUpdate.
	/// </summary>
	private int indexRefreshOpponent = 0;

	private float counterTimeOpponent;

	private bool m_isBoatProcessingArrival = false;

	/// <summary>
	/// The TWA, heading, sail and auto-TWA flag the simulation steps from. They are seeded by
	/// RefreshBoatState and carried forward by each step.
	/// </summary>
	private float serverTWA;
	private float serverHeading;
	private Constants.SailsId serverSail;
	private bool serverAutoTWA;
	/// <summary>
	/// False until a server boat state has been applied. Update's catch-up loop runs only when this
	/// is true.
	/// </summary>
	private bool isInitialized = false;
	private bool hasBeenUpdated = false;

	#endregion
}
