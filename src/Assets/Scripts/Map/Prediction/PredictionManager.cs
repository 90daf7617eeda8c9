/*
 * Projects the player's boat forward through the wind forecast and draws the result on the map as
 * a dotted track, labelled hour dots and one circle per program entry. Refresh walks either the
 * Hours intervals or the program legs and calls GetPlayerProjectionPosition for each. That method
 * steps through wind samples and boat-speed projections and appends every step to the shared point
 * and time lists. A coroutine then builds the dotted line from those lists and forces DoUpdate,
 * which LateUpdate also runs each frame to move markers, hide overlapping labels and count down
 * the auto-hide timer. Show, Hide and the control listeners registered on scene load drive this
 * cycle, and CalculateWaypointsETAs separately estimates arrival times along waypoint polylines.
 */
using UnityEngine;
using TMPro;

using System;
using System.Collections;
using System.Collections.Generic;

public class PredictionManager : MonoBehaviour {
	/// <summary>
	/// Hour marks of the prediction, starting at 0. Each consecutive pair is one projected
	/// interval, and each interval gets a dot labelled with its later hour. HoursPlusOne holds the
	/// same marks plus the next one past the horizon, so HoursPlusOne[i + 1] is the label hour of
	/// the dot keyed by Hours[i]. The MaxPrevTime setter rebuilds both.
	/// </summary>
	public static int[] Hours = new int[] { 0, 1, 2, 3, 6, 12, 18, 24 };
	public static int[] HoursPlusOne = new int[] { 0, 1, 2, 3, 6, 12, 18, 24, 36 };

	/// <summary>
	/// Heights passed to the grid when placing the dotted line, the hour dots and the program
	/// circles; program circles sit slightly above the rest.
	/// </summary>
	public const float DEFAULT_DOT_Y = 0.6f;
	public const float DEFAULT_DOT_HOUR_Y = 0.6f;
	public const float DEFAULT_DOT_PROG_Y = 0.65f;

	/// <summary>
	/// Prediction horizon. Its integer value is used as a number of hours in Refresh, both as the
	/// length of the final leg and in the leg splitting.
	/// </summary>
	static Constants.PrevisionTime _MaxPrevTime = Constants.PrevisionTime._24h;
	public static Constants.PrevisionTime MaxPrevTime {
		get { return _MaxPrevTime; }
		set {
			_MaxPrevTime = value;
			// Walks the enum values in the order Enum.GetValues gives and skips negatives and
			// repeats. Every value up to the chosen one goes into both arrays, and the first value
			// beyond it goes only into HoursPlusOne before the loop stops. If the values were 0,
			// 1, 2, 3, 6, 12, 18, 24, 36 and the horizon were 24, Hours would end at 24 and
			// HoursPlusOne would add 36, as in the initializers above.
			int maxPrevIdx = (int)value;
			var prevTimes = Enum.GetValues(typeof( Constants.PrevisionTime ));
			var times = new List<int>();
			var timesPlusOne = new List<int>();
			foreach( int value2 in prevTimes ) {
				if( value2 < 0 || times.Contains( value2 ) ) {
					continue;
				}
				if( value2 > maxPrevIdx ) {
					Debug.LogFormat( "MAX PREVISION TIME : {0}".ColorTo( "7a92ffff" ), $"{times[times.Count-1].ToString()}H".ColorTo( "ffce00ff" ) );
					timesPlusOne.Add( value2 );
					break;
				}
				
				times.Add( value2 );
				timesPlusOne.Add( value2 );
			}
			Hours = times.ToArray();
			HoursPlusOne = timesPlusOne.ToArray();
		}
	}

	public int ServerUtcTimeHourOffset = +1;
	[SerializeField]
	private float m_startHideCountdownSec = 5f;
	private List<WindSock> m_windSocks = new List<WindSock>();
	/// <summary>
	/// Hour dots keyed by the start hour of their interval. m_dotsCoords stores each dot's map
	/// coordinate under the same hour so DoUpdate can reposition the dot as the map moves.
	/// </summary>
	private Dictionary<int, GameObject> m_dots = new Dictionary<int, GameObject>();
	private Dictionary<float, Vector2> m_dotsCoords = new Dictionary<float, Vector2>();
	/// <summary>
	/// Every projected position, with the hour offset at the end of that step at the same index in
	/// the second list. GetPlayerProjectionPosition appends to both, _DrawPredictionLine samples
	/// them, and each Refresh clears them first.
	/// </summary>
	private List<Vector2> m_allPoints = new List<Vector2>();
	private List<float> m_allTimesHours = new List<float>();

	/// <summary>
	/// Program circles reused by index across refreshes, plus the coordinates of the circles placed
	/// in the latest program-mode Refresh.
	/// </summary>
	private List<GameObject> m_progCircles = new List<GameObject>();
	private List<Vector2> m_progCirclesCoords = new List<Vector2>();

	private MapDisplayGrid m_grid;
	private Transform m_predictionContainerTransform;

	private bool m_isShowing = false;
	public bool IsShowing { get { return m_isShowing; } }

	private PredictionDotLine m_dotLine = null;

	/// <summary>
	/// Remaining seconds before auto-hide. -1 means no countdown is running, so the prediction
	/// stays until it is hidden explicitly.
	/// </summary>
	private float m_hideCountdownSec = -1;

	/// <summary>
	/// Set while a refresh is in progress and cleared by _onRefreshDone one frame later, so
	/// unforced refreshes arriving in between are dropped.
	/// </summary>
	private bool m_isRefreshing = false;

	private bool m_isStarted = false;
	/// <summary>
	/// True only when both the started and the active flag are set; clearing either one hides the
	/// prediction at once.
	/// </summary>
	public bool IsStarted {
		get { return m_isStarted && m_isActive; }
		set {
			m_isStarted = value;
			if( !value ) {
				_DoHide();
			}
		}
	}

	private bool m_isActive = true;
	public bool IsActive {
		// Reads the same combined state as IsStarted.
		get { return IsStarted; }
		set {
			m_isActive = value;
			if( !value ) {
				_DoHide();
			}
		}
	}

	/// <summary>
	/// Positions at hour marks and at program changes. _DrawPredictionLine keeps these in the line
	/// even though it samples only every tenth point.
	/// </summary>
	private List<Vector2> m_mandatoryCoords = new List<Vector2>();

	/// <summary>
	/// Ten-minute projection step used in program mode; the non-program branch uses the same
	/// spacing through its six steps per hour. The multiplier is applied once the 24h dot is
	/// placed, and at 1 it leaves the step unchanged.
	/// </summary>
	private float m_defaultStepInHours = 10f / 60f;
	private float m_stepInHoursMultiplierAfterOneDay = 1f;

	public float StartHideCountdownSec {
		get { return m_startHideCountdownSec; }
		set { m_startHideCountdownSec = value; }
	}

	/// <summary>
	/// Finds the map grid by its tag on first use and caches it. _OnSceneLoaded clears the cache so
	/// that a new scene's grid is found.
	/// </summary>
	private MapDisplayGrid _Grid {
		get {
			if( m_grid == null ) {
				var go = GameObject.FindGameObjectWithTag( "MapDisplay" );
				if( go != null ) {
					m_grid = go.GetComponent<MapDisplayGrid>();
				}
			}
			return m_grid;
		}
	}

	private bool _IsMapMoving {
		get {
			var grid = _Grid;
			return grid != null ? grid.IsMapMoving : false;
		}
	}

	/// <summary>
	/// Subscribes to scene loads so that cached scene objects can be reset; OnDestroy removes the
	/// same handler.
	/// </summary>
	void Awake() {
		if( Game.Instance != null && Game.Instance.SceneController != null ) {
			Game.Instance.SceneController.SignalOnSceneLoaded += _OnSceneLoaded;
		}
	}

