using UnityEngine;
using UnityEngine.EventSystems;
using Vector3 = UnityEngine.Vector3;



// -------------
// CLASS: WorldMapInputs
/// <summary>
/// Manages inputs for the World map
/// </summary>
public class WorldMapInputs : Singleton<WorldMapInputs>, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler
{
	#region Fileds and properties
	// ----------------------------------------------
	// FIELDS

	// --- PUBLIC ---

	// Statuses
	public bool IsOnBoat = false;
	public bool IsOnTajectoryBeacon = false;
	public bool IsOnProgDot = false;
	public bool IsDraggingMap = false;
	public bool IsDraggingWaypoint = false;
	public bool IsDraggingProbe = false;
	public bool IsActualDraggingWaypointStarted = false;
	public bool IsDown = false;
	// --- SERIALIZED ---

	// Camera
	[SerializeField] Camera m_secondaryCam = null;

	// Manager
	[SerializeField] MapDisplayGrid m_mapGrid = null;

	// Waypoint Items
	[SerializeField] WaypointsZoneController m_waypointZoneController = null;
	[SerializeField] WaypointsDisplay m_waypointsDisplay = null;
	[SerializeField] ProbeController probeController = null;

	[SerializeField] OverlayPopupMainControlsPopup mainControlsPopup = null;

	[SerializeField] Transform m_playerInfosContainerTransform = null;
	[SerializeField] PlayerInfosPopupManager playerInfosPopupPrefab = null;
	PlayerInfosPopupManager playerInfosPopup;
	public PlayerInfosPopupManager PlayerInfosPopup => playerInfosPopup == null ? (playerInfosPopup = PlayerInfosPopupManager.Init(playerInfosPopupPrefab, m_playerInfosContainerTransform)) : playerInfosPopup;
	public void ClosePlayerInfosPopup() => PlayerInfosPopup.Close();

	[SerializeField] ControlsPopupManager m_controlsPopupManager = null;

	// Zoom Buttons
	[SerializeField] BtnZoom m_btnZoomIn = null;
	[SerializeField] BtnZoom m_btnZoomOut = null;

	// Inspector properties
	[SerializeField] float m_mobileMapZoomSpeed = 1.2f;
	[SerializeField] float m_buttonUpDownVelocity = 0.03f;
	[SerializeField] float m_mapDragSpeed = 1.0f;
	[SerializeField] float m_doubleTapDelay = 0.2f;

	// --- PRIVATE ---

	// Maximum distance (miles) between a dropped waypoint and its neighbours
	private const float MaxDistToPreviousWaypoint = 500f;

	// Input values
	private int m_lastFingerId = -1;
	private float m_prevLength = float.NaN;
	private Vector2 m_previousPointerPosition = new Vector3(float.NaN, float.NaN);
	bool m_wasZooming = false;

	// Map Object dragging
	Transform m_draggedWpTransform = null;
	Vector2 m_draggedWpStartPosition = Vector2.zero;
	ProgDot m_touchedProgDot = null;
	BoatDisplay m_touchedBoat = null;
	TrajectoryBeacon m_touchedTrajectoryBeacon = null;
	Transform m_draggedProbeTransform = null;

	// Double tap
	float m_lastDoubleTapTime = 0f;
	Vector3 m_lastTapPosition = Vector3.zero;



	// ----------------------------------------------
	// METHODS

	// --- PUBLIC ---

