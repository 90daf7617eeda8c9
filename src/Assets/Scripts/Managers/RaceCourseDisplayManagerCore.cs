using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// The race on the map (StateInGame): the course, the checkpoints and gates, the start and finish lighthouses,
/// the boats of the race players in their containers, their tracks, and which boat is pointed.
/// </summary>
public class RaceCourseDisplayManager
{
	private const string BOAT_PREFAB_PATH = "Prefabs/Boat/BoatDisplay";

	private MapDisplayGrid m_grid;
	private GameObject m_friendsBoatsContainer;
	private GameObject m_otherBoatsContainer;
	private GameObject m_myBoatContainer;
	private GameObject m_ghostBoatsContainer;
	private GameObject m_nearBoatsContainer;

	private Dictionary<string, BoatDisplay> m_boats = new Dictionary<string, BoatDisplay>();
	private List<BoatDisplay> m_sortedBoats = new List<BoatDisplay>();
	// Players whose track is shown besides mine and the ghosts' (touched on the map)
	private HashSet<string> m_selectedPlayerIds = new HashSet<string>();
	private List<CheckpointsHelper> m_checkpoints = new List<CheckpointsHelper>();
	private List<GateHelper> m_gates = new List<GateHelper>();
	private RaceCourseTrajectory m_courseTrajectory;
	private int m_maxBoats = int.MaxValue;

	// Last Update's parameters, for Update()
	private float m_scale = 1f;
	private bool m_shouldShowDetails = true;

	public RaceCourseDisplayManager(MapDisplayGrid grid, GameObject friendsBoatsContainer, GameObject otherBoatsContainer, GameObject myBoatContainer, GameObject ghostBoatsContainer, GameObject nearBoatsContainer)
	{
		m_grid = grid;
		m_friendsBoatsContainer = friendsBoatsContainer;
		m_otherBoatsContainer = otherBoatsContainer;
		m_myBoatContainer = myBoatContainer;
		m_ghostBoatsContainer = ghostBoatsContainer;
		m_nearBoatsContainer = nearBoatsContainer;
	}

	#region Accessors
	public bool IsInitializing { get; private set; }

	// The finish line when the race ends on a line (the last gate)
	public CoordSegment? LastGateSegment
	{
		get
		{
			for (int i = 0; i < m_gates.Count; i++)
			{
				if (m_gates[i].IsLast)
					return m_gates[i].CoordSegment;
			}
			return null;
		}
	}

	// Record races: my boat has reached the finish
	public bool RecordOnly_IsArrived
	{
		get
		{
			PlayerMe me = _Me;
			LegInfos legInfos = _LegInfos;
			StateInGame state = _State;
			if (me == null || legInfos == null || state == null || state.RaceInfos.raceType != RaceType.record)
				return false;
			if (me.State >= StateInRace.arrived)
				return true;
			if (!me.HasValidatedAllCheckpoints)
				return false;
			return legInfos.end.radius > 0f && SphericalTrigo.GetDistOrthoMiles(me.Coords, legInfos.end.Coords) <= legInfos.end.radius;
		}
	}

	private static StateInGame _State
	{
		get { return Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null; }
	}

	private static LegInfos _LegInfos
	{
		get { StateInGame state = _State; return state != null && state.EnterRaceData != null ? state.EnterRaceData.LegInfos : null; }
	}

	private static PlayerMe _Me
	{
		get { return Game.Instance != null && Game.Instance.PlayersManager != null ? Game.Instance.PlayersManager.Me : null; }
	}
	#endregion