	void OnDestroy() {
		if( Game.Instance != null && Game.Instance.SceneController != null ) {
			Game.Instance.SceneController.SignalOnSceneLoaded -= _OnSceneLoaded;
		}
	}
	
	/// <summary>
	/// Runs after the other updates of the frame, so markers follow the map position reached in
	/// this frame.
	/// </summary>
	void LateUpdate() {
		DoUpdate( false );
	}

	/// <summary>
	/// Returns early while stopped. When the map moves or a refresh forces it, markers are
	/// re-projected from their stored coordinates and rescaled, overlapping labels are hidden and
	/// the line is redrawn. Otherwise only the auto-hide countdown ticks, and the prediction is
	/// hidden when the countdown reaches zero.
	/// </summary>
	public void DoUpdate( bool shouldForce ) {
		if( !IsStarted ) {
			return;
		}
		if( !m_isShowing ) {
			_DoHide();
			return;
		}
		if( shouldForce || _IsMapMoving ) {
			// A running countdown is restarted rather than started here, so a prediction shown
			// without auto-hide stays shown.
			if( m_hideCountdownSec > 0 ) {
				m_hideCountdownSec = m_startHideCountdownSec;
			}

			Vector2 coord2D;
			GameObject dotGO;
			// Circles are moved only up to the shorter of the two lists, because circles kept from
			// an earlier program can outnumber the coordinates of the latest refresh.
			if( Singleton<ProgramControlManager>.Instance.IsProgramActivated ) {
				float progCircleScale = 5 * m_grid.ResolutionRatioMultiplier;
				int minLength = Mathf.Min( m_progCirclesCoords.Count, m_progCircles.Count );
				for(int i = 0; i < minLength; i++) {
					coord2D = m_progCirclesCoords[i];
					dotGO = m_progCircles[i];
					dotGO.transform.position = m_grid.GetWorldPos3DFromCoord( coord2D.y, coord2D.x, DEFAULT_DOT_PROG_Y, true ) + m_grid.WorldOffset;
					dotGO.transform.localScale = Vector3.one * progCircleScale;
				}
			}
			
			// Labels are re-enabled here so that the overlap pass below starts with every label
			// visible.
			var hoursDotGoScale = 0.25f * m_grid.ResolutionRatioMultiplier;
			foreach( var pair in m_dots ) {
				if( m_dotsCoords.TryGetValue( pair.Key, out coord2D ) ) {
					dotGO = pair.Value;
					dotGO.transform.position = m_grid.GetWorldPos3DFromCoord( coord2D.y, coord2D.x, DEFAULT_DOT_HOUR_Y, true ) + m_grid.WorldOffset;
					dotGO.transform.localScale = Vector3.one * hoursDotGoScale;

					if( dotGO.GetComponentInChildren<TextMeshPro>() != null ) {
						dotGO.GetComponentInChildren<TextMeshPro>().enabled = true;
					}
				}
			}

			TextMeshPro text1 = null;
			BoxCollider col1 = null;
			BoxCollider col2 = null;
			TextMeshPro text2 = null;

			// Pairwise overlap test on the label colliders sized in _PlacePredictionDot. A label
			// is hidden as soon as it touches another label that is still enabled. Of two
			// overlapping labels, the one enumerated first is hidden and the second stays, because
			// the first is already disabled when the second is checked.
			foreach( var pair1 in m_dots ) {
				text1 = pair1.Value.GetComponentInChildren<TextMeshPro>();
				if( text1 != null && text1.enabled ) {
					col1 = text1.GetComponent<BoxCollider>();
					foreach( var pair2 in m_dots ) {
						if( pair1.Value != pair2.Value ) {
							col2 = pair2.Value.GetComponentInChildren<BoxCollider>();
							text2 = col2.GetComponent<TextMeshPro>();
							if( text2 != null && text2.enabled ) {
								if( col1.bounds.Intersects( col2.bounds ) ) {
									text1.enabled = false;
									break;
								}
							}
						}
					}
				}
			}

			_DrawPredictionLine();
		}
		else if( m_hideCountdownSec >= 0 ) {
			m_hideCountdownSec -= Time.deltaTime;
			if( m_hideCountdownSec <= 0 ) {
				m_hideCountdownSec = -1;
				_DoHide();
			}
		}
	}
	
	/// <summary>
	/// Refuses and hides while stopped or while waypoints exist. Returns true only when the
	/// prediction goes from hidden to shown; a prediction that is already visible is optionally
	/// refreshed, and false is returned.
	/// </summary>
	public bool Show( bool orRefresh = true, bool thenHide = true, bool shouldForceRefresh = false ) {
		if( !IsStarted || ( Singleton<WaypointsControlManager>.Instance != null && Singleton<WaypointsControlManager>.Instance.HasWaypoints ) ) {
			_DoHide();
			return false;
		}

		// thenHide starts the auto-hide countdown; otherwise the countdown is turned off and the
		// prediction stays until Hide.
		m_hideCountdownSec = thenHide ? m_startHideCountdownSec : -1;

		if( m_dotLine == null ) {
			m_dotLine = new PredictionDotLine();
			m_dotLine.CanShorten = true;
		} else {
			m_dotLine.SetEnabled( true );
		}

		if( m_isShowing ) {
			if( orRefresh ) {
				Refresh( shouldForceRefresh );
			}
			return false;
		}

		m_isShowing = true;
		Refresh( shouldForceRefresh );

		return true;
	}

	/// <summary>
	/// A forced call, or a call while stopped, hides at once and clears the refresh flag, because
	/// stopping coroutines in _DoHide cancels the _onRefreshDone that would clear it. Otherwise a
	/// visible prediction only starts the auto-hide countdown, and a countdown already running is
	/// not extended.
	/// </summary>
	public void Hide( bool shouldForce = false ) {
		if( !IsStarted || shouldForce ) {
			m_hideCountdownSec = -1;
			_DoHide();
			m_isRefreshing = false;
			return;
		}

		if( !m_isShowing ) {
			return;
		}
		if(m_hideCountdownSec < 0 ) {
			m_hideCountdownSec = m_startHideCountdownSec;
		}
	}