	/// <summary>
	/// Creates the player infos popup on awake
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		playerInfosPopup = PlayerInfosPopupManager.Init(playerInfosPopupPrefab, m_playerInfosContainerTransform);
	}



	/// <summary>
	/// Polled every frame, updates zoom buttons state
	/// </summary>
	void Update()
	{
		// Polls button down state and map control for zoom
		bool btnZoomOutState = m_btnZoomOut.IsDown;
		bool btnZoomInState = m_btnZoomIn.IsDown;
		if (btnZoomOutState)
		{
			if (!btnZoomInState)
			{
				m_mapGrid.ZoomBy(-m_buttonUpDownVelocity * Time.deltaTime);
			}
		}
		else if (btnZoomInState)
		{
			m_mapGrid.ZoomBy(m_buttonUpDownVelocity * Time.deltaTime);
		}

		// Polls input (multitouch zoom)
#if UNITY_IPHONE || UNITY_IOS || UNITY_ANDROID || UNITY_BLACKBERRY || UNITY_WP8
		int touchCount = Input.touchCount;
		if (touchCount == 0 ||
			touchCount > 2)
		{
			// Resets input related vars
			_ResetStatuses();
			m_wasZooming = false;
			m_previousPointerPosition.x = float.NaN;
			m_previousPointerPosition.y = float.NaN;
		}
		else
		{
			// Pinch response
			if (touchCount == 2)
			{
				Touch touchA = Input.GetTouch(0);
				Touch touchB = Input.GetTouch(1);
				if (touchA.phase != TouchPhase.Ended && touchB.phase != TouchPhase.Ended)
				{
					// Stocks firstTouc from pinch to force last touch if the right finger was removed first
					m_lastFingerId = touchA.fingerId;

					// Inits statuses
					_ResetStatuses();
					IsDraggingMap = true;
					m_wasZooming = true;

					// For start of pinch, force zoom to 0 to avoid strange zoom
					if (float.IsNaN(m_prevLength) ||
						touchA.phase == TouchPhase.Began ||
						touchB.phase == TouchPhase.Began)
					{
						m_prevLength = Vector2.Distance(touchA.position, touchB.position);
						_DragMap(touchA.position, true);
					}
					else
					{
						// For the rest of the pinch, zoom and compute drag
						if (touchA.phase == TouchPhase.Moved &&
							touchB.phase == TouchPhase.Moved)
						{
							// Ratio for each zoom-in or zoom-out
							Vector2 zoomOffsetRatios = _GetPointerZoomOffsetRatios(touchA.position + (touchB.position - touchA.position) * 0.5f);
							float len = Vector2.Distance(touchA.position, touchB.position);
							m_mapGrid.ZoomBy((len - m_prevLength) / Screen.height * m_mobileMapZoomSpeed, true, true, zoomOffsetRatios.x, zoomOffsetRatios.y);
							m_prevLength = len;
							_DragMap(touchA.position, true);
						}
						else
						{
							if (touchA.phase == TouchPhase.Stationary ||
								touchB.phase == TouchPhase.Stationary)
							{
								// For stationary fingers, zoom and drag
								float len = Vector2.Distance(touchA.position, touchB.position);
								float deltaLen = len - m_prevLength;
								m_prevLength = len;
								float zoomVelocity = deltaLen / Screen.height * m_mobileMapZoomSpeed;

								// Ratio for each zoom-in or zoom-out
								Vector2 zoomOffsetRatios = _GetPointerZoomOffsetRatios(touchA.position + (touchB.position - touchA.position) * 0.5f);
								m_mapGrid.ZoomBy(zoomVelocity, true, true, zoomOffsetRatios.x, zoomOffsetRatios.y);

								// Normal and linear drag computes are too dissymetrical between the fingers
								// leading to weird zoom behaviour from one finger to the other (also because zoom is not reversible)
								// For now, we just disallow drag when finger are in opposite directions
								float dotP = Vector2.Dot(touchA.deltaPosition.normalized, touchB.deltaPosition.normalized);
								if (dotP <= 0.5f)
								{
									Vector3 pointerPosition = m_secondaryCam.ScreenToWorldPoint(touchA.position);
									pointerPosition.y = 0;
									m_previousPointerPosition.x = pointerPosition.x;
									m_previousPointerPosition.y = pointerPosition.z;
								}
								else
								{
									_DragMap(touchA.position);
								}
							}
							else
							{
								Vector3 pointerPosition = m_secondaryCam.ScreenToWorldPoint(touchA.position);
								pointerPosition.y = 0;
								m_previousPointerPosition.x = pointerPosition.x;
								m_previousPointerPosition.y = pointerPosition.z;
							}
						}
					}

					// This routine does not necessarily goes to exit point,
					// so we do not want to break (plus we want to make sure any other input is skipped)
					return;
				}
			}
			m_prevLength = float.NaN;

			// Regular drag response
			Vector3? finalPointerPosition = new Vector3?();
			if (touchCount == 1 ||
				(touchCount == 2 &&
				Input.GetTouch(1).phase == TouchPhase.Ended))
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase != TouchPhase.Ended)
				{
					if (m_wasZooming)
					{
						_ResetStatuses();
						IsDraggingMap = true;
						m_wasZooming = false;
						Vector3 pointerPosition = m_secondaryCam.ScreenToWorldPoint(touch.position);
						pointerPosition.y = 0;
						m_previousPointerPosition.x = pointerPosition.x;
						m_previousPointerPosition.y = pointerPosition.z;
						m_lastFingerId = touch.fingerId;
					}
					else
					{
						if (m_lastFingerId < 0 ||
							m_lastFingerId != touch.fingerId)
						{
							// If finger came just now, force reset
							Vector3 pointerPosition = m_secondaryCam.ScreenToWorldPoint(touch.position);
							pointerPosition.y = 0;
							m_previousPointerPosition.x = pointerPosition.x;
							m_previousPointerPosition.y = pointerPosition.z;
							m_lastFingerId = touch.fingerId;
						}
						else
						{
							// Workorund for (some) unwanted deltaPosition jumps
							finalPointerPosition = touch.position;
						}
					}
				}
			}

			// Do pointer action
			if (finalPointerPosition.HasValue)
			{
				if (IsDraggingMap)
				{
					_DragMap(finalPointerPosition.Value);
				}
				else if (IsDraggingWaypoint)
				{
					_DragWaypoint(finalPointerPosition.Value);
				}
				else if (IsDraggingProbe)
				{
					_DragProbe(finalPointerPosition.Value);
				}
			}
		}