	#region Setup
	/// <summary>
	/// Builds the course, checkpoints and gates, then the boats (at most maxBoats), and calls onLoaded
	/// </summary>
	public void Init(float scale, Action onLoaded, float animationTimeS, int maxBoats)
	{
		IsInitializing = true;
		m_scale = scale;
		m_maxBoats = maxBoats;

		LegInfos legInfos = _LegInfos;
		if (m_courseTrajectory == null)
			m_courseTrajectory = UnityEngine.Object.FindObjectOfType<RaceCourseTrajectory>();
		if (m_courseTrajectory != null && legInfos != null)
			m_courseTrajectory.Reset(legInfos.CourseCoords);

		_CreateCheckpointsAndGates(legInfos);

		PlayersManager playersManager = Game.Instance.PlayersManager;
		List<PlayerBase> players = playersManager != null ? playersManager.AllPlayers : new List<PlayerBase>();
		for (int i = 0; i < players.Count; i++)
			ResetBoatByPlayer(players[i], true, animationTimeS, true);
		SortCurrentBoats();

		IsInitializing = false;
		if (onLoaded != null)
			onLoaded();
	}

	public void Dispose()
	{
		foreach (BoatDisplay boat in m_boats.Values)
		{
			if (boat != null)
				UnityEngine.Object.Destroy(boat.gameObject);
		}
		m_boats.Clear();
		m_sortedBoats.Clear();
		m_selectedPlayerIds.Clear();
		_DisposeCheckpointsAndGates();
	}

	private void _CreateCheckpointsAndGates(LegInfos legInfos)
	{
		_DisposeCheckpointsAndGates();
		List<CheckpointInfos> checkpoints = legInfos != null ? legInfos.checkpoints : null;
		int count = checkpoints != null ? checkpoints.Count : 0;
		PlayerMe me = _Me;
		Transform container = m_courseTrajectory != null ? m_courseTrajectory.Container : null;
		int maxGroup = 0;
		for (int i = 0; i < count; i++)
			maxGroup = Mathf.Max(maxGroup, checkpoints[i].group);

		for (int i = 0; i < count; i++)
		{
			CheckpointInfos infos = checkpoints[i];
			if (infos.display == CheckpointInfos.Display.none || me == null)
				continue;
			CheckpointsHelper helper = new CheckpointsHelper(infos, checkpoints, m_grid, container, me, infos.group);
			m_checkpoints.Add(helper);
			if (helper.IsGate)
			{
				List<Vector2> coords = new List<Vector2> { infos.start.ToVector2(), infos.end.ToVector2() };
				VectorLine line = new VectorLine("Gate_" + infos.id, new List<Vector3>(2), 2f);
				if (container != null)
					line.rectTransform.SetParent(container, false);
				m_gates.Add(new GateHelper { Number = infos.id, Line = line, Coords = coords, CheckpointHelper = helper, IsLast = infos.group == maxGroup });
			}
		}
	}

	private void _DisposeCheckpointsAndGates()
	{
		for (int i = 0; i < m_checkpoints.Count; i++)
			m_checkpoints[i].Dispose();
		m_checkpoints.Clear();
		for (int i = 0; i < m_gates.Count; i++)
			m_gates[i].Dispose();
		m_gates.Clear();
	}
	#endregion

	#region Update
	public void Update()
	{
		Update(m_scale, true, false, 0f, m_shouldShowDetails);
	}

	/// <summary>
	/// Places the boats (and, unless boatsOnly, the checkpoints, gates and lighthouses) for the map's current view
	/// </summary>
	public void Update(float scale, bool shouldForce, bool boatsOnly, float animationTimeS, bool shouldShowDetails)
	{
		m_scale = scale;
		m_shouldShowDetails = shouldShowDetails;

		PlayersManager playersManager = Game.Instance.PlayersManager;
		List<PlayerBase> players = playersManager != null ? playersManager.AllPlayers : new List<PlayerBase>();
		for (int i = 0; i < players.Count; i++)
			ResetBoatByPlayer(players[i], false, animationTimeS, false);

		if (boatsOnly)
			return;

		UpdateCheckpointsAndGates();
		_PlaceLightHouse("LightHouseStart", _LegInfos != null ? _LegInfos.start.Coords : (Vector2?)null);
		_PlaceLightHouse("LightHouseFinish", _LegInfos != null ? _LegInfos.end.Coords : (Vector2?)null);
		if (shouldForce)
			ForceRaceTrajectoryUpdate();
	}