	/// <summary>
	/// Recomputes the projection from the player's current position, heading and sail. Every exit
	/// after m_isRefreshing is set either resets the flag directly or goes through _onRefreshDone,
	/// which resets it after drawing.
	/// </summary>
	public void Refresh( bool shouldForce = false ) {
		if( !IsStarted ) {
			_DoHide();
			return;
		}

		if( !m_isShowing || Singleton<WaypointsControlManager>.Instance.HasWaypoints ) {
			return;
		}
		if( shouldForce == false && m_isRefreshing ) {
			return;
		}
		m_isRefreshing = true;

		// Hour dots and wind socks are deactivated, but program circles are left in place for this
		// refresh to reposition.
		_HideInterestPoints( false );

		var me = Game.Instance.PlayersManager.Me;
		var fsmState = Game.Instance.FSM.CurrState as StateInGame;

		// No projection once the player has reached the arrived state or beyond, or once the leg
		// has ended.
		if( me == null || me.State >= StateInRace.arrived || (fsmState != null && fsmState.RaceInfos != null && fsmState.RaceInfos.status == LegStatus.ended) ) {
			m_isRefreshing = false;
			return;
		}

		var heading = me.Heading;
		var lat = me.Latitude;
		var lon = me.Longitude;

		var grid = _Grid;
		if( grid == null ) {
			m_isRefreshing = false;
			return;
		}
		
		// Positions are stored as (longitude, latitude), so x is longitude and y is latitude
		// throughout this class.
		var startPos = new Vector2( lon, lat );
		m_allPoints.Clear();
		m_allTimesHours.Clear();

		var hourCount = Hours.Length - 1;

		float currTimeHour = 0f;
		PredictionPositionHelper helper;
		float stepCount;
		m_mandatoryCoords.Clear();
		m_dotsCoords.Clear();

		float sourceHour;
		float targetHour;

		var windManager = Game.Instance.WindsManager;
		// Wind time origin in hours. Before the race starts, the time left until the start is
		// added, so the projection begins at race start. Example: if the start plus 60 s is 7200 s
		// away, 2 is added.
		var refDateTimeInHours = windManager.StartDeltaHours;
		var currTimeServerS = TimeUtils.UnixTimeStampNowServer;

		var game = Game.Instance;
		var fsm = game != null ? game.FSM : null;
		var state = fsm != null ? fsm.CurrState : null;
		var raceStartTimeServerS = state != null ? state.RaceInfos.StartDateTS + 60 : currTimeServerS; // arbitrary added time, because the weather data is in blocs of 1min30 in the past.
		refDateTimeInHours += raceStartTimeServerS > currTimeServerS ? (raceStartTimeServerS - currTimeServerS) / 3600f : 0;

		Constants.SailsId sailOriginalId = me.SailIdNoAuto;

		// Program mode: each program entry starts a leg that lasts until the next entry, and one
		// final leg runs to the horizon. Each leg is cut at every hour mark it crosses so that
		// dots land exactly on those marks, and then the remainder of the leg is projected. The
		// computed TWA, heading, sail and start position are written back into the entries and
		// handed to ProgramControlManager.
		if( me.IsProgramActivated ) {
			var progs = Singleton<ProgramControlManager>.Instance.ProgList.ToArray();
			var progCount = progs.Length;
			ProgData prog;

			var defaultStepInHours = m_defaultStepInHours;

			var prevStepInHours = 0f;
			var totalTimeHours = 0f;
			var progHeading = heading;
			float nextProgHeading;

			float cumulatedTimeTo24H = 0f;
			float progTimeHours = prevStepInHours;

			m_progCirclesCoords.Clear();
			var isAutoTwaActivated = me.IsAutoTwaActivated;
			var hasAutoTwaInIt = false;

			// Hour marks still to be placed, without 0. Marks are removed from the front as legs
			// pass them.
			var previsionHoursPlusOneIncluded = new List<int>();
			foreach( var plusOneHour in HoursPlusOne ) {
				if( plusOneHour > 0 ) {
					previsionHoursPlusOneIncluded.Add( plusOneHour );
				}
			}

			var previHourPlusOneCount = previsionHoursPlusOneIncluded.Count;
			var hourPlusOneIdx = 1;

			var timedHoursNeedProj = new List<float>();

			float computedTwa = me.Twa;

			int cumulatedTimeTo24HInt;

			float cumulatedHoursForVPPStepTime;
			float maxPrevTimeHours = (int)MaxPrevTime;
			
			// The pass with i == progCount is the extra final leg from the last program entry to
			// the horizon, and it keeps the last heading.
			for( var i = 0; i <= progCount; ++i ) {
				if( i < progCount ) {
					prog = progs[ i ];
					progTimeHours = prog.NumHours;
					// A program time smaller than the previous one is treated as wrapping past the
					// horizon. With a 24h horizon, a previous time of 20 and a current time of 2
					// give a 6 hour leg.
					if( progTimeHours < prevStepInHours ) {
						currTimeHour = maxPrevTimeHours - (prevStepInHours - progTimeHours);
					} else {
						currTimeHour = progTimeHours - prevStepInHours;
					}
					prevStepInHours = progTimeHours;
					hasAutoTwaInIt = prog.AutoTwa;

					nextProgHeading = prog.Heading;
				} else {
					currTimeHour = maxPrevTimeHours - totalTimeHours;
					nextProgHeading = progHeading;
				}

				timedHoursNeedProj.Clear();
				cumulatedHoursForVPPStepTime = totalTimeHours;

				// idx stays 0, so each pass takes the first remaining mark, and the count shrinks
				// as marks are removed. Marks before the end of this leg become sub-durations
				// measured from the last cut. Example: a leg from 0 h to 5 h gives sub-durations
				// 1, 1 and 1 for marks 1, 2 and 3, stops at mark 6, and leaves 2 h for the
				// remainder. When the only mark left equals the horizon and is not before the leg
				// end, the time up to the horizon is added instead.
				for( int idx = 0; idx < previHourPlusOneCount; --previHourPlusOneCount ) {
					cumulatedTimeTo24HInt = previsionHoursPlusOneIncluded[ idx];
					if( cumulatedTimeTo24HInt >= totalTimeHours + currTimeHour ) {
						if( previHourPlusOneCount == 1 && cumulatedTimeTo24HInt == (int)MaxPrevTime ) {
							timedHoursNeedProj.Add( maxPrevTimeHours - cumulatedHoursForVPPStepTime );
						}
						break;
					}
					cumulatedTimeTo24H = cumulatedTimeTo24HInt - cumulatedHoursForVPPStepTime;
					timedHoursNeedProj.Add( cumulatedTimeTo24H );
					cumulatedHoursForVPPStepTime += cumulatedTimeTo24H;
					previsionHoursPlusOneIncluded.RemoveAt( idx );
				}

				// TWA to hold on this leg. For later legs it is the previous entry's TWA when that
				// is set and either auto TWA is on or no heading is given. For the first leg it is
				// the boat's current TWA when the boat's auto TWA is on. NaN means steer by
				// heading.
				float forcedTWA = float.NaN;
				if( i > 0 ) {
					isAutoTwaActivated = progs[i - 1].AutoTwa;
					if( !float.IsNaN( progs[i - 1].Twa ) ) {
						if( isAutoTwaActivated || float.IsNaN( progHeading ) ) {
							forcedTWA = progs[i - 1].Twa;
						}
					}
				} else if( me.IsAutoTwaActivated ) {
					forcedTWA = me.Twa;
				}

				// The entry that starts this leg receives the computed TWA, only when none was
				// forced, and the computed heading, once. The values come from the first slice
				// when the leg is cut, and from the remainder projection otherwise.
				bool shouldModifyTWA = (i > 0) && float.IsNaN( forcedTWA );
				bool shouldModifyHeading = i > 0;

				var timedHoursNeedProjCount = timedHoursNeedProj.Count;
				if( timedHoursNeedProjCount > 0 ) {
					for( int currIdx = 0; currIdx < timedHoursNeedProjCount; currIdx++ ) {
						cumulatedTimeTo24H = timedHoursNeedProj[ currIdx ];
						// Number of ten-minute steps, at least one. It is truncated to an int in
						// the call below, whereas the remainder projection rounds it.
						stepCount = cumulatedTimeTo24H / defaultStepInHours;
						if( stepCount < 1 ) {
							stepCount = 1;
						}

						helper = GetPlayerProjectionPosition( startPos, progHeading, cumulatedTimeTo24H, totalTimeHours, (int)(stepCount < 1 ? 1 : stepCount), refDateTimeInHours, sailOriginalId, isAutoTwaActivated, forcedTWA );
						if( helper == null ) {
							StartCoroutine( "_onRefreshDone" );
							return;
						}
						// The next slice continues with the heading reached at the end when auto
						// TWA is on, and with this slice's starting heading otherwise.
						progHeading = isAutoTwaActivated ? helper.NextHeading : helper.StartHeading;
						
						totalTimeHours += cumulatedTimeTo24H;
						currTimeHour -= cumulatedTimeTo24H;

						refDateTimeInHours = helper.LastDeltaHours;
						startPos = helper.Position;
						sailOriginalId = helper.NextSail;

						// Places the dot of the interval just completed while marks remain before
						// the last one. The last interval's dot is placed after the final leg.
						if( hourPlusOneIdx < Hours.Length - 1 ) {
							sourceHour = Hours[hourPlusOneIdx - 1];
							targetHour = Hours[hourPlusOneIdx];
							_PlacePredictionDot( startPos, (int)sourceHour, (int)targetHour, grid );
							if( targetHour == 24 ) {
								defaultStepInHours *= m_stepInHoursMultiplierAfterOneDay;
							}
						}

						if( currIdx == 0 && i > 0 ) {
							computedTwa = helper.StartTWA;
							if( shouldModifyTWA ) {
								progs[i - 1].Twa = computedTwa;
							}
							if( shouldModifyHeading ) {
								progs[i - 1].Heading = helper.StartHeading;
							}

							progs[ i - 1 ].PresumedSail = helper.StartSail;

							progs[ i - 1 ].Lat = helper.StartPosition.y;
							progs[ i - 1 ].Lon = helper.StartPosition.x;
						}
						
						if( !m_mandatoryCoords.Contains( startPos ) ) {
							m_mandatoryCoords.Add( startPos );
						}

						++hourPlusOneIdx;
					}
					// Write-back is done, so the remainder projection below must not overwrite it.
					shouldModifyTWA = false;
					shouldModifyHeading = false;
				}

				// currTimeHour has been reduced by every slice above, so this step covers only the
				// time left in the leg.
				stepCount = currTimeHour / defaultStepInHours;
				if( stepCount < 1 ) {
					stepCount = 1;
				}
				helper = GetPlayerProjectionPosition( startPos, progHeading, currTimeHour, totalTimeHours, Mathf.RoundToInt( stepCount ), refDateTimeInHours, sailOriginalId, isAutoTwaActivated, i > 0 && progCount > 0 && progs[i-1].AutoTwa ? progs[i-1].Twa : float.NaN );

				if( helper == null ) {
					StartCoroutine( "_onRefreshDone" );
					return;
				}

				computedTwa = helper.StartTWA;
				startPos = helper.Position;
				refDateTimeInHours = helper.LastDeltaHours;
				sailOriginalId = helper.NextSail;
				// Settings of the entry just processed apply from the next leg on.
				isAutoTwaActivated = hasAutoTwaInIt;
				progHeading = nextProgHeading;

				if( i < progCount ) {
					m_progCirclesCoords.Add( startPos );
				}

				if( i > 0 ) {
					if( shouldModifyTWA ) {
						progs[i - 1].Twa = computedTwa;
					}
					if( shouldModifyHeading ) {
						progs[i - 1].Heading = helper.StartHeading;
					}
					progs[ i - 1 ].PresumedSail = helper.StartSail;
					progs[ i - 1 ].Lat = helper.StartPosition.y;
					progs[ i - 1 ].Lon = helper.StartPosition.x;
				}

				if( !m_mandatoryCoords.Contains( startPos ) ) {
					m_mandatoryCoords.Add( startPos );
				}

				// After a real entry, its circle is placed at the leg end and the running time
				// advances. After the final leg, the last dot is placed if only the last interval
				// is left.
				if( i < progCount ) {
					_PlacePredictionCircle( grid, i, startPos );
					prevStepInHours = progTimeHours;
					totalTimeHours += currTimeHour;
				} else if( hourPlusOneIdx == Hours.Length - 1 ) {
					sourceHour = Hours[Hours.Length - 2];
					targetHour = Hours[Hours.Length - 1];
					_PlacePredictionDot( startPos, (int)sourceHour, (int)targetHour, grid );
				}
			}

			// Pushes the entries, now carrying the computed TWA, heading, sail and position, back
			// to the program manager.
			Singleton<ProgramControlManager>.Instance.Setup( false, progs );

			// Circles left over from a longer earlier program are hidden.
			var extraCircles = m_progCircles.Count;
			for( int j = progCount; j < extraCircles; j++ ) {
				m_progCircles[j].gameObject.SetActive( false );
			}

			if( !m_mandatoryCoords.Contains( startPos ) ) {
				m_mandatoryCoords.Add( startPos );
			}
			// The last interval's dot is placed again at the horizon position. Dots are keyed by
			// start hour, so this reuses the same object.
			sourceHour = Hours[Hours.Length - 2];
			targetHour = Hours[Hours.Length - 1];
			_PlacePredictionDot( startPos, (int)sourceHour, (int)targetHour, grid );
		} else {
			// Without a program there is one projection per Hours interval at six steps per hour;
			// for example 12 h to 18 h gives 36 steps. The heading reached at the end of each
			// interval carries into the next, and TWA is held only when the boat's auto TWA is on.
			float progTimeHours;

			bool isAutoTwaActivated = me.IsAutoTwaActivated;
			float predictionHeading = heading;

			for( var i = 0; i < hourCount; ++i ) {
				sourceHour = Hours[i];
				targetHour = Hours[i + 1];

				progTimeHours = targetHour - sourceHour;

				stepCount = progTimeHours * 6f;
				if( stepCount < 1 ) {
					stepCount = 1;
				}

				helper = GetPlayerProjectionPosition( startPos, predictionHeading, progTimeHours, sourceHour, Mathf.RoundToInt( stepCount ), refDateTimeInHours, sailOriginalId, false, isAutoTwaActivated ? me.Twa : float.NaN );
				if( helper == null ) {
					StartCoroutine( "_onRefreshDone" );
					return;
				}
				predictionHeading = helper.NextHeading;

				startPos = helper.Position;
				refDateTimeInHours = helper.LastDeltaHours;
				sailOriginalId = helper.NextSail;
				_PlacePredictionDot( startPos, (int)sourceHour, (int)targetHour, grid );

				m_dotsCoords[sourceHour] = startPos;

				if( !m_mandatoryCoords.Contains( helper.Position ) ) {
					m_mandatoryCoords.Add( helper.Position );
				}
			}

			// Without a program, every program circle is hidden.
			var extraProgCircles = m_progCircles.Count;
			for( int j = 0; j < extraProgCircles; j++ ) {
				m_progCircles[j].gameObject.SetActive( false );
			}
		}

		// Drawing and the forced update happen in the coroutine, after the end of the frame.
		StartCoroutine( "_onRefreshDone" );
	}
	