#endif
	}



	/// <summary>
	/// Catches mouse wheel (no action)
	/// </summary>
	public void OnScroll(PointerEventData eventData)
	{
	}



	/// <summary>
	/// Mouse or touch pressed, handles ray cast tests with scene objects
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		// We do not want action for 2 touches (for now, at least).
		if (Input.touchCount > 1)
		{
			return;
		}

		IsDown = true;

		// We stop all moves, to avoid hover on the same object after start dragging
		m_mapGrid.Stop();

		// Helper to ray cast from mouse position or first finger position
		Vector3 downPosition = new Vector3(float.NaN, float.NaN);
		if (Input.touchCount > 0)
		{
			downPosition = Input.GetTouch(0).position;
		}

		// Just in case
		if (float.IsNaN(downPosition.x))
		{
			return;
		}

		// Action
		if (_CheckMapObjectInteraction(downPosition) == false)
		{
			// If there was action, do not center map immediately
			m_mapGrid.CancelCenterOn(dontCancelIfJustSet: true);
			m_mapGrid.CancelAutoZoom();
			_DragMap(downPosition, true);
		}
		else if (IsOnProgDot && m_touchedProgDot != null)
		{
			// On begin drag a progdot, increment state
			ProgramControlListManager programControlListManager = ProgramControlListManager.Instance;
			if (programControlListManager != null)
			{
				programControlListManager.OnProgDotTouched(m_touchedProgDot);
			}
			m_touchedProgDot = null;
		}
		else if (IsOnTajectoryBeacon == true && this.m_touchedTrajectoryBeacon != null)
		{
			this.m_touchedTrajectoryBeacon.Show();
		}

		// Double Tap
		bool doubleTapError = false;
		const float doubleTapErrorEpsilon = 40;

		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);

			if (touch.phase == TouchPhase.Began)
			{
				// If we detect a double tap
				if (Time.time < m_lastDoubleTapTime + m_doubleTapDelay && Vector2.Distance(downPosition, m_lastTapPosition) < doubleTapErrorEpsilon)
				{
					doubleTapError = true;
				}

				m_lastDoubleTapTime = Time.time;
				m_lastTapPosition = downPosition;
			}
		}

		if (doubleTapError && IsDraggingMap)
		{
			Vector2 zoomOffsetRatios = _GetPointerZoomOffsetRatios(downPosition);
			m_mapGrid.ZoomBy(0.5f, true, true, zoomOffsetRatios.x, zoomOffsetRatios.y);
			m_lastDoubleTapTime = 0;
		}
	}

	public bool OnPlayerTouched(PlayerBase player, bool shouldForce = false)
	{
		if (player == null)
		{
			return false;
		}
		Game game = Game.Instance;
		StateInGame stateInGame = game != null ? game.FSM.CurrState as StateInGame : null;
		if (stateInGame == null)
		{
			return false;
		}
		RaceCourseDisplayManager raceCourseDisplayManager = stateInGame.RaceCourseDisplayManager;
		if (raceCourseDisplayManager == null)
		{
			return false;
		}
		if (player != null)
		{
			if (player.PlayerType == PlayerType.Ghost)
			{
				var d = player.BoatGameObject.transform.GetComponentInChildren<GhostBeacon>();
				if (d != null)
				{
					d.Show();
				}
				return false;
			}
			else
			{
				if (player.IsMe)
				{
					game.PredictionManager.Show();
				}
				ReducedModeManager reducedModeManager = game.ReducedModeManager;
				if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced && player.Id != "pilotBoat")
				{
					reducedModeManager.ShowInfoPopup();
					return false;
				}
				if (playerInfosPopup != null)
				{
					if (playerInfosPopup.IsProcessing)
					{
						return false;
					}
					playerInfosPopup.Close();
					if (player.BoatState.type == "real")
					{
						SetupCardRealBoat(player);
					}
					else
					{
						playerInfosPopup.OpenOrShow(null,
							new PlayerCardArg(
								player.Id,
								stateInGame.RaceInfos.raceId,
								stateInGame.RaceInfos.legNum,
								player
							)
						);
					}
				}
				m_controlsPopupManager.CloseAllPopups();
				return true;
			}
		}
		else
		{
			if (playerInfosPopup != null)
			{
				playerInfosPopup.Close();
			}
			mainControlsPopup.Open();
		}
		return false;
	}



	public void SetupCardRealBoat(PlayerBase player)
	{
		Services.GameSparks.ResponseGetUserCard rspForPopup = new Services.GameSparks.ResponseGetUserCard();
		rspForPopup = rspForPopup.FromBoatState(player.BoatState);
		rspForPopup.RCError = GameSparksResponseError.MakeNoError();
		playerInfosPopup.OpenOrShow(null, rspForPopup);
	}


	/// <summary>
	/// Mouse or touch released, handles ray cast tests with scene objects for cleanup
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		int touchCount = (int)Input.touchCount;
		for (int i = 0; i < touchCount; ++i)
		{
			if (Input.GetTouch(i).phase != TouchPhase.Ended)
			{
				// Other finger is down, do nothing yet
				return;
			}
		}

		// Purge current id
		m_lastFingerId = -1;

		// Action
		bool wasDraggingProbe = IsDraggingProbe;
		bool wasDraggingWaypoint = IsDraggingWaypoint;
		bool wasOnPlayer = IsOnBoat;

		_ResetStatuses();
		if (wasOnPlayer && m_touchedBoat != null)
		{
			var instance = SoundsManager.Instance;
			if (instance != null)
			{
				SoundsManager.Instance.TryPlaySound(SoundAction.defaultClick);
			}
			if (OnPlayerTouched(m_touchedBoat.Player) == false)
			{
				var game = Game.Instance;
				var curInGame = (game.FSM.CurrState as StateInGame);
				if (curInGame != null)
				{
					var rcDisplay = curInGame.RaceCourseDisplayManager;
					if (rcDisplay != null)
					{
						rcDisplay.PointUser(null);
					}
				}
			}
			m_touchedBoat = null;
		}

		if (wasDraggingWaypoint && m_draggedWpTransform != null)
		{
			// Check if a move is pertinent or not
			int invalidIndex = _CheckWaypointDropPosition();
			if (invalidIndex < 0)
			{
				// The drop position is not valid
				// We cannot move it, thus reset the move
				WaypointsControlManager wpManager = WaypointsControlManager.Instance;
				var wpController = m_draggedWpTransform.GetComponentInChildren<WaypointMoverController>();
				if (wpManager != null && wpController != null)
				{
					wpManager.MoveTo(wpController.Index, m_draggedWpStartPosition, canStoreAgain: false);
				}
			}

			// In all cases, refresh display
			if (m_waypointsDisplay != null)
			{
				m_waypointsDisplay.Refresh(ignoreChanges: true);
			}
			m_draggedWpTransform = null;
			m_draggedWpStartPosition = Vector3.zero;
		}

		if (wasDraggingProbe && m_draggedProbeTransform != null)
		{
			_CheckProbeDropPosition();
			m_draggedProbeTransform = null;
		}

		// We don't move it here
		m_waypointZoneController.gameObject.SetActive(false);
	}



	/// <summary>
	/// Projects mouse position to a level 0 Y value
	/// </summary>
	public Vector3 GetMouseWorldPosition(float yOffset = 0.0f)
	{
		Vector3 worldPointer = m_secondaryCam.ScreenToWorldPoint(Input.mousePosition);
		worldPointer.y = yOffset;
		return worldPointer;
	}



	/// <summary>
	/// One finger projected to ground plane
	/// </summary>
	public Vector3 GetOneTouchWorldPosition(float yOffset = 0.0f)
	{
		if (Input.touchCount != 1)
		{
			return new Vector3(float.NaN, float.NaN, float.NaN);
		}
		Touch touch = Input.GetTouch(0);
		Vector3 worldPosition = m_secondaryCam.ScreenToWorldPoint(touch.position);
		worldPosition.y = yOffset;
		return worldPosition;
	}



	// --- PRIVATE ---

	private int _CheckWaypointDropPosition()
	{
		// Check inputs
		if (m_draggedWpTransform == null)
		{
			return -1;
		}

		WaypointsControlManager wpManager = WaypointsControlManager.Instance;
		if (wpManager == null)
		{
			return -1;
		}

		PlayerMe player = Game.Instance.PlayersManager.Me;
		if (player == null)
		{
			return -1;
		}
		Vector2 playerPos = player.Coords;

		// Compute coords for pertinent drag (waypoint dragged do not have index update yet)
		m_draggedWpTransform.position -= m_mapGrid.WorldOffset;
		Vector2 endPos = m_mapGrid.GetCoordFromWorldPosVec2(m_draggedWpTransform.position.x, m_draggedWpTransform.position.z);

		// Control we did not drag to a previous / next position
		const int DragWrappedIndex = -1;
		int curIndex = m_draggedWpTransform.GetComponentInChildren<WaypointMoverController>().Index;
		int prevIndex = curIndex - 1;
		int nextIndex = curIndex + 1;
		if (wpManager.GetCoords(curIndex) == null)
		{
			return DragWrappedIndex;
		}
		Vector2? prevWpPos = wpManager.GetCoords(prevIndex);
		float inputMargin = player.SpeedKnots * 0.25f;
		inputMargin = Mathf.Clamp(inputMargin, 2f, 10f);
		if (prevWpPos == null &&
			(SphericalTrigo.GetDistOrthoMiles(playerPos, endPos) < (double)inputMargin)
		)
		{
			return DragWrappedIndex;
		}
		Vector2? nextWpPos = wpManager.GetCoords(nextIndex);

		// Check that this waypoint is not too far away from previous and next waypoints
		Vector2 p = prevWpPos != null ? prevWpPos.Value : playerPos;
		if (SphericalTrigo.GetDistOrthoMiles(p, endPos) > MaxDistToPreviousWaypoint)
		{
			return DragWrappedIndex;
		}
		if (nextWpPos != null && SphericalTrigo.GetDistOrthoMiles(nextWpPos.Value, endPos) > MaxDistToPreviousWaypoint)
		{
			return DragWrappedIndex;
		}
		return curIndex;
	}



	private void _CheckProbeDropPosition()
	{
		if (m_draggedProbeTransform == null)
		{
			return;
		}

		ProbeController probe = m_draggedProbeTransform.GetComponentInChildren<ProbeController>();
		if (probe == null)
		{
			return;
		}
		if (m_mapGrid.CheckIfInvisibleOnScreenFromCoord(probe.Coord.y, probe.Coord.x))
		{
			probe.ResetToStartLocation();
		}
	}



	private void _DragMap(Vector3 pointerPosition, bool isDown = false)
	{
		pointerPosition = m_secondaryCam.ScreenToWorldPoint(pointerPosition);
		pointerPosition.y = 0;

		if (isDown)
		{
			m_previousPointerPosition.x = pointerPosition.x;
			m_previousPointerPosition.y = pointerPosition.z;
			m_mapGrid.Stop();
		}
		else
		{
			var game = Game.Instance;
			var curInGame = (game.FSM.CurrState as StateInGame);
			if (curInGame != null)
			{
				var rcDisplay = curInGame.RaceCourseDisplayManager;
				if (rcDisplay != null)
				{
					rcDisplay.PointUser(null);
				}
			}
			Vector2 pointerPosition2D = new Vector2(pointerPosition.x, pointerPosition.z);
			Vector2 posChange = pointerPosition2D - m_previousPointerPosition;
			posChange.x *= m_mapDragSpeed;
			posChange.y *= m_mapDragSpeed;
			m_mapGrid.MoveByPointer(posChange);

			m_previousPointerPosition.x = pointerPosition.x;
			m_previousPointerPosition.y = pointerPosition.z;
		}
	}



	private void _DragWaypoint(Vector3 pointerPosition)
	{
		if (m_draggedWpTransform != null)
		{
			WaypointsControlManager wpManager = WaypointsControlManager.Instance;
			if (wpManager == null)
			{
				return;
			}

			IsActualDraggingWaypointStarted = true;

			WaypointMoverController wpController = m_draggedWpTransform.GetComponentInChildren<WaypointMoverController>();
			Vector3 radarPos = m_secondaryCam.ScreenToWorldPoint(pointerPosition) - m_mapGrid.WorldOffset;
			radarPos -= wpController.DragOffset;
			radarPos.y = 0;
			int wpIndex = wpController.Index;

			Vector2 coord = m_mapGrid.GetCoordFromWorldPosVec2(radarPos.x, radarPos.z);
			Vector2? storedCoord = wpManager.GetCoords(wpIndex);
			if (storedCoord != null)
			{
				if (storedCoord.Value.x == coord.x)
				{
					if (storedCoord.Value.y == coord.y)
					{
						return;
					}
				}
			}

			if (m_waypointZoneController != null)
			{
				int prevIndex = wpIndex - 1;
				int nextIndex = wpIndex + 1;
				m_waypointZoneController.gameObject.SetActive(true);
				m_waypointZoneController.SetIndexes(prevIndex, nextIndex);
			}

			wpManager.MoveTo(wpIndex, coord, canStoreAgain: true);
		}
	}



	private void _DragProbe(Vector3 pointerPosition)
	{
		if (m_draggedProbeTransform != null)
		{
			ProbeController probeController = m_draggedProbeTransform.GetComponentInChildren<ProbeController>();
			Vector3 worldPointer = m_secondaryCam.ScreenToWorldPoint(pointerPosition);
			worldPointer -= probeController.DragOffset;
			worldPointer.y = probeController.YOffset;
			m_draggedProbeTransform.position = worldPointer;
		}
	}



	private bool _CheckMapObjectInteraction(Vector3 pointerPosition)
	{
		Ray pointerRay = Camera.main.ScreenPointToRay(pointerPosition);
		RaycastHit hit;
		int worldMask =
			(1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("Boats")) |
			(1 << LayerMask.NameToLayer("MapGUIBottom")) | (1 << LayerMask.NameToLayer("MapGUITop"));
		if (Physics.Raycast(pointerRay, out hit, float.PositiveInfinity, worldMask))
		{
			if (hit.collider.tag == "WaypointControl")
			{
				_ResetMapInteraction();
				IsDraggingWaypoint = true;
				m_draggedWpTransform = hit.collider.transform.parent;
				var wpController = m_draggedWpTransform.GetComponentInChildren<WaypointMoverController>();
				wpController.OnDrag(m_secondaryCam.ScreenToWorldPoint(pointerPosition));
				WaypointsControlManager wpManager = WaypointsControlManager.Instance;
				if (wpManager != null)
				{
					wpManager.SelectionIndex = wpController.Index;
				}
				else
				{
					Debug.LogError("[WorldMapInputs][_CheckMapObjectInteraction] Could not find WaypointsControlManager".ColorTo("ff4000ff"), this);
				}
				m_draggedWpStartPosition = m_mapGrid.GetCoordFromWorldPosVec2(m_draggedWpTransform.position.x, m_draggedWpTransform.position.z);
				return true;
			}
			else if (hit.collider.tag == "ProgDot")
			{
				_ResetMapInteraction();
				m_touchedProgDot = hit.collider.GetComponent<ProgDot>();
				IsOnProgDot = true;
				return true;
			}
			else if (hit.collider.tag == "ProbeControl")
			{
				_ResetMapInteraction();
				IsDraggingProbe = true;
				m_draggedProbeTransform = hit.collider.transform.parent;
				var probeController = m_draggedProbeTransform.GetComponent<ProbeController>();
				probeController.OnDrag(hit.collider, m_secondaryCam.ScreenToWorldPoint(pointerPosition));
				return true;
			}
			else if (hit.collider.tag == "Player")
			{
				if (playerInfosPopup != null && playerInfosPopup.IsProcessing)
				{
					return true;
				}
				_ResetMapInteraction();
				IsOnBoat = true;
				m_touchedBoat = hit.collider.gameObject.GetComponent<BoatDisplay>();
				return true;
			}
			else if (hit.collider.tag == "TrajectoryBeacon")
			{
				TrajectoryBeacon tb = hit.collider.gameObject.GetComponent<TrajectoryBeacon>();

				if (m_touchedTrajectoryBeacon != null && m_touchedTrajectoryBeacon.Hide() && m_touchedTrajectoryBeacon == tb)
				{
					_ResetMapInteraction();
					IsOnTajectoryBeacon = false;
					m_touchedTrajectoryBeacon = null;
					IsDraggingMap = true;
					return false;
				}
				else
				{
					_ResetMapInteraction();
					IsOnTajectoryBeacon = true;
					m_touchedTrajectoryBeacon = tb;
					return true;
				}
			}
			else if (hit.collider.tag == "BoatRental")
			{
				BoatRentalPointDisplayer boatRental = hit.collider.gameObject.GetComponent<BoatRentalPointDisplayer>();
				if (BoatRentalBubble.Instance != null && boatRental != null)
				{
					BoatRentalBubble.Instance.Show(boatRental);
				}
			}
		}

		_ResetMapInteraction();
		IsDraggingMap = true;
		return false;
	}



	public void SocialStandaloneSearchClear()
	{
		_ResetMapInteraction();
	}



	/// <summary>
	/// Resets all map state
	/// </summary>
	private void _ResetMapInteraction()
	{
		_ResetStatuses();
		if (playerInfosPopup != null)
		{
			playerInfosPopup.Close();
		}
		if (SailsListControlManager2.Instance && SailsListControlManager2.Instance.m_popupSails.IsShown)
		{
			SailsListControlManager2.Instance.m_popupSails.Close();
		}
		m_controlsPopupManager.HideNonRelevant();
		mainControlsPopup.Open();
	}



	private void _ResetStatuses()
	{
		IsDown = false;
		IsOnBoat = false;
		IsOnProgDot = false;
		IsDraggingMap = false;
		IsDraggingWaypoint = false;
		IsDraggingProbe = false;
		IsActualDraggingWaypointStarted = false;
		IsOnTajectoryBeacon = false;
	}



	// Returns the exact coordinates of the pointer on the map texture (zero-centered)
	// The offset from center zoom is given by the ratios, to be multiplied with width / height in zoom routine
	private Vector2 _GetPointerZoomOffsetRatios(Vector3 pointerPosition)
	{
		Vector3 worldPointer = m_secondaryCam.ScreenToWorldPoint(pointerPosition);
		worldPointer.y = worldPointer.z / (float)MapDisplayGrid.Height + 0.5f;
		worldPointer.x = worldPointer.x / (float)MapDisplayGrid.Width + 0.5f;
		worldPointer.z = 0;
		return worldPointer;
	}

	#endregion Fileds and properties

	#region IPointerEnterHandler Implementation

	public void OnPointerEnter(PointerEventData eventData)
	{
		if(probeController != null && probeController.gameObject != null)
		{
			probeController.gameObject.SetActive(true);
		}
	}
	#endregion
	#region IPointerExitHandler Implementation

	public void OnPointerExit(PointerEventData eventData)
	{
		if(probeController != null && probeController.gameObject != null)	
		{
			probeController.gameObject.SetActive(false);
		}
	}
	#endregion
}