	public void UpdateBoatsRotationOnly(bool shouldUseHeading)
	{
		foreach (BoatDisplay boat in m_boats.Values)
		{
			if (boat != null && boat.Player != null && shouldUseHeading)
				boat.SetRotation(new Vector3(0f, boat.Player.Heading, 0f));
		}
	}

	/// <summary>
	/// Places the player's boat, creating it when allowed; forceTrajectory redraws its track
	/// </summary>
	public void ResetBoatByPlayer(PlayerBase player, bool allowBoatInstantiation, float animationTimeS, bool shouldForceTrajectoryUpdate)
	{
		if (player == null)
			return;
		BoatDisplay boat = GetBoatDisplayByPlayerId(player.Id);
		if (boat == null)
		{
			if (!allowBoatInstantiation || m_boats.Count >= m_maxBoats)
				return;
			boat = _CreateBoat(player);
			if (boat == null)
				return;
		}

		GameObject container = _GetContainer(player);
		if (container != null && boat.transform.parent != container.transform)
			boat.transform.SetParent(container.transform, false);

		Vector3 position = m_grid.GetWorldPos3DFromCoord(player.Latitude, player.Longitude, 0f, true) + m_grid.WorldOffset;
		boat.SetTransformation(position, new Vector3(0f, player.Heading, 0f), m_scale, animationTimeS, m_shouldShowDetails);
		boat.UpdateColorStatus();
		// its name shows with its details (and while the names are on)
		BoatNameDisplay nameDisplay = boat.GetComponentInChildren<BoatNameDisplay>(true);
		if (nameDisplay != null)
			nameDisplay.OnToggleNameVisibility(m_shouldShowDetails);

		if (shouldForceTrajectoryUpdate)
			UpdateBoatTrajectory(player, true);
	}

	public void UpdateCheckpoints()
	{
		PlayerMe me = _Me;
		if (me == null)
			return;
		for (int i = 0; i < m_checkpoints.Count; i++)
			m_checkpoints[i].Update(m_grid, me);
	}

	public void UpdateCheckpointsAndGates()
	{
		UpdateCheckpoints();
		for (int i = 0; i < m_gates.Count; i++)
		{
			GateHelper gate = m_gates[i];
			gate.Line.points3 = new List<Vector3>
			{
				m_grid.GetWorldPos3DFromCoord(gate.Coords[0].y, gate.Coords[0].x, 0f, true) + m_grid.WorldOffset,
				m_grid.GetWorldPos3DFromCoord(gate.Coords[1].y, gate.Coords[1].x, 0f, true) + m_grid.WorldOffset
			};
			gate.Line.color = gate.IsValidated ? Color.green : Color.white;
			gate.Line.Draw3D();
		}
	}

	public void ForceRaceTrajectoryUpdate()
	{
		if (m_courseTrajectory != null)
			m_courseTrajectory.ForceUpdate();
	}

	/// <summary>
	/// The near fleet's boats, brought in (or out) by the radar around my boat
	/// </summary>
	public void UpdateNearFleet(bool shouldShow)
	{
		PlayersManager playersManager = Game.Instance.PlayersManager;
		List<PlayerOpponent> nearPlayers = playersManager != null ? playersManager.NearPlayers : new List<PlayerOpponent>();
		for (int i = 0; i < nearPlayers.Count; i++)
		{
			nearPlayers[i].BoatState.distFromPlayer = SailUtils.DistanceBetweenUsers(playersManager.Me, nearPlayers[i]);
			ResetBoatByPlayer(nearPlayers[i], shouldShow, 0f, false);
		}
		SortCurrentBoats();
		BoatRadarActivated radar = UnityEngine.Object.FindObjectOfType<BoatRadarActivated>();
		if (radar != null)
			radar.ToggleFleet(shouldShow, this);
		else if (m_nearBoatsContainer != null)
			m_nearBoatsContainer.SetActive(shouldShow);
	}
	#endregion

