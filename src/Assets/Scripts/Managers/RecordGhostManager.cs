/*
 * Places replay ghost boats, the race leader and the local player's own earlier attempt, on the
 * course at the spot they held after the same elapsed time. Setup starts a coroutine that clears
 * old ghosts, fetches both tracks from GameSparks, adds each ghost to PlayersManager and then
 * calls Refresh once. Refresh then interpolates each ghost along its recorded trajectory, using
 * the time since the current attempt began, and asks StateInGame to redraw the boats. Ghosts are
 * destroyed once the leg has ended or setup runs again.
 */
using UnityEngine;

public class RecordGhostManager : Singleton<RecordGhostManager>
{
	/// <summary>
	/// Result of the trajectory lookup. Coords.y is logged as latitude and Coords.x as longitude.
	/// </summary>
	public struct Position
	{
		public Vector2 Coords;
		public float Heading;

		public Position(Vector2 coords, float heading)
		{
			Coords = coords;
			Heading = heading;
		}
	}

	#region Variables
	private PlayerGhost m_ghostPlayerBest = null;
	private PlayerGhost m_ghostPlayerMe = null;

	private Services.GameSparks.ResponseGetGhostTracks m_boatTracksData = null;

	/// <summary>
	/// Only set at the end of a successful _Setup. Until then Refresh does nothing, so a half-built
	/// ghost set is never positioned.
	/// </summary>
	private bool m_isSetup = false;

	private PlayerMe m_playerMe = null;
	#endregion
	#region Accessors
	public PlayerGhost GhostPlayerBest { get { return m_ghostPlayerBest; } }
	public PlayerGhost GhostPlayerMe { get { return m_ghostPlayerMe; } }
	/// <summary>
	/// Looks up the local player lazily and caches it once found. While Game or its PlayersManager
	/// is missing it returns null and tries again on the next access.
	/// </summary>
	private PlayerMe _Me { get { if (m_playerMe == null) { Game g = Game.Instance; m_playerMe = (g != null ? g.PlayersManager : null)?.Me; } return m_playerMe; } }
	#endregion
	#region Public Methods
	public void Setup()
	{
		// Stops any earlier _Setup still waiting on GameSparks, so two runs cannot each add their
		// own set of ghosts.
		StopAllCoroutines();
		StartCoroutine(_Setup());
	}

	public void Refresh(float animTimeS = 1.0f)
	{
		if (!m_isSetup)
			return;

		Game game = Game.Instance;
		FSM fsm = game != null ? game.FSM : null;
		StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
		if (stateInGame != null && stateInGame.RaceInfos != null && stateInGame.RaceInfos.status == LegStatus.ended)
		{
			_DestroyGhosts();
			return;
		}

		if (_Me == null || _Me.BoatState == null || !_Me.BoatState.legStartDate.HasValue)
		{
			Debug.LogWarning("[RecordGhostManager][Refresh] Current player not propely init".ColorTo("ffce00ff"), this);
			return;
		}

		if (_Me.trajectoryPoints != null && _Me.trajectoryPoints.Count > 0)
		{
			// Ghost time is measured from the first point of the player's current track. Once the
			// player has arrived the start is 0, so the elapsed time equals the current Unix time
			// in ms and every ghost lands on its final point or the leg end.
			long attemptStartDateMS = _Me.State == StateInRace.arrived ? 0 : _Me.trajectoryPoints[0].timeStamp;

			bool refreshed = false;
			// _Refresh comes before the || so that it runs for both ghosts. With the operands
			// swapped, the second ghost would be skipped once the first had refreshed.
			refreshed = _Refresh(m_ghostPlayerBest, attemptStartDateMS) || refreshed;
			refreshed = _Refresh(m_ghostPlayerMe, attemptStartDateMS) || refreshed;

			// With no ghost updated, for example in reduced mode where none are created, the boats
			// are not redrawn.
			if (!refreshed)
				return;

			if (stateInGame != null && stateInGame.RaceCourseDisplayManager != null)
			{
				stateInGame.ResetBoatByUser(m_ghostPlayerBest, true, animTimeS, false);
				stateInGame.ResetBoatByUser(m_ghostPlayerMe, true, animTimeS, false);
			}
		}
	}