	/// <summary>
	/// Simpler projection for another boat: a fixed sail and heading over numSteps equal steps,
	/// with wind sampled at each step's position and time. Returns null as soon as wind data is
	/// missing. Steps whose projection is missing or not finite leave the position unchanged. No
	/// points are added to the player's line lists.
	/// </summary>
	public PredictionPositionHelper GetOpponentProjectionPosition( Vector2 origPos, float startHeading, float delayHours, float offsetDelayHours, int numSteps, float origDeltaHours, Constants.SailsId origSailId, bool isProgRegulOn = false, float forcedTWA = float.NaN ) {
		var delayStep = delayHours / numSteps;

		Vector2? projCoords = Vector2.zero;

		var coords = origPos;
		var windManager = Game.Instance.WindsManager;

		var original_pred_timeVal = windManager.StartDeltaHours;

		var utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ).Hours;
		float pred_timeVal = original_pred_timeVal + offsetDelayHours;
		
		float delayHoursForStep;
		WindData? windData;
		WindData windDataValue;

		var sailId = origSailId;
		var finalHeading = startHeading;

		for( var j = 0; j < numSteps; j++ ) {
			delayHoursForStep = delayStep * j + offsetDelayHours;
			pred_timeVal = original_pred_timeVal + delayHoursForStep;
			windData = Game.Instance.WindsManager.GetWindData( coords.y, coords.x, pred_timeVal );

			if( !windData.HasValue ) {
				return null;
			}

			windDataValue = windData.Value;

			var speedWind = windDataValue.SpeedKmh;
			var angleWind = MathsUtils.ClampAngle360( windDataValue.AngleDegree );

			if( j == 0 ) {
				startHeading = finalHeading;
			}

			projCoords = Game.Instance.VPPDataManager.GetProjectionForWindForecast( (int)sailId, speedWind, angleWind, coords, delayStep, finalHeading );
			if( !projCoords.HasValue ) {
				continue;
			}
			
			if( float.IsNaN( projCoords.Value.x ) == false && float.IsInfinity( projCoords.Value.x ) == false && float.IsNaN( projCoords.Value.y ) == false && float.IsInfinity( projCoords.Value.y ) == false ) {
				coords = projCoords.Value;
			}
		}
		