	#region Tracks
	/// <summary>
	/// Redraws the track of a player whose track is shown (me, ghosts, touched players)
	/// </summary>
	public void UpdateBoatTrajectory(PlayerBase player, bool shouldForce)
	{
		BoatDisplay boat = player != null ? GetBoatDisplayByPlayerId(player.Id) : null;
		if (boat == null)
			return;
		BoatTrajectoryLine line = boat.GetComponent<BoatTrajectoryLine>();
		if (line == null)
			return;
		if (!_IsTrackShown(player))
		{
			line.Clear();
			return;
		}
		// a shown track not had yet is asked for; it is drawn when it comes
		if (player.trajectoryPoints == null)
			player.RefreshTrack(b => { if (player.trajectoryPoints != null) UpdateBoatTrajectory(player, true); }, boat);
		if (shouldForce || !line.IsReady)
		{
			GameObject container = _GetContainer(player);
			line.Reset(player, player.Id, player.Color1, container != null ? container.tag : "Boats");
		}
	}

	public bool ForceBoatTrajectoryClear(PlayerBase player)
	{
		BoatDisplay boat = player != null ? GetBoatDisplayByPlayerId(player.Id) : null;
		BoatTrajectoryLine line = boat != null ? boat.GetComponent<BoatTrajectoryLine>() : null;
		if (line == null)
			return false;
		line.Clear();
		return true;
	}

	public void ForceBoatsTrajectoryUpdate()
	{
		foreach (BoatDisplay boat in m_boats.Values)
		{
			if (boat != null && boat.Player != null)
				UpdateBoatTrajectory(boat.Player, true);
		}
	}

	public void ResetCurrentSelectedPlayers()
	{
		List<string> ids = new List<string>(m_selectedPlayerIds);
		m_selectedPlayerIds.Clear();
		PlayersManager playersManager = Game.Instance.PlayersManager;
		for (int i = 0; i < ids.Count; i++)
			UpdateBoatTrajectory(playersManager != null ? playersManager.GetById(ids[i]) : null, true);
	}

	private bool _IsTrackShown(PlayerBase player)
	{
		return player.IsMe || player.PlayerType == PlayerType.Ghost || m_selectedPlayerIds.Contains(player.Id);
	}
	#endregion

	#region Boats
	public BoatDisplay GetBoatDisplayByPlayerId(string playerId)
	{
		BoatDisplay boat;
		if (playerId == null || !m_boats.TryGetValue(playerId, out boat) || boat == null)
			return null;
		return boat;
	}

	/// <summary>
	/// A boat was touched: its track is shown, or hidden again if it was (unless shouldKeepSelected)
	/// </summary>
	public void OnUserTouched(PlayerBase player, bool shouldKeepSelected = false)
	{
		if (player == null || player.IsMe)
			return;
		if (m_selectedPlayerIds.Contains(player.Id) && !shouldKeepSelected)
			m_selectedPlayerIds.Remove(player.Id);
		else
			m_selectedPlayerIds.Add(player.Id);
		UpdateBoatTrajectory(player, true);
	}

	/// <summary>
	/// Points the player's boat (null : none)
	/// </summary>
	public void PointUser(PlayerBase player)
	{
		foreach (KeyValuePair<string, BoatDisplay> pair in m_boats)
		{
			if (pair.Value != null)
				pair.Value.IsPointed = player != null && pair.Key == player.Id;
		}
	}

	/// <summary>
	/// Orders the boats by display priority (PlayerStatus), the first drawn on top
	/// </summary>
	public void SortCurrentBoats()
	{
		m_sortedBoats.RemoveAll(b => b == null || b.Player == null);
		m_sortedBoats.Sort((a, b) => PlayerStatus.GetPriorityOrder(b).CompareTo(PlayerStatus.GetPriorityOrder(a)));
		for (int i = 0; i < m_sortedBoats.Count; i++)
			m_sortedBoats[i].transform.SetAsLastSibling();
	}