	private bool _Refresh(PlayerGhost ghostPlayer, long attemptStartDateMS)
	{
		if (ghostPlayer == null || ghostPlayer.BoatState == null || ghostPlayer.BoatState.legStartDate.HasValue)
			return false;

		FSM fsm = Game.Instance.FSM;
		StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
		if (stateInGame == null)
		{
			Debug.LogWarning("[RecordGhostManager][_Refresh] Current FSM's StateInGame not found".ColorTo("ffce00ff"), this);
			return false;
		}

		// Setting up Anchor race start coordinates
		Vector2 raceStartCoord = Vector2.zero;
		Vector2 raceEndCoord = Vector2.zero;
		float raceStartHeading = 0.0f;
		float raceEndHeading = 0.0f;

		PlayerMe me = _Me;
		if (me != null)
		{
			raceStartCoord = me.Coords;
			raceStartHeading = me.Heading;
		}

		LegInfos legInfos = stateInGame.EnterRaceData.LegInfos;
		if (legInfos != null)
		{
			raceEndCoord = legInfos.end.Coords;
			raceEndHeading = legInfos.end.heading;
		}

		// Server time is in seconds, so it is scaled to ms before the attempt start is subtracted.
		long raceTimeMS = TimeUtils.UnixTimeStampNowServer * 1000 - attemptStartDateMS;

		Position pos = _GetCoordPositionFromRaceTime(
			raceStartCoord, raceStartHeading,
			raceEndCoord, raceEndHeading,
			stateInGame.RaceInfos.startDate,
			ghostPlayer.trajectoryPoints,
			raceTimeMS
			);

		ghostPlayer.Coords = pos.Coords;
		ghostPlayer.Heading = pos.Heading;
		Debug.LogFormat("Ghost {4} | id {0} | coord : ( lat : {1}, lon : {2} ) | heading : {3}°".ColorTo("7a92ffff"),
			ghostPlayer.Id.ColorTo("addb00ff"), ghostPlayer.Coords.y.ToString().ColorTo("addb00ff"), ghostPlayer.Coords.x.ToString().ColorTo("addb00ff"), ghostPlayer.Heading.ToString().ColorTo("addb00ff"),
			ghostPlayer.IsLeader ? "leader" : "player"
			);

		return true;
	}
	#endregion
	#region Private Methods
	private System.Collections.IEnumerator _Setup()
	{
		// Clears the readiness flag and the previous response. The WaitUntil below depends on
		// m_boatTracksData going from null to a value.
		m_isSetup = false;
		m_boatTracksData = null;


		Game g = Game.Instance;
		PlayersManager playersManager = g != null ? g.PlayersManager : null;
		if (playersManager == null)
		{
			Debug.LogError("[RecordGhostManager][_Setup] PlayersManager could not be found".ColorTo("ff4000ff"), this);
			yield break;
		}

		_DestroyGhosts();

		GameSparksManager gs = g.GameSparksManager;
		if (gs == null)
		{
			Debug.LogError("[RecordGhostManager][_Setup] GameSparksManager could not be found".ColorTo("ff4000ff"), this);
			yield break;
		}

		FSM fsm = g.FSM;
		StateInGame currentState = fsm != null ? fsm.CurrState as StateInGame : null;
		if (currentState == null)
		{
			Debug.LogError("[RecordGhostManager][_Setup] Current FSM's StateInGame not found".ColorTo("ff4000ff"), this);
			yield break;
		}

		if (_Me == null || _Me.BoatState == null)
		{
			Debug.LogError("[RecordGhostManager][_Setup] Could not find current player's boat state".ColorTo("ff4000ff"), this);
			yield break;
		}

		int raceId = currentState.RaceInfos.raceId;
		int legNum = currentState.RaceInfos.legNum;

		ReducedModeManager reducedModeManager = g != null ? g.ReducedModeManager : null;
		if (reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
		{
			gs.GetBoatTracks
			(
				(Services.GameSparks.ResponseGetGhostTracks response) =>
				{
					if (response == null)
					{
						// A null response is replaced with an invalid default so the field still
						// becomes non-null and the wait below ends.
						response = new Services.GameSparks.ResponseGetGhostTracks().FromDefault();
						response.IsValid = false;
					}
					m_boatTracksData = response;
				},
				raceId, legNum
			);

			yield return new WaitUntil(() => m_boatTracksData != null);

			if (!m_boatTracksData.IsValid)
			{
				Debug.LogError("[RecordGhostManager][_Setup] Invalid boat track data".ColorTo("ff4000ff"), this);
				yield break;
			}

			// Initialize leader
			if (m_boatTracksData.LeaderTrack != null && !string.IsNullOrEmpty(m_boatTracksData.LeaderId) && m_boatTracksData.LeaderBoatNullable.HasValue)
			{
				DataBoatState dataBoatState = new DataBoatState();
				dataBoatState._id.race_id = raceId;
				dataBoatState._id.leg_num = legNum;
				// The "_ghost" suffix keeps the ghost's id apart from the real user's id inside
				// PlayersManager.
				dataBoatState._id.user_id = string.Format("{0}_ghost", m_boatTracksData.LeaderId);
				dataBoatState.boat = m_boatTracksData.LeaderBoatNullable.Value;

				m_ghostPlayerBest = playersManager.Add(dataBoatState, PlayerType.Ghost, null, m_boatTracksData.LeaderName) as PlayerGhost;
				m_ghostPlayerBest.trajectoryPoints = m_boatTracksData.LeaderTrack;
				m_ghostPlayerBest.IsLeader = true;
			}
			else
			{
				Debug.Log("[RecordGhostManager][_Setup] leader boat not set".ColorTo("7a92ffff"));
			}

			// Initialize me
			if (m_boatTracksData.MyTrack != null)
			{
				// The local player's ghost is skipped when they are the leader and a leader ghost
				// already exists, so that the same boat is not shown twice.
				if (m_ghostPlayerBest == null || _Me.Id != m_boatTracksData.LeaderId)
				{
					DataBoatState dataBoatState = new DataBoatState();
					dataBoatState._id.race_id = raceId;
					dataBoatState._id.leg_num = legNum;
					dataBoatState._id.user_id = string.Format("{0}_ghost", _Me.Id);
					dataBoatState.boat = _Me.BoatState.boat;

					DataPlayerDetails myDetails = g.PlayerDetails;
					m_ghostPlayerMe = playersManager.Add(dataBoatState, PlayerType.Ghost, null, myDetails != null ? myDetails.DisplayName : null) as PlayerGhost;
					m_ghostPlayerMe.trajectoryPoints = m_boatTracksData.MyTrack;
					m_ghostPlayerMe.IsLeader = false;
				}
			}
		}

		// Also reached in reduced mode, where no ghosts are fetched. Refresh then finds null
		// ghosts and returns without redrawing.
		m_isSetup = true;

		Refresh(0.0f);
	}

	private Position _GetCoordPositionFromRaceTime(Vector2 origCoord, float origHeading, Vector2 endCoord, float endHeading, long startDateMS, System.Collections.Generic.List<TrajectoryPoint> trajectoryPoints, long raceTimeMS)
	{
		// With no points, the ghost stays at the player's coordinates and heading.
		Vector2 outCoord = origCoord;
		float outHeading = origHeading;

		int pointCount = trajectoryPoints != null ? trajectoryPoints.Count : 0;
		if (pointCount > 0)
		{
			TrajectoryPoint pointStart;
			TrajectoryPoint pointEnd = trajectoryPoints[0];

			long timeCurrBoatMS = 0;
			long timeEndBoatMS = 0;
			int i = 1;
			for (; i < pointCount; ++i)
			{
				pointStart = pointEnd;
				pointEnd = trajectoryPoints[i];

				timeCurrBoatMS = timeEndBoatMS;
				// Track times are made relative to the first point, which puts them on the same
				// scale as raceTimeMS.
				timeEndBoatMS = pointEnd.timeStamp - trajectoryPoints[0].timeStamp;

				if (timeEndBoatMS < raceTimeMS)
					continue;

				// Compute interpolated coordinates
				float time = (raceTimeMS - timeCurrBoatMS) / (float)(timeEndBoatMS - timeCurrBoatMS);
				outCoord = Vector2.Lerp(pointStart.Coords, pointEnd.Coords, time);
				// Heading follows the direction of the current segment and is not interpolated.
				outHeading = SailUtils.GetAngleOrthoDegrees(pointStart.Coords, pointEnd.Coords);
				break;
			}

			// Finished
			if (i == pointCount)
			{
				outCoord = endCoord;
				outHeading = endHeading;
			}
		}

		return new Position(outCoord, outHeading);
	}

	private void _DestroyGhosts()
	{
		Game g = Game.Instance;
		PlayersManager playersManager = g != null ? g.PlayersManager : null;

		if (m_ghostPlayerBest != null)
		{
			// The trajectory line is cleared before its GameObject is destroyed, and the ghost is
			// removed from PlayersManager even when it has no GameObject.
			if (m_ghostPlayerBest.BoatGameObject != null)
			{
				BoatTrajectoryLine line = m_ghostPlayerBest.BoatGameObject.GetComponent<BoatTrajectoryLine>();
				if (line != null)
					line.Clear();

				Destroy(m_ghostPlayerBest.BoatGameObject);
			}
			if (playersManager != null)
				playersManager.RemoveById(m_ghostPlayerBest.Id, false);
			m_ghostPlayerBest = null;
		}

		if (m_ghostPlayerMe != null)
		{
			if (m_ghostPlayerMe.BoatGameObject != null)
			{
				BoatTrajectoryLine line = m_ghostPlayerMe.BoatGameObject.GetComponent<BoatTrajectoryLine>();
				if (line != null)
					line.Clear();

				Destroy(m_ghostPlayerMe.BoatGameObject);
			}
			if (playersManager != null)
				playersManager.RemoveById(m_ghostPlayerMe.Id, false);
			m_ghostPlayerMe = null;
		}
	}
	#endregion
}