		return new PredictionPositionHelper( coords, origPos, 0f, finalHeading, 0f, startHeading, pred_timeVal, sailId, origSailId );
	}

	/// <summary>
	/// Projects the player over delayHours in numSteps steps, starting offsetDelayHours into the
	/// forecast. It runs numSteps + 1 passes, and each pass samples wind at the current position
	/// and time and settles TWA and heading. The last pass breaks before moving, so the final
	/// heading and TWA match the wind at the end point. Returns null when the player or the wind
	/// data is missing, and the original position with NaN TWAs when the chosen sail is invalid.
	/// </summary>
	public PredictionPositionHelper GetPlayerProjectionPosition( Vector2 origPos, float startHeading, float delayHours, float offsetDelayHours, int numSteps, float origDeltaHours, Constants.SailsId origSailId, bool isProgRegulOn = false, float forcedTWA = float.NaN, bool tacking = false, bool gybing = false, bool sailChange = false ) {
		var me = Game.Instance.PlayersManager.Me;
		if( me == null ) {
			return null;
		}

		float twaForThisCase = float.IsNaN( forcedTWA ) ? me.Twa : forcedTWA;

		var delayStep = delayHours / numSteps;

		var coords = origPos;
		var windManager = Game.Instance.WindsManager;

		var original_pred_timeVal = windManager.StartDeltaHours;

		var utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ).Hours;
		var pred_timeVal = original_pred_timeVal + offsetDelayHours;

		Vector2? projCoords;

		float delayHoursForStep;
		double deltaTimeInSec;
		WindData? windData;
		WindData windDataValue;

		var sailId = origSailId;
		var finalHeading = startHeading;
		var lastProjTWA = twaForThisCase;

		bool forceTWAHeading = me.IsAutoTwaActivated;
		bool isProgOn = me.IsProgramActivated;

		for( var i = 0; i < numSteps + 1; i++ ) {
			delayHoursForStep = delayStep * i + offsetDelayHours;
			pred_timeVal = original_pred_timeVal + delayHoursForStep;
			// Seconds from now at the start of this step, used to ask whether auto sail will be
			// active at that time.
			deltaTimeInSec = Constants.kHour * delayHoursForStep;
			windData = Game.Instance.WindsManager.GetWindData( coords.y, coords.x, pred_timeVal );

			if( !windData.HasValue ) {
				return null;
			}

			windDataValue = windData.Value;

			var speedWind = windDataValue.SpeedKmh;
			var angleWind = MathsUtils.ClampAngle360( windDataValue.AngleDegree );

			bool shouldRecalculate = false;
			// The first pass decides what is held. With a forced TWA, the heading is derived from
			// it; with the given heading, TWA is derived from the wind. In program mode forcedTWA
			// counts only when regulation is on; outside program mode the boat's auto TWA flag
			// decides. Missing values fall back to 0 with an error log.
			if( i == 0 ) {
#region FIRST (ACTIVATE IT)
				if( isProgOn ) {
					if( isProgRegulOn ) {
						if( float.IsNaN( forcedTWA ) ) {
							if( float.IsNaN( finalHeading ) ) {
								Debug.LogError( "[PredictionManager][GetProjectionPosition] Neither twa nor heading is valid (j == 0)".ColorTo( Game.kColorOrange ) );
								lastProjTWA = twaForThisCase = 0;
								finalHeading = startHeading = 0;
							} else {
								lastProjTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
								startHeading = finalHeading;
							}
						} else {
							lastProjTWA = twaForThisCase = forcedTWA;
							shouldRecalculate = true;
						}
					} else {
						lastProjTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
					}
				} else {
					if( forceTWAHeading == true ) {
						if( float.IsNaN(forcedTWA) ) {
							if( float.IsNaN( finalHeading ) ) {
								Debug.LogError( "[PredictionManager][GetProjectionPosition] heading and twa are not valid (j == 0, regul on)".ColorTo( Game.kColorOrange ) );
								forcedTWA = 0;
								finalHeading = 0;
							} else {
								lastProjTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
							}
						} else {
							lastProjTWA = twaForThisCase = forcedTWA;
							shouldRecalculate = true;
						}
					} else {
						if( float.IsNaN( finalHeading ) ) {
							Debug.LogError( "[PredictionManager][GetProjectionPosition] heading is not valid (j == 0)".ColorTo( Game.kColorOrange ) );
							forcedTWA = 0;
							finalHeading = 0;
						} else {
							lastProjTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
						}
					}
				}
#endregion
			} else {
				// On later passes, with regulation in program mode or auto TWA otherwise, the
				// heading is recomputed from the held TWA as the wind turns. Otherwise the heading
				// stays and TWA follows the wind.
				if( isProgOn ) {
					shouldRecalculate = isProgRegulOn;
					if( !shouldRecalculate ) {
						forcedTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
					}
				} else {
					shouldRecalculate = forceTWAHeading;
					if( !shouldRecalculate ) {
						forcedTWA = twaForThisCase = SailUtils.GetTWA180( angleWind, finalHeading );
					}
				}
			}

			if( shouldRecalculate ) {
				finalHeading = SailUtils.GetHeading( forcedTWA, angleWind );
			}
			
			if( i == 0 ) {
				startHeading = finalHeading;
			}

			// The extra pass only refreshes TWA and heading for the end point.
			if( i == numSteps ) {
				break;
			}

			var sailControlManager = Singleton<SailControlManager>.Instance;
			if( sailControlManager != null ) {
				// When auto sail is active now and at this step's time, the best sail for the
				// current heading is picked. On the first step of a projection that starts now,
				// the choice is pushed to SailControlManager with 10 added to the id.
				if( sailControlManager.IsAutoSailActivated && me.WillAutoSailsBeActivated( Singleton<RefreshManager>.Instance.CurrentTimestampS + (long)deltaTimeInSec ) ) {
					sailId = sailControlManager.GetBestSail( true, delayHoursForStep, coords.y, coords.x, finalHeading );
					if( i == 0 && offsetDelayHours == 0 && me.AutoSailId != sailId ) {
						sailControlManager.Setup( -1, "PredictionManager.GetPlayerProjectionPosition(1)", sailId + 10, true );
					}
				} else {
					// Otherwise ids above Auto are reduced by 10 and Auto is resolved to the best
					// sail. An id that is still invalid cancels the projection.
					if( sailId > Constants.SailsId.Auto ) {
						sailId -= 10;
					} else if( sailId == Constants.SailsId.Auto ) {
						sailId = sailControlManager.GetBestSail( true, delayHoursForStep, coords.y, coords.x, finalHeading );
					}

					if( sailControlManager.IsSailValid( sailId, true ) == false ) {
						Debug.LogWarningFormat( this, "currSailId {0} is not valid, canceling projection".ColorTo( Game.kColorOrange ), sailId );
						return new PredictionPositionHelper( origPos, origPos, float.NaN, startHeading, float.NaN, startHeading, origDeltaHours, sailId, origSailId );
					}
				}
			}

			projCoords = Game.Instance.VPPDataManager.GetProjectionForWindForecast( (int)sailId, speedWind, angleWind, coords, delayStep, finalHeading, tacking, gybing, sailChange );
			if( !projCoords.HasValue ) {
				continue;
			}
			
			
			if( float.IsNaN( projCoords.Value.x ) == false && float.IsInfinity( projCoords.Value.x ) == false && float.IsNaN( projCoords.Value.y ) == false && float.IsInfinity( projCoords.Value.y ) == false ) {
				coords = projCoords.Value;
			}

			// Each new position is recorded with the hour offset at the end of its step. A
			// position equal to one already stored is skipped, which keeps both lists the same
			// length.
			if( m_allPoints.Contains( coords ) == false ) {
				m_allPoints.Add( coords );
				m_allTimesHours.Add( delayHoursForStep + delayStep );
			}
		}
		
		// pred_timeVal now equals StartDeltaHours + offsetDelayHours + delayHours, the forecast
		// time at the end point.
		return new PredictionPositionHelper( coords, origPos, lastProjTWA, finalHeading, twaForThisCase, startHeading, pred_timeVal, sailId, origSailId );
	}

	/// <summary>
	/// Estimates arrival times at each waypoint, each given as a polyline that is sailed segment by
	/// segment from now. Each waypoint also gets the great-circle distance and bearing between its
	/// first and last coordinate. hourPoints receives interpolated positions of the hour marks
	/// crossed along the way, except on the two earliest returns, which leave it untouched.
	/// </summary>
	public WaypointsETAsHelper? CalculateWaypointsETAs( List<List<Vector2>> waypointsCoords, ref WaypointsETAsHelper.HourPoints[] hourPoints, Constants.PrevisionTime maxPrevTime = Constants.PrevisionTime.Max ) {
		var waypointsCount = waypointsCoords.Count;
		if( waypointsCount == 0 ) {
			return null;
		}
		var me = Game.Instance.PlayersManager.Me;
		if( me == null ) {
			return null;
		}

		var windManager = Game.Instance.WindsManager;
		var vppData = Game.Instance.VPPDataManager;

		var isAutoSailActivated = Singleton<SailControlManager>.Instance.IsAutoSailActivated;

		DateTime?[] etas = new DateTime?[waypointsCount];
		float[] distances = new float[waypointsCount];
		float[] anglesDegrees = new float[waypointsCount];

		Vector2 pos1, pos2;
		List<Vector2> wayCoords;
		int wayCoordsCount;

		float heading, distSailsOverHeading;
		int sailId = (int)me.SailIdNoAuto;
		float eta = 0;
		WindData? weatherData;
		WindData weatherDataValue;
		float vppSpeed;
		DateTime currTime = TimeUtils.UnixTimeToDateTime( Singleton<RefreshManager>.Instance.CurrentTimestampS );

		var hourPointsList = new List<WaypointsETAsHelper.HourPoints>();
		long currTimeServerS = TimeUtils.UnixTimeStampNowServer;
		var game = Game.Instance;
		var fsm = game != null ? game.FSM : null;
		var state = fsm != null ? fsm.CurrState : null;
		var raceStartTimeServerS = state != null ? state.RaceInfos.StartDateTS + 60 : currTimeServerS; // arbitrary added time, because the weather data is in blocs of 1min30 in the past.
		double deltaRaceTimeInSec = raceStartTimeServerS > currTimeServerS ? raceStartTimeServerS - currTimeServerS : 0;

		float raceDelayInHours = (float)(deltaRaceTimeInSec / 3600d);
		float totalTimeInHours = 0;
		int hourTimeBeforeETA = 0;
		float deltaHourInHours = 0;

		// Wind time origin, shifted by any time left before the race start, as in Refresh.
		float refDateTimeInHour = windManager.StartDeltaHours + raceDelayInHours;
		int prevHourInt = 0;

		int hourCountMinusOne = Hours.Length - 1;
		var maxPrevTimeInt = Hours[hourCountMinusOne];
		bool hasFoundForHour = false;

		#region PER WAYPOINT
		for( var i = 0; i < waypointsCount; ++i ) {
			wayCoords = waypointsCoords[i];
			wayCoordsCount = wayCoords.Count;

			pos1 = wayCoords[0];
			pos2 = wayCoords[wayCoordsCount - 1];

			distances[i] = SphericalTrigo.GetDistOrthoMiles( pos1, pos2 );
			anglesDegrees[i] = SailUtils.GetAngleOrthoDegrees( pos1, pos2 );
			
			#region PER SEGMENT
			for( int j = 0; j < wayCoordsCount - 1; ++j ) {
				pos1 = wayCoords[j];
				pos2 = wayCoords[j + 1];

				// The segment heading is the great-circle bearing at its start, while its length
				// is the rhumb-line distance. Wind is read at the segment start and at the time
				// reached so far.
				heading = SailUtils.GetAngleOrthoDegrees( pos1, pos2 );
				distSailsOverHeading = SailUtils.GetDistLoxoMiles( pos1, pos2 );

				weatherData = windManager.GetWindData( pos1.y, pos1.x, refDateTimeInHour );

				if( !weatherData.HasValue ) {
					hourPoints = hourPointsList.ToArray();
					return null;
				}

				if( isAutoSailActivated ) {
					sailId = (int)Singleton<SailControlManager>.Instance.GetBestSail( true, totalTimeInHours, pos1.y, pos1.x, heading );
				}
				
				weatherDataValue = weatherData.Value;
				vppSpeed = vppData.GetVPPSpeedKnots( sailId, weatherDataValue.SpeedKmh, weatherDataValue.AngleDegree, heading );

				if( float.IsNaN( vppSpeed ) ) {
					hourPoints = hourPointsList.ToArray();
					return null;
				}
				
				// Hours for the segment are miles over knots. Example: 12 miles at 6 knots add 2
				// hours to every running time.
				eta = distSailsOverHeading / vppSpeed;

				// Zero speed gives an infinite time, so the result is returned with this waypoint
				// and all later ones unreached.
				if( float.IsInfinity( eta ) ) {
					etas[i] = null;
					hourPoints = hourPointsList.ToArray();
					return new WaypointsETAsHelper( etas, distances, anglesDegrees );
				}

				refDateTimeInHour += eta;
				totalTimeInHours += eta;
				deltaRaceTimeInSec += 3600d * eta;
				// Until the horizon mark is reached, every Hours mark whose whole hour falls
				// inside this segment gets a point interpolated by time. Example: a segment from
				// 2.5 h to 3.5 h with eta 1 gives mark 3 at ratio (3 - 2.5) / 1 = 0.5, the segment
				// midpoint.
				if( hasFoundForHour == false ) {
					if( Mathf.FloorToInt( totalTimeInHours ) > prevHourInt ) {
						hourTimeBeforeETA = prevHourInt;
						prevHourInt = Mathf.FloorToInt(totalTimeInHours );
						hasFoundForHour = prevHourInt >= maxPrevTimeInt;
						for( int h = hourTimeBeforeETA + 1; h <= prevHourInt; ++h ) {
							if( ArrayTools.Contains( Hours, h ) ) {
								float segmentRatio = (h - deltaHourInHours) / eta;
								hourPointsList.Add( new WaypointsETAsHelper.HourPoints( Vector2.LerpUnclamped( pos1, pos2, segmentRatio ), h ) );
							}
						}
					}
					deltaHourInHours = totalTimeInHours;
				}

				// Past the horizon the calculation stops. The waypoint gets an arrival time only
				// if this was its last segment, and none otherwise.
				if( Constants.GetClosestPrevTime( totalTimeInHours ) > maxPrevTime ) {
					if( j == wayCoordsCount - 2 ) {
						currTime = currTime.AddHours( eta );
						etas[i] = currTime;
					} else {
						etas[i] = null;
					}
					hourPoints = hourPointsList.ToArray();
					return new WaypointsETAsHelper( etas, distances, anglesDegrees );
				}

				currTime = currTime.AddHours( eta );
			}
			#endregion

			etas[i] = currTime;
			
			// Whether auto sail applies is re-evaluated for the time at which the next waypoint's
			// path begins.
			isAutoSailActivated = me.WillAutoSailsBeActivated( Singleton<RefreshManager>.Instance.CurrentTimestampS + (long)deltaRaceTimeInSec );
		}
		#endregion

		hourPoints = hourPointsList.ToArray();
		return new WaypointsETAsHelper( etas, distances, anglesDegrees );
	}

	/// <summary>
	/// Stops pending refresh coroutines, deactivates the markers and the line, and drops the
	/// coordinates they follow.
	/// </summary>
	private void _DoHide() {
		StopAllCoroutines();
		
		m_isShowing = false;

		_HideInterestPoints( true );
		
		if( m_dotLine != null ) {
			m_dotLine.SetEnabled( false );
		}

		m_mandatoryCoords.Clear();
		m_dotsCoords.Clear();
	}

	/// <summary>
	/// Markers are deactivated rather than destroyed, so later refreshes reuse them. A list is
	/// cleared only when every entry compares to null, which Unity does for destroyed objects, such
	/// as after a scene change.
	/// </summary>
	private void _HideInterestPoints( bool shouldRefreshProg = true ) {
		var canClear = true;

		if( shouldRefreshProg ) {
			foreach( var progDot in m_progCircles ) {
				if( progDot != null ) {
					canClear = false;
					progDot.SetActive( false );
				}
			}
			if( canClear ) {
				m_progCircles.Clear();
			}
		}

		canClear = true;
		foreach(var dot in m_dots.Values) {
			if( dot != null ) {
				canClear = false;
				dot.SetActive( false );
			}
		}
		if( canClear ) {
			m_dots.Clear();
		}

		canClear = true;
		foreach( var windSock in m_windSocks ) {
			if( windSock != null && windSock.gameObject != null ) {
				canClear = false;
				windSock.gameObject.SetActive( false );
			}
		}
		if( canClear ) {
			m_windSocks.Clear();
		}
	}
	
	/// <summary>
	/// Builds the dotted line from the projected points. The boat's current position comes first,
	/// then every tenth point, each followed by any mandatory points in its ten-point window, so
	/// hour marks and program changes always get a vertex. Each hour dot and program circle is then
	/// shown only if the line covers its hour.
	/// </summary>
	private void _DrawPredictionLine() {
		var grid = _Grid;
		if( grid == null ) {
			return;
		}

		var me = Game.Instance.PlayersManager.Me;
		if( me == null ) {
			return;
		}

		var mandatoryIdxes = new List<int>(); // a list of the indexes of the mandatory points, as we need them (alwyas on screen when possible) 
		var mandatoryCoords = new List<Vector2>( m_mandatoryCoords );
		var pointsCount = m_allPoints.Count;
		int i;
		// Mandatory coordinates are matched with a single forward scan, so they must appear in
		// m_allPoints in the same order as in m_mandatoryCoords.
		for( i = 0; i < pointsCount; ++i ) {
			if( mandatoryCoords.Count == 0 ) {
				break;
			}
			if( m_allPoints[i].x == mandatoryCoords[0].x && m_allPoints[i].y == mandatoryCoords[0].y ) {
				mandatoryIdxes.Add( i );
				mandatoryCoords.RemoveAt( 0 );
			}
		}

		int step = 10;
		Vector2 pos2D;
		// Capacity is ceil(n / 10) sampled points, plus the start vertex, plus one vertex per
		// mandatory point. Example: 25 points and 3 mandatory points give 3 + 1 + 3 = 7.
		var valsCount = (int)Mathf.Ceil( m_allPoints.Count / (float)step ) + 1 + mandatoryIdxes.Count;
		var vals3D = new Vector3[valsCount];
		float[] valRefsInHours = new float[valsCount];

		// Vertex 0 is the boat's current position at hour 0, and its w component gives the depth
		// used for every other vertex.
		var arrivalWorldPos3D = grid.GetWorldPos3DFromCoordWithOffset( me.Latitude, me.Longitude, float.NaN, 0f );
		var arrivalWorldZ = arrivalWorldPos3D.w;
		vals3D[0] = (Vector3)arrivalWorldPos3D + m_grid.WorldOffset;

		int j;
		int tmpIdx;
		for( j = 0, i = 1; j < pointsCount; ++i ) {
			pos2D = m_allPoints[j];
			vals3D[i] = (Vector3)grid.GetWorldPos3DFromCoordWithOffset( pos2D.y, pos2D.x, arrivalWorldZ, DEFAULT_DOT_Y ) + m_grid.WorldOffset;
			valRefsInHours[i] = m_allTimesHours[j];
			
			// A mandatory index equal to j is added again right after the sampled point at j.
			for( ; mandatoryIdxes.Count > 0 && mandatoryIdxes[0] >= j && mandatoryIdxes[0] < j + step; mandatoryIdxes.RemoveAt( 0 ) ) {
				i++;
				tmpIdx = mandatoryIdxes[0];
				pos2D = m_allPoints[tmpIdx];
				vals3D[i] = (Vector3)grid.GetWorldPos3DFromCoordWithOffset( pos2D.y, pos2D.x, arrivalWorldZ, DEFAULT_DOT_Y ) + m_grid.WorldOffset;
				valRefsInHours[i] = m_allTimesHours[tmpIdx];
			}
			j += step;
		}
		
		if( m_predictionContainerTransform == null ) {
			var contGO = GameObject.FindWithTag("PredictionContainer");
			if( contGO != null ) {
				m_predictionContainerTransform = contGO.transform;
			}
		}
		
		if( m_dotLine == null ) {
			m_dotLine = new PredictionDotLine();
			m_dotLine.CanShorten = true;
		}

		// The line is hidden when the map is zoomed far out or when the view centre is more than
		// 6000 miles from the boat.
		if( grid.ZoomPercent <= 0.005f || SphericalTrigo.GetDistOrthoMiles( m_grid.GetViewCenterCoord(), me.Coords ) > 6000 ) {
			m_dotLine.SetEnabled( false );
		} else {
			m_dotLine.EnableAndReset( "Prefabs/Misc/DotArrival", valRefsInHours, vals3D, "Prefabs/Misc/Dot", "Prefabs/Misc/DotCollision", DEFAULT_DOT_Y, grid.ResolutionRatioMultiplier, grid.Resolution <= 2, m_predictionContainerTransform, 0.1f, 0f, 0u, false, true, new Color[] { Color.white });
		}
		
		GameObject dotPrediction;
		var hoursCount = Hours.Length;
		// Dots are keyed by start hour but labelled with the next hour, hence HoursPlusOne[i + 1].
		for( i = 0; i < hoursCount; ++i ) {
			if( m_dots.TryGetValue( Hours[i],out dotPrediction ) ) {
				if( m_dotLine.IsHourIncluded( HoursPlusOne[i+1] ) == false ) {
					dotPrediction.SetActive( false );
				} else {
					dotPrediction.SetActive( m_isShowing );
				}
			}
		}

		var progs = Singleton<ProgramControlManager>.Instance.ProgList;
		var progCount = progs.Count;
		// Circles are matched to entries by index, so nothing is shown while fewer circles exist
		// than entries.
		if( progCount > m_progCircles.Count ) {
			return;
		}

		ProgData prog;
		var windManager = Game.Instance.WindsManager;
		// Program circles are checked against their entry time minus the current time of day in
		// hours.
		var currentTimeInHours = (float)TimeUtils.UnixTimeToDateTime( Singleton<RefreshManager>.Instance.CurrentTimestampS ).TimeOfDay.TotalHours;
		for( i = 0; i < progCount; ++i ) {
			dotPrediction = m_progCircles[i];
			if( dotPrediction != null ) {
				prog = progs[i];
				if(m_dotLine.IsHourIncluded( prog.NumHours - currentTimeInHours ) == false ) {
					dotPrediction.SetActive( false );
				} else {
					dotPrediction.SetActive( m_isShowing );
				}
			}
		}
	}

	/// <summary>
	/// Reuses the circle at this index, or creates one from Resources and parents it under the
	/// tagged container when that container is found. Circle names are 1-based.
	/// </summary>
	private void _PlacePredictionCircle( MapDisplayGrid grid, int index, Vector2 position ) {
		GameObject progCircle;

		if( index >= m_progCircles.Count ) {
			progCircle = Instantiate( Resources.Load( "Prefabs/Map/Prediction/ProgCircle" ) ) as GameObject;
			m_progCircles.Add( progCircle );
			if( m_predictionContainerTransform == null ) {
				var contGO = GameObject.FindWithTag( "PredictionContainer" );
				if( contGO != null ) {
					m_predictionContainerTransform = contGO.transform;
					progCircle.transform.parent = m_predictionContainerTransform;
				}
			} else {
				progCircle.transform.parent = m_predictionContainerTransform;
			}
		} else {
			progCircle = m_progCircles[index];
		}
		progCircle.transform.localScale = Vector3.one * (5 * grid.ResolutionRatioMultiplier);

		progCircle.name = "Prog_circle_" + (index + 1);

		var progDot = progCircle.GetComponent<ProgDot>();
		progDot.Index = index;
		progCircle.transform.position = grid.GetWorldPos3DFromCoord( position.y, position.x, DEFAULT_DOT_PROG_Y, true ) + m_grid.WorldOffset;
	}

	/// <summary>
	/// Hour dot for the interval that starts at hour; it is created once per hour and then reused.
	/// Next hours 12, 24 and 72 use the circled prefab. The label's collider is fitted to the text
	/// bounds so DoUpdate can detect overlapping labels, and an empty label gets no collider. The
	/// dot is left inactive until _DrawPredictionLine activates it once the line reaches its hour.
	/// </summary>
	private void _PlacePredictionDot( Vector3 position, int hour, int nextHour, MapDisplayGrid grid ) {
		GameObject dotPrediction;

		if( !m_dots.TryGetValue( hour, out dotPrediction ) ) {
			dotPrediction = Instantiate( Resources.Load( "Prefabs/Map/Prediction/" + ( nextHour == 12 || nextHour == 24 || nextHour == 72  ? "PredictionDotCircle" : "PredictionDot") ) ) as GameObject;
			m_dots[hour] = dotPrediction;

			dotPrediction.name = "Dot_prediction_" + nextHour;
			var textMesh = dotPrediction.GetComponentInChildren<TextMeshPro>();
			textMesh.text = Constants.GetLabelTextFromPrevTime(nextHour);
			textMesh.ForceMeshUpdate();

			var dotRelatedCollider = dotPrediction.GetComponentInChildren<BoxCollider>();

			dotRelatedCollider.center = textMesh.transform.localPosition;
			if( !string.IsNullOrEmpty( textMesh.text ) ) {
				dotRelatedCollider.size = new Vector3( textMesh.textBounds.size.x, textMesh.textBounds.size.y, 20 );
			} else {
				dotRelatedCollider.enabled = false;
			}

			if( m_predictionContainerTransform == null ) {
				var contGO = GameObject.FindWithTag( "PredictionContainer" );
				if( contGO != null ) {
					m_predictionContainerTransform = contGO.transform;
					dotPrediction.transform.parent = m_predictionContainerTransform;
				}
			} else {
				dotPrediction.transform.parent = m_predictionContainerTransform;
			}
		}

		dotPrediction.transform.localScale = Vector3.one * (0.25f * grid.ResolutionRatioMultiplier);

		dotPrediction.GetComponentInChildren<MeshRenderer>().material.color = Color.white;

		// The z component is dropped, and the stored coordinate drives repositioning in DoUpdate.
		m_dotsCoords[hour] = position;

		dotPrediction.transform.position = grid.GetWorldPos3DFromCoord( position.y, position.x, DEFAULT_DOT_HOUR_Y, true ) + m_grid.WorldOffset;
		dotPrediction.SetActive( false );
	}


	/// <summary>
	/// Entering the in-game scene discards references to objects of the previous scene. It also
	/// subscribes to control updates, so any heading, sail or program change refreshes the
	/// prediction. Any other scene only hides a visible prediction.
	/// </summary>
	private void _OnSceneLoaded( string name ) {
		if( name == "InGame" ) {
			m_predictionContainerTransform = null;
			m_dots = new Dictionary<int, GameObject>();
			m_dotsCoords = new Dictionary<float, Vector2>();
			m_progCircles = new List<GameObject>();
			m_windSocks = new List<WindSock>();
			m_grid = null;
			if( m_dotLine != null ) {
				m_dotLine.Clear( false );
				m_dotLine = null;
			}
			
			Singleton<HeadingControlManager>.Instance.AddUpdateListener( _OnActionUpdate );
			Singleton<SailControlManager>.Instance.AddUpdateListener( _OnActionUpdate );

			Singleton<ProgramControlManager>.Instance.AddUpdateListener( _OnActionUpdate );
			Singleton<ProgramControlManager>.Instance.AddSelectAndUpdateEventListener( _OnActionAndIndexUpdate );
			Singleton<ProgramControlManager>.Instance.AddSelectIndexEventListener( _OnIndexUpdate );
			return;
		}
		if( m_isShowing ) {
			_DoHide();
		}
	}
	
	/// <summary>
	/// Draws the line or hides the prediction, then waits until the end of the frame before forcing
	/// DoUpdate. Only after that may the next unforced Refresh run.
	/// </summary>
	private IEnumerator _onRefreshDone() {
		if( m_isShowing ) {
			_DrawPredictionLine();
		} else {
			_DoHide();
		}
		yield return new WaitForEndOfFrame();

		DoUpdate( true );

		m_isRefreshing = false;
	}

	/// <summary>
	/// A change of the selected program entry shows the prediction, refreshes it even if a refresh
	/// is running, and starts auto-hide.
	/// </summary>
	private void _OnIndexUpdate( int index ) {
		Show( true, true, true );
	}

	/// <summary>
	/// Ignores actions that carry neither a value nor a list of values; any other action forces a
	/// refresh with auto-hide.
	/// </summary>
	private void _OnActionUpdate( BoatAction boatAction ) {
		if( boatAction == null || float.IsNaN( boatAction.value ) && ( boatAction.values == null || boatAction.values.Length == 0 ) ) {
			return;
		}
		Show( true, true, true );
	}

	private void _OnActionAndIndexUpdate( int index, BoatAction boatAction ) {
		if( boatAction == null || float.IsNaN( boatAction.value ) && (boatAction.values == null || boatAction.values.Length == 0 ) ) {
			return;
		}
		Show( true, true, true );
	}
}