	private BoatDisplay _CreateBoat(PlayerBase player)
	{
		GameObject prefab = Resources.Load(BOAT_PREFAB_PATH) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarningFormat("[RaceCourseDisplayManager] No boat prefab at {0}".ColorTo("ffce00ff"), BOAT_PREFAB_PATH);
			return null;
		}
		GameObject boatGO = UnityEngine.Object.Instantiate(prefab);
		boatGO.name = "Boat_" + player.Id;
		BoatDisplay boat = boatGO.GetComponent<BoatDisplay>();
		if (boat == null)
			boat = boatGO.AddComponent<BoatDisplay>();
		boat.Player = player;
		player.BoatGameObject = boatGO;
		// a ghost's beacon gives its name (and, once tapped, its distance)
		GhostBeacon ghostBeacon = player.PlayerType == PlayerType.Ghost ? boatGO.GetComponentInChildren<GhostBeacon>(true) : null;
		if (ghostBeacon != null)
			ghostBeacon.Init(boat, player.Name);
		// the other boats a name label (shown while the names are on)
		BoatNameDisplay nameDisplay = player.PlayerType != PlayerType.Ghost ? boatGO.GetComponentInChildren<BoatNameDisplay>(true) : null;
		if (nameDisplay != null)
			nameDisplay.Init(boat, player.Name);
		// its shadow on the sea
		BoatShadow shadow = boatGO.GetComponentInChildren<BoatShadow>(true);
		if (shadow != null)
			shadow.Init(boat, player.Name);
		m_boats[player.Id] = boat;
		m_sortedBoats.Add(boat);
		return boat;
	}

	private GameObject _GetContainer(PlayerBase player)
	{
		if (player.IsMe)
			return m_myBoatContainer;
		if (player.PlayerType == PlayerType.Ghost)
			return m_ghostBoatsContainer;
		if (player.IsNear && player.CanBeRemovedByRadar)
			return m_nearBoatsContainer;
		if (player.IsFollowee || player.IsTeam)
			return m_friendsBoatsContainer;
		return m_otherBoatsContainer;
	}

	private void _PlaceLightHouse(string tag, Vector2? coords)
	{
		GameObject lightHouse = coords.HasValue ? GameObject.FindGameObjectWithTag(tag) : null;
		if (lightHouse != null)
			lightHouse.transform.position = m_grid.GetWorldPos3DFromCoord(coords.Value.y, coords.Value.x, 0f, true) + m_grid.WorldOffset;
	}
	#endregion

	#region Checkpoints
	/// <summary>
	/// Next checkpoint group my boat would have to pass once sailed straight to coords
	/// </summary>
	public int GetNextCheckpointGroup(Vector2 coords)
	{
		PlayerMe me = _Me;
		LegInfos legInfos = _LegInfos;
		if (me == null)
			return 0;
		int group = me.NextCheckpointGroup;
		List<CheckpointInfos> checkpoints = legInfos != null ? legInfos.checkpoints : null;
		if (checkpoints == null)
			return group;

		CoordSegment route = new CoordSegment(me.Coords, coords);
		bool hasPassed = true;
		while (hasPassed)
		{
			hasPassed = false;
			for (int i = 0; i < checkpoints.Count; i++)
			{
				float distanceMiles;
				Vector2? intersection;
				if (checkpoints[i].group == group && SphericalTrigo.DoIntersect(route, checkpoints[i].Segment, out distanceMiles, out intersection))
				{
					hasPassed = true;
					group++;
					break;
				}
			}
		}
		return group;
	}

	/// <summary>
	/// When the race ends on a line: whether sailing straight to coords passes every group left, the finish line included
	/// </summary>
	public bool FinishAsALine_GetIsArrived(Vector2 coords)
	{
		LegInfos legInfos = _LegInfos;
		List<CheckpointInfos> checkpoints = legInfos != null ? legInfos.checkpoints : null;
		if (checkpoints == null || checkpoints.Count == 0)
			return false;
		int lastGroup = 0;
		for (int i = 0; i < checkpoints.Count; i++)
			lastGroup = Mathf.Max(lastGroup, checkpoints[i].group);
		return GetNextCheckpointGroup(coords) > lastGroup;
	}
	#endregion
}
