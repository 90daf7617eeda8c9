/*
 * Drives the world map: a procedural grid mesh whose view is described by the bottom-left
 * latitude/longitude (BotLeftLat/BotLeftLon) and Resolution (grid cells per degree). Move, zoom,
 * teleport and auto-center requests change those values and call MapDataManager.Refresh.
 * RefreshHeights then copies the public Vertices and Colors arrays into the mesh. LateUpdate
 * applies drag and zoom inertia, eases toward a pending center target and runs the auto-zoom
 * tween. SetGridResolution swaps between the ResolutionPresets rows, resizes the shared static
 * Width/Height, cameras and height map, and rebuilds the mesh through _Init. Coordinate
 * conversions are forwarded to the current IProjection, so ChangeProjection must run before any of
 * them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class MapDisplayGrid : Singleton<MapDisplayGrid>
{
	[Space( 10 )]
	[Header( "REFERENCES" )]
	[SerializeField] private MapDataManager m_dataManager = null;
	
	[SerializeField] private WorldMapInputs m_inputs              = null;
	[SerializeField] private WindsDisplay m_windDisplay           = null;
	[SerializeField] private WaypointsDisplay m_waypointsDisplay  = null;
	
	[SerializeField] private Transform m_mapCameraTransform = null;

	[SerializeField] private Camera m_mapGUIBotCamera = null;
	[SerializeField] private Camera m_mapGUITopCamera = null;
	[SerializeField] private Camera m_boatsCamera     = null;
	[SerializeField] private Camera m_windCamera      = null;

	[SerializeField] private CameraEffects m_cameraEffects = null;

	[SerializeField] private WaypointsZoneController m_waypointsZone = null;

	public ToggleBoatsVisibility toggleBoatVisibility;

	[Header( "DISPLAY DATA" )]
	public float BotLeftLat          = 0f;
	public float BotLeftLon          = 0f;
	/// <summary>
	/// Raised for the whole of SetGridResolution. LateUpdate returns at once while it is set.
	/// </summary>
	public bool  IsChangingGridResolution = false;
	
	/// <summary>
	/// While true, LateUpdate eases the view toward m_autoCenterBotLeftLatitude/Longitude instead
	/// of applying inertia. CenterOnPosition sets it; arrival or CancelCenterOn clears it.
	/// </summary>
	[SerializeField] private bool  m_isInAutoCenterMode       = false;
	private float m_autoCenterBotLeftLatitude  = 0f;
	private float m_autoCenterBotLeftLongitude = 0f;
	private int   m_autoCenterSetFrame         = -1; // frame of the last CenterOnPosition
	/// <summary>
	/// If RefreshHeights is called while m_isRefreshing is set, it records the request in
	/// m_hasPushRefresh and returns. LateUpdate replays the request on its next pass.
	/// </summary>
	private bool  m_isRefreshing               = false;
	private bool  m_hasPushRefresh             = false;
	
	private IProjection m_projection = null;
	
	private Mesh m_mesh = null;

	[SerializeField] private RectTransform m_viewRectTopLeftTransform  = null;
	[SerializeField] private RectTransform m_viewRectBotLeftTransform  = null;
	[SerializeField] private RectTransform m_viewRectTopRightTransform = null;
	[SerializeField] private RectTransform m_viewRectBotRightTransform = null;

	public MapDataManager MapData { get { return m_dataManager; } }
	public Mesh Mesh { get { return m_mesh; } }
	
	/// <summary>
	/// Grid cells per degree. MoveByPointer divides cell offsets by it to get degrees, and ZoomBy
	/// changes it by a ratio. It stays between m_minRes and m_maxRes.
	/// </summary>
	public float Resolution                = 100;
	/// <summary>
	/// Set by SetGridResolution: 2, 1.5, 1, 2/3 or 5/9 from the largest preset to the smallest. It
	/// scales inertia decay, the stop threshold and m_mapOverallOffset.
	/// </summary>
	public float ResolutionRatioMultiplier = 1;
	
	public Vector3 WorldOffset { get { return m_mapWorldOffset; } }
	
	private Tween m_autoZoom = null;
	
	public Vector2 VelMove { get { return m_velMove; } }
	private Vector2 m_velMove = Vector2.zero;
	
	private float m_velZoom = 0;
	public float VelZoom
	{
		get { return m_velZoom; }
		// Blur follows any nonzero zoom velocity. Code that writes m_velZoom directly leaves the
		// blur flag as it was.
		set
		{
			m_velZoom = value;
			m_cameraEffects.ShouldBlur = value != 0;
		}
	}
	public float MinRes
	{
		get { return m_minRes; }
	}
	public float MaxRes
	{
		get { return m_maxRes; }
	}
	public float LinearResolutionRatio
	{
		get { return Resolution / m_maxRes; }
	}
	public float Zoom
	{
		get { return m_currentZoom; }
	}
	public float ZoomLinear
	{
		get { return m_currentZoomLinear; }
	}
	public float ZoomPercent
	{
		get { return m_currentZoom * 100; }
	}

	private bool m_isMoving = false;
	public bool IsMapMoving
	{
		get { return m_isMoving; }
	}

	public bool IsMapStill
	{
		get { return !m_isMoving; }
	}

	public Camera MapGUIBotCamera
	{
		get { return m_mapGUIBotCamera; }
	}

	public Camera MapGUITopCamera { get { return m_mapGUITopCamera; } }

	public IProjection Projection { get { return m_projection; } }

	public Constants.GridResolution GridResolution { get { return m_nextGridResolution; } }

	/// <summary>
	/// With the corner rect and bottom GUI camera present, it projects the top-right rect's screen
	/// position through that camera and flattens y onto the map plane. Otherwise it falls back to
	/// (Height, Height/2, 0) through the implicit Vector2-to-Vector3 conversion.
	/// </summary>
	public Vector3 TopRightWorldPosition
	{
		get
		{
			float height     = Height;
			float halfHeight = height * 0.5f;

			if ( m_viewRectTopRightTransform == null || m_mapGUIBotCamera == null )
				return new Vector2( height, halfHeight );

			Vector3 worldPosition = m_mapGUIBotCamera.ScreenToWorldPoint( m_viewRectTopRightTransform.position );
			worldPosition.y = 0;
			return worldPosition;
		}
	}

	[Space( 10 )]
	[Header( "SETUP" )]
	[SerializeField] private Constants.GridResolution m_nextGridResolution = Constants.GridResolution.W180H90;
	[SerializeField] private float m_maxLatitude                           = 85;
	         /// <summary>
	         /// Initial values for Width 180: min ≈ 180/359 ≈ 0.501 cells per degree, so 180 cells
	         /// span about 359°, the whole globe; max is 540. SetGridResolution recomputes both
	         /// values for each preset.
	         /// </summary>
	         private float m_minRes                                        = (float)Width / (360 - 1);
	         private float m_maxRes                                        = (float)Width * 3;
	         /// <summary>
	         /// NaN compares unequal to every value, so the first Update recomputes the zoom unless
	         /// OnAwake has already stored Resolution here.
	         /// </summary>
	         private float m_previousResolution                            = float.NaN;

	private float m_currentZoomLinear = 0;
	private float m_currentZoom       = 0;

	private Material m_mapMaterial = null;

	/// <summary>
	/// Sub-cell scroll left over from MoveByPointer, added to the transform position so the mesh
	/// slides smoothly between whole-cell data shifts. MoveByPointer keeps x and z within (-1, 1).
	/// </summary>
	[HideInInspector] public Vector3 m_mapWorldOffset    = Vector3.zero;
	/// <summary>
	/// Recomputed in UpdateZoomValue from the zoom fraction. Every transform position write adds
	/// it.
	/// </summary>
	[SerializeField] private  Vector3 m_mapOverallOffset = Vector3.zero;

	/// <summary>
	/// Zoom pivot as a fraction of grid width and height. ZoomBy stores the latest pivot here so
	/// zoom inertia keeps zooming around the same point. It resets to the center (0.5) when zoom
	/// inertia stops.
	/// </summary>
	private float m_lonOffsetRatio = 0.5f;
	private float m_latOffsetRatio = 0.5f;

	[SerializeField] private InGameQualityManager m_inGameQualityManager = null;
	
	// ui
	private Material _MapMaterial
	{
		get
		{
			if ( m_mapMaterial == null )
			{
				MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
				m_mapMaterial = meshRenderer != null ? meshRenderer.material : null;
			}

			return m_mapMaterial;
		}
	}


	/// <summary>
	/// The order matters. The projection must exist before SetGridResolution, which calls
	/// m_projection.Init and uses it. The starting preset is forced to W270H135, ignoring the
	/// serialized value. Resolution starts at 5% of the range: with Width 270, min ≈ 0.752 and max
	/// 810, so Resolution ≈ 0.752 + 809.25 × 0.05 ≈ 41.2.
	/// </summary>
	protected override void OnAwake()
	{
		m_autoZoom = new Tween( this );

	    m_nextGridResolution = Constants.GridResolution.W270H135;
		ChangeProjection( "WebMercator", true );

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		// Devices reporting a shader level below 30 get the material's shader replaced by a named
		// alternative.
		if ( SystemInfo.graphicsShaderLevel < 30 )
		{
			meshRenderer.material.shader = Shader.Find( "Custom/GlobalMapper_v2" );
		} 

		meshRenderer.enabled = true;

		SetGridResolution( m_nextGridResolution, false );
		Resolution = m_minRes + ( m_maxRes - m_minRes ) * 0.05f;

		m_previousResolution = Resolution;
		UpdateZoomValue();
	}

	/// <summary>
	/// Recomputes the zoom values only when Resolution differs from last frame, which also catches
	/// direct writes to the public field.
	/// </summary>
	private void Update()
	{
		m_isMoving = m_velMove.x != 0 || m_velMove.y != 0 || m_velZoom != 0;

		if ( m_previousResolution == Resolution )
			return;

		m_previousResolution = Resolution;
		UpdateZoomValue();
	}

	/// <summary>
	/// Runs in this order: pending or motion-driven height refresh, the auto-zoom tween, then
	/// either auto-centering or inertia.
	/// </summary>
	private void LateUpdate()
	{
		if ( IsChangingGridResolution )
			return;

		if ( m_hasPushRefresh )
		{
			m_hasPushRefresh = false;
			RefreshHeights();
		}
		else if ( IsMapMoving )
		{
			RefreshHeights();
		}

		// When the tween's Update reports true, the rest of this frame's centering and inertia is
		// skipped.
		if( m_autoZoom.Update() )
			return;

		if ( m_isInAutoCenterMode )
		{
			VelZoom = 0;
			float dLon = BotLeftLon;
			float dLat = BotLeftLat;

			// Picks the shortest way around the globe among the raw gap and the gap ±360. For
			// example, from longitude 170 to -170 the raw gap is -340, while +360 gives 20, so the
			// view moves 20° east across the antimeridian.
			float clampedDLon = m_autoCenterBotLeftLongitude - dLon;

			// candidate values shifted by one turn to the left and to the right
			float leftClampedDLon  = clampedDLon + 360;
			float rightClampedDLon = clampedDLon - 360;

			float clampedDLonAbs      = Mathf.Abs( clampedDLon );
			float leftClampedDLonAbs  = Mathf.Abs( leftClampedDLon );
			float rightClampedDLonAbs = Mathf.Abs( rightClampedDLon );

			// compare right value to original
			if ( clampedDLonAbs > rightClampedDLonAbs )
			{
				// check if the left value is even closer than the right value
				if ( rightClampedDLonAbs > leftClampedDLonAbs )
				{
					clampedDLon    = leftClampedDLon;
					clampedDLonAbs = leftClampedDLonAbs;
				}
				else
				{
					clampedDLon    = rightClampedDLon;
					clampedDLonAbs = rightClampedDLonAbs;
				}
			}
			else if ( clampedDLonAbs > leftClampedDLonAbs )
			{
				// left value is closer than original check if right is even closer
				if ( leftClampedDLonAbs > rightClampedDLonAbs )
				{
					clampedDLon    = rightClampedDLon;
					clampedDLonAbs = rightClampedDLonAbs;
				}
				else
				{
					clampedDLon    = leftClampedDLon;
					clampedDLonAbs = leftClampedDLonAbs;
				}
			}
		
			float clampedDLat = m_autoCenterBotLeftLatitude - dLat;

			// Covering half the remaining gap each frame gives an easing that slows near the
			// target: a 10° gap moves 5°, then 2.5°, and so on.
			clampedDLon *= 0.5f;
			clampedDLat *= 0.5f;

			m_cameraEffects.ShouldBlur = true;

			// Once both half-steps are under 0.01° (a raw gap under 0.02°), it snaps exactly onto
			// the target without a data refresh and leaves auto-center mode. A forced refresh
			// follows below.
			if ( Mathf.Abs( clampedDLon ) < 0.01f && Mathf.Abs( clampedDLat ) < 0.01f )
			{
				m_cameraEffects.ShouldBlur = m_velZoom == 0;
				MoveTo( m_autoCenterBotLeftLatitude, m_autoCenterBotLeftLongitude, false );
				m_autoCenterBotLeftLatitude  = 0;
				m_autoCenterBotLeftLongitude = 0;
				m_isInAutoCenterMode       = false;
				m_velMove = Vector2.zero;

				// don't know why but I need these two lines to update the trail width
				StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;

				if ( stateInGame != null )
				{
					stateInGame.ForceUpdateAll();
				}

				// refresh waypoints
				m_waypointsDisplay.Refresh( false );

				// A zero diff makes MoveByPointer fold any whole cells left in the world offset
				// into the coordinates and rewrite the transform position. The following Refresh
				// passes true as its last argument.
				MoveByPointer( Vector2.zero, false );
				m_dataManager.Refresh( BotLeftLat, BotLeftLon, Resolution, true );
				return;
			}

			MoveBy( clampedDLon, clampedDLat );

		}
		else
		{
			// The stop threshold grows with the preset: 0.0001 at W180H90, 0.0002 at W360H180.
			float tinyAmount = 0.0001f * ResolutionRatioMultiplier;
			
			bool isNullVelocity = false;
			if ( m_velMove.x != 0 || m_velMove.y != 0 )
			{
				// The drag velocity decays each frame by lerping toward zero with t = deltaTime ×
				// 0.5 × multiplier. At 60 fps with multiplier 1, t ≈ 0.0083, so it loses under 1%
				// per frame.
				m_velMove = Vector2.Lerp( m_velMove, Vector2.zero, Time.deltaTime * 0.5f * ResolutionRatioMultiplier );

				// While the pointer is still dragging, the velocity decays but is not applied; the
				// drag input moves the map itself.
				if ( !m_inputs.IsDraggingMap )
				{
					Vector2 velocity = m_velMove;
					// Truncates toward zero to whole cells (multiples of 1/Resolution degrees). At
					// Resolution 40, a velocity of 0.06 gives 2.4, then 2 cells, then 0.05°.
					// Anything under one cell becomes 0, which ends the inertia.
					velocity.x = (int)( velocity.x * Resolution) / Resolution;
					velocity.y = (int)( velocity.y * Resolution) / Resolution;
	
					if ( Mathf.Abs( velocity.x ) < tinyAmount && Mathf.Abs( velocity.y ) < tinyAmount )
	                {
		                m_velMove.x = m_velMove.y = 0.0f;
		                isNullVelocity = true;
		            }
	                else
	                {
						MoveBy( velocity.x, velocity.y );
	                }
				}
			}

			if ( m_velZoom != 0f )
			{
				// Divides the zoom velocity by (Resolution / multiplier) × 160 × deltaTime each
				// frame. At Resolution 40, multiplier 1 and 60 fps, the divisor is about 106.7.
				VelZoom /= ( ( Resolution / ResolutionRatioMultiplier ) * 160 ) * Time.deltaTime;
				
				if( Mathf.Abs( VelZoom ) < tinyAmount )
				{
					VelZoom = 0;
					m_lonOffsetRatio = 0.5f;
					m_latOffsetRatio = 0.5f;
					isNullVelocity = true;
				}
				else
				{
					ZoomBy( m_velZoom, true, false, m_lonOffsetRatio, m_latOffsetRatio );
				}
			}
			else if ( m_cameraEffects.ShouldBlur )
			{
				m_cameraEffects.ShouldBlur = false;
			}

			// Refreshes the heights once on the frame where drag or zoom inertia came to rest.
			if ( isNullVelocity )
			{
				RefreshHeights();
			}
		}
        
	}

	/// <summary>
	/// The new projection gets the top-left and bottom-right view rects and is shared with the data
	/// manager. Pass isInit during startup: m_mesh stays null until _Init runs, and RefreshHeights
	/// needs it.
	/// </summary>
	public void ChangeProjection( string type, bool isInit = false )
	{
		m_projection = ProjectionTypes.Make( type, this, m_viewRectTopLeftTransform, m_viewRectBotRightTransform );
		m_dataManager.Projection = m_projection;

		m_maxLatitude = ProjectionTypes.GetMaxLat( type );

		if ( isInit )
			return;

		RefreshHeights();
	}

	/// <summary>
	/// Converts a center coordinate into the matching bottom-left corner, optionally clamps it, and
	/// jumps there at once. MoveTo stops motion, refreshes data and clears offset x and y. This
	/// method then clears x and z, so all three offsets end at zero.
	/// </summary>
	public void TeleportOnPosition( float latitude, float longitude, bool shouldClamp = false)
	{
		Vector2 correctedCoord = GetBotLeftCoordFromCenteredCoord( latitude, longitude );
		float correctLat = correctedCoord.y;
		float correctLon = correctedCoord.x;

		if ( shouldClamp )
		{
			SailUtils.ClampCoord( ref correctLat, ref correctLon );
		}
		
		MoveTo( correctLat, correctLon );
		
		m_mapWorldOffset.x = m_mapWorldOffset.z = 0;
		transform.position = m_mapOverallOffset;
	}

	/// <summary>
	/// Does not move the map now. It stores the bottom-left target, stops drag and zoom, and enters
	/// auto-center mode, which LateUpdate then runs. The frame number lets CancelCenterOn keep a
	/// request made on the same frame.
	/// </summary>
	public void CenterOnPosition( float latitude, float longitude, bool shouldClamp = false )
	{
		Vector2 correctedCoord = GetBotLeftCoordFromCenteredCoord( latitude, longitude );
		float correctLat = correctedCoord.y;
		float correctLon = correctedCoord.x;

		if ( shouldClamp )
		{
			SailUtils.ClampCoord( ref correctLat, ref correctLon );
		}

		m_autoCenterBotLeftLatitude  = correctLat;
		m_autoCenterBotLeftLongitude = correctLon;
		
		m_velMove = Vector2.zero;
		VelZoom = 0;
		m_isInAutoCenterMode = true;
		m_autoCenterSetFrame = Time.frameCount;
	}

	/// <summary>
	/// The conversion returns (longitude, latitude) in x and y. When the check is requested and the
	/// point is already visible, it returns false and does not center.
	/// </summary>
	public bool CenterOnWorldPosition( Vector3 worldPosition, bool shouldCheckIfNeeded = true )
	{
		Vector2 coord = GetCoordFromWorldPosVec2( worldPosition.x, worldPosition.z );

		if ( shouldCheckIfNeeded && !CheckIfInvisibleOnScreenFromCoord( coord.y, coord.x ) )
			return false;

		CenterOnPosition( coord.y, coord.x );
		return true;
	}

	/// <summary>
	/// Returns false, and does nothing, when there is no local player.
	/// </summary>
	public bool TeleportOnPlayerBoat()
	{
		PlayerMe player = Game.Instance.PlayersManager.Me;

		if ( player == null )
			return false;

		TeleportOnPosition( player.Latitude, player.Longitude, false);

		return true;
	}

	public void CenterOnPlayerBoat()
	{
		CenterOnPlayerBoat( false );
	}

	/// <summary>
	/// Same as CenterOnWorldPosition but for the local player. It returns false when there is no
	/// player, or when the check is requested and the boat is already visible.
	/// </summary>
	public bool CenterOnPlayerBoat( bool shouldCheckIfNeeded )
	{
		PlayerMe player = Game.Instance.PlayersManager.Me;
		
		if ( player == null )
			return false;

		if ( shouldCheckIfNeeded && !m_projection.CheckIfInvisibleOnScreenFromCoord( player.Latitude, player.Longitude ) )
			return false;

		CenterOnPosition( player.Latitude, player.Longitude );
		return true;
	}

	/// <summary>
	/// Replaces the tween with a fresh one, which drops any auto-zoom in progress. Blur stays on
	/// only while there is zoom velocity.
	/// </summary>
	public void CancelAutoZoom()
	{
		m_cameraEffects.ShouldBlur = m_velZoom == 0;
		m_autoZoom = new Tween( this );
	}

	public void CancelCenterOn( bool shouldResetVel = false, bool dontCancelIfJustSet = false )
	{
		// a centering asked for on this very frame is kept
		if ( dontCancelIfJustSet && m_isInAutoCenterMode && m_autoCenterSetFrame == Time.frameCount )
			return;

		// Blur is reset even when no centering was active.
		m_cameraEffects.ShouldBlur = m_velZoom == 0;

		if ( !m_isInAutoCenterMode )
			return;

		m_autoCenterBotLeftLatitude  = 0;
		m_autoCenterBotLeftLongitude = 0;

		m_isInAutoCenterMode = false;

		// Drag velocity is kept unless asked otherwise, so the map can coast on after a cancelled
		// centering.
		if ( shouldResetVel )
		{
			m_velMove = Vector2.zero;
		}
	}

	/// <summary>
	/// Relies on the GridResolution integer values following the ResolutionPresets row order, with
	/// W360H180 lowest and W100H50 highest. Upgrading moves one step toward W360H180 and returns
	/// false when already there.
	/// </summary>
	public bool UpgradeResolution()
	{
		if ( m_nextGridResolution == Constants.GridResolution.W360H180 )
			return false;

		SetGridResolution( (Constants.GridResolution)( (int)m_nextGridResolution - 1 ) );
		return true;
	}

	public bool DowngradeResolution()
	{
		if ( m_nextGridResolution == Constants.GridResolution.W100H50 )
			return false;

		SetGridResolution( (Constants.GridResolution)( (int)m_nextGridResolution + 1 ) );
		return true;
	}
	
	/// <summary>
	/// Keeps the zoom fraction and bottom-left corner across the change. The zoom is saved before
	/// m_minRes and m_maxRes are recomputed for the new width, then mapped back onto the new range.
	/// A W180H90 row (180, 0, 400, 0, 38) gives Width 180, Height 90, camera local position (0, 40,
	/// 0), orthographic size 40 and wind resolution 38. _Init runs last because it sizes the mesh
	/// from the new Width and Height.
	/// </summary>
	public void SetGridResolution( Constants.GridResolution resolution, bool shouldPreloadData = true )
	{
		IsChangingGridResolution = true;

		m_nextGridResolution = resolution;
		
		uint width = ResolutionPresets[ (int)resolution, 0 ];
		float offsetX = ResolutionPresets[ (int)resolution, 1 ] / 10f;
		float offsetY = ResolutionPresets[ (int)resolution, 2 ] / 10f;
		float offsetZ = ResolutionPresets[ (int)resolution, 3 ] / 10f;

		m_windDisplay.ChangeWindResolution( (int)ResolutionPresets[ (int)resolution, 4 ] );
        
		if ( resolution == Constants.GridResolution.W360H180 )
		{
			ResolutionRatioMultiplier = 2f;
		}
		else if ( resolution == Constants.GridResolution.W270H135 )
		{
			ResolutionRatioMultiplier = 1.5f;
		}
		else if ( resolution == Constants.GridResolution.W180H90 )
		{
			ResolutionRatioMultiplier = 1f;
		}
		else if ( resolution == Constants.GridResolution.W120H60 )
		{
			ResolutionRatioMultiplier = 2f / 3f;
		}
		else if ( resolution == Constants.GridResolution.W100H50 )
		{
			ResolutionRatioMultiplier = 5f / 9f;
		}
		
		Width  = width;
		// Unsigned integer division: 270 gives 135.
		Height = ( width / 2 );
		
		m_projection.Init();
		
		m_mapCameraTransform.localPosition = new Vector3( offsetX, offsetY, offsetZ );
		m_mapCameraTransform.GetComponent< Camera >().orthographicSize = offsetY;
		m_mapGUIBotCamera.orthographicSize                             = offsetY;
		m_mapGUITopCamera.orthographicSize                             = offsetY;
		m_boatsCamera.orthographicSize                                 = offsetY;
		m_windCamera.orthographicSize                                  = offsetY;

		// The height map is reallocated to the new grid size. Any heights held before are dropped
		// until the data manager refills them.
		m_dataManager.GlobalHeightMap = new float[ Width, Height ];

		float prevZoomValue = m_currentZoom;
		float prevBotLeftLon = BotLeftLon;
		float prevBotLeftLat = BotLeftLat;

		m_minRes = (float)width / ( 360 - 1 );
		m_maxRes = (float)width * 3;

		// Resolution and the bottom-left corner are overwritten just below, so the lasting result
		// is the saved fraction mapped onto the new range. For example, 0.05 at W270H135 gives
		// 0.05 × (810 − 0.752) + 0.752 ≈ 41.2. The field write on the next line leaves the blur
		// flag unchanged.
		ZoomTo( prevZoomValue, false );
		m_velZoom = 0f;

		if ( !m_inGameQualityManager.IsOnHighestPreset )
		{
			// Below the highest quality preset the mesh keeps unit scale. On the highest preset,
			// UpdateZoomValue sets the vertical scale instead.
			transform.localScale = Vector3.one;
		}

		UpdateZoomValue();
		Resolution = prevZoomValue * ( m_maxRes - m_minRes ) + m_minRes;

		BotLeftLon = prevBotLeftLon;
		BotLeftLat = prevBotLeftLat;

		m_dataManager.ClearAll( shouldPreloadData );

		// clear greyZones waypoint, keep if its is the current leg
		if ( m_waypointsZone.gameObject.activeSelf )
			m_waypointsZone.DrawZones(); 

		if ( Singleton< WindStreamDisplay >.Instance != null )
		{
			Singleton< WindStreamDisplay >.Instance.SetResolution( (int)Width, (int)Height );
		}

		if ( Singleton< DensityDisplay >.Instance != null )
		{
			Singleton< DensityDisplay >.Instance.SetResolution( (int)Width, (int)Height );

		} 

		IsChangingGridResolution = false;

		// don't know why but I need these two lines to update the trail width
		StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;

		if ( stateInGame != null )
		{
			stateInGame.ForceUpdateAll();
		}

		// refresh waypoints
		m_waypointsDisplay.Refresh( false );
		
		RoadSuggestionControlManager suggestionManager = Singleton<RoadSuggestionControlManager>.Instance;
		if( suggestionManager != null && suggestionManager.isActiveAndEnabled)
			suggestionManager.RefreshSuggestionLine();

		// Rebuilds the mesh for the new Width × Height with a fresh Mesh object.
		_Init( true );
	}

	/// <summary>
	/// Going through the VelZoom setter also turns the blur off.
	/// </summary>
	public void Stop()
	{
		m_velMove = Vector2.zero;
		VelZoom  = 0;
	}

	/// <summary>
	/// Absolute jump in degrees. It stops all motion first so inertia cannot carry the view away
	/// from the target in the next LateUpdate.
	/// </summary>
	public void MoveTo( float lat, float lon, bool shouldRefreshData = true )
	{
		Stop();
		
		BotLeftLat = lat;
		BotLeftLon = lon;

		_CheckBounds();

		if ( shouldRefreshData )
			m_dataManager.Refresh( BotLeftLat, BotLeftLon, Resolution );

		m_mapWorldOffset.x = m_mapWorldOffset.y = 0;
		transform.position = m_mapOverallOffset;
	}

	/// <summary>
	/// positionDiff is in grid cells. Whole cells shift the bottom-left coordinate through MoveBy
	/// (negated, so dragging right lowers longitude). The fraction is kept in m_mapWorldOffset to
	/// slide the mesh. Example: 2.3 rounds outward to 3, the offset takes -0.7, and MoveBy moves
	/// -3/Resolution degrees. A later 0.5 rounds to 1 and brings the offset to -1.2. The loop
	/// carries one cell back, leaving offset -0.2 and a diff of 0, so no move.
	/// </summary>
	public void MoveByPointer( Vector2 positionDiff, bool shouldRefreshData = true )
	{
		bool isForcedToRefreshData = false;

        if ( positionDiff.x < 0 )
        {
	        // A forced refresh is asked for when the diff is under one cell. When y is nonzero,
	        // its test overwrites the x result.
	        isForcedToRefreshData = positionDiff.x > -1f;
	        float diff = (int)( positionDiff.x - 1 ) - positionDiff.x;
	        m_mapWorldOffset.x -= diff;
	        positionDiff.x = (int)( positionDiff.x - 1 );
        }
        else if ( positionDiff.x > 0 )
        {
	        isForcedToRefreshData = positionDiff.x < 1f;
	        float diff = (int)( positionDiff.x + 1 ) - positionDiff.x;
	        m_mapWorldOffset.x -= diff;
	        positionDiff.x = (int)( positionDiff.x + 1 );
        }

        if ( positionDiff.y < 0 )
        {
	        isForcedToRefreshData = positionDiff.y > -1f;
	        float diff = (int)( positionDiff.y - 1 ) - positionDiff.y;
	        m_mapWorldOffset.z -= diff;
	        positionDiff.y = (int)( positionDiff.y - 1 );
        }
        else if ( positionDiff.y > 0 )
        {
	        isForcedToRefreshData = positionDiff.y < 1f;
	        float diff = (int)( positionDiff.y + 1 ) - positionDiff.y;
	        m_mapWorldOffset.z -= diff;
	        positionDiff.y = (int)( positionDiff.y + 1 );
        }

        // Carries whole units out of the offset into positionDiff so its magnitude stays below one
        // cell.
        if ( m_mapWorldOffset.x < 0 )
        {
	        while ( m_mapWorldOffset.x <= -1 )
	        {
		        m_mapWorldOffset.x++;
		        positionDiff.x--;
	        }
        }
        else
        {
	        while ( m_mapWorldOffset.x >= 1 )
	        {
		        m_mapWorldOffset.x--;
		        positionDiff.x++;
	        }
        }

        if ( m_mapWorldOffset.z < 0 )
        {
	        while ( m_mapWorldOffset.z <= -1 )
	        {
		        m_mapWorldOffset.z++;
		        positionDiff.y--;
	        }
        }
        else
        {
	        while ( m_mapWorldOffset.z >= 1 )
	        {
		        m_mapWorldOffset.z--;
		        positionDiff.y++;
	        }
        }

        MoveBy( -positionDiff.x / Resolution, -positionDiff.y / Resolution, shouldRefreshData, isForcedToRefreshData );
    }

	/// <summary>
	/// Values are in degrees. The velocity for each axis takes the new value when it was zero or
	/// the direction reverses; otherwise it averages with it. For example, a velocity of 0.1 and a
	/// step of 0.3 give 0.2.
	/// </summary>
	public void MoveBy( float xValue, float yValue, bool shouldRefreshData = true, bool shouldForceRefreshData = false )
	{
		bool isMoveX = xValue != 0;
		bool isMoveY = yValue != 0;

		bool isMoving = isMoveX || isMoveY;
		
		if ( isMoving )
		{
			BotLeftLon += xValue;
			BotLeftLat += yValue;
		}

		// For an axis that did not move, a leftover nonzero offset (x for longitude, y for
		// latitude) supplies a one-cell velocity of ±1/Resolution in the offset's sign.
		if ( !isMoveX )
		{
			if ( m_mapWorldOffset.x != 0 )
				xValue = ( m_mapWorldOffset.x < 0 ? -1 : 1 ) / Resolution;
		}

		if ( !isMoveY )
		{
			if ( m_mapWorldOffset.y != 0 )
				yValue = ( m_mapWorldOffset.y < 0 ? -1 : 1 ) / Resolution;
		}
		
		if ( m_velMove.x == 0 || ( m_velMove.x > 0 && xValue < 0 ) || ( m_velMove.x < 0 && xValue > 0 ) )
		{
			m_velMove.x = xValue;
		}
		else
		{
			m_velMove.x = ( m_velMove.x + xValue ) * 0.5f;
		}
		
		if ( m_velMove.y == 0 || ( m_velMove.y > 0 && yValue < 0 ) || ( m_velMove.y < 0 && yValue > 0 ) )
		{
			m_velMove.y = yValue;
		}
		else
		{
			m_velMove.y = ( m_velMove.y + yValue ) * 0.5f;
		}

		// When the projection reports the latitude limit was hit, _CheckBounds zeroes the vertical
		// velocity, and the vertical sub-cell offset is cleared here.
		if ( _CheckBounds() )
			m_mapWorldOffset.z = 0;
		
		// Data is refreshed only when the coordinates actually changed, even if the velocity
		// changed.
		if( isMoving && shouldRefreshData )
			m_dataManager.Refresh( BotLeftLat, BotLeftLon, Resolution, shouldForceRefreshData );
		
		transform.position = m_mapWorldOffset + m_mapOverallOffset;
	}
	
	/// <summary>
	/// rezRatio is a relative change: 0.05 raises Resolution by 5%. The pivot, given in grid cells,
	/// is converted to degrees before and after the change so its coordinate stays fixed. With
	/// Width 180, ratio 0.5 and Resolution 10 → 10.5, the pivot is 90 cells: 9° before and 8.571°
	/// after, so BotLeftLon rises by 0.429°. The ratios are also stored for zoom inertia.
	/// </summary>
	public void ZoomBy( float rezRatio = 0.05f, bool shouldRefreshData = true, bool shoulOverrideVelocity = false, float lonOffsetRatio = 0.5f, float latOffsetRatio = 0.5f )
	{
		float resChangedAmount = Resolution * rezRatio;

		float offsetLon = Width  * ( m_lonOffsetRatio = lonOffsetRatio );
		float offsetLat = Height * ( m_latOffsetRatio = latOffsetRatio );

		// Clamps the step to land exactly on m_minRes or m_maxRes. When already on that limit, it
		// zeroes the zoom velocity and returns without moving.
		if ( Resolution + resChangedAmount < m_minRes )
		{
			if ( Resolution == m_minRes )
			{
				VelZoom = 0;
				return;
			}
            
			VelZoom = -0.0001f;
			resChangedAmount = m_minRes - Resolution;
		}
		else if ( Resolution + resChangedAmount > m_maxRes )
		{
			if ( Resolution == m_maxRes )
			{
				VelZoom = 0;
				return;
			}

			VelZoom = 0.0001f;
			resChangedAmount = m_maxRes - Resolution;
		}
		else if ( !shoulOverrideVelocity && m_velZoom != 0 )
		{
			// A step in the same direction as the current zoom velocity is averaged with that
			// velocity, which smooths repeated wheel input.
			if ( ( m_velZoom > 0 && resChangedAmount > 0 ) || ( m_velZoom < 0 && resChangedAmount < 0 ) )
			{
				resChangedAmount = ( m_velZoom + resChangedAmount ) * 0.5f;
			}
		}
        
		// The zoom velocity stores the absolute change in Resolution. Any change below 0.001
		// counts as stopped.
		VelZoom = ( Mathf.Abs( resChangedAmount ) < 0.001f ) ? 0 : resChangedAmount;
        
		// add zoom offset
		BotLeftLon += offsetLon / Resolution;
		BotLeftLat += offsetLat / Resolution;

		// apply zoom
		Resolution += resChangedAmount;

		// reduce zoom offset by the new zoom value
		BotLeftLon -= offsetLon / Resolution;
		BotLeftLat -= offsetLat / Resolution;

		_CheckBounds();

		if( shouldRefreshData )
			m_dataManager.Refresh( BotLeftLat, BotLeftLon, Resolution );
	}

	/// <summary>
	/// Maps a 0..1 zoom fraction linearly onto the resolution range and turns it into a relative
	/// ratio. At W180H90 (min ≈ 0.501, max 540), 0.5 targets about 270.25, which from Resolution 27
	/// is a ratio of about 9.0. Without shouldOverrideVel, same-direction velocity blending can
	/// stop short of the target.
	/// </summary>
	public void ZoomTo( float zoomValue, bool shouldOverrideVel = false )
	{
		zoomValue = Mathf.Clamp01( zoomValue );

		float targetResolution = zoomValue * ( m_maxRes - m_minRes ) + m_minRes;
		float zoomAmount       = ( ( targetResolution - Resolution ) / Resolution );
		ZoomBy( zoomAmount, true, shouldOverrideVel );
	}

	/// <summary>
	/// course is a change in zoom fraction, and the target is clamped to 0..1. UpdateZoomValue runs
	/// first so the tween starts from the current zoom. Each tween step calls ZoomTo through
	/// _OnAutoZoom.
	/// </summary>
	public void AutoZoomBy( float course, float timeS, Transitions.Type transition = Transitions.Type.easeOut )
	{
	    m_cameraEffects.ShouldBlur = true;

		UpdateZoomValue();
		m_autoZoom.TweenFunctionFloat( _OnAutoZoom, Zoom, Mathf.Clamp01( Zoom + course ), transition, timeS, 0 );
	}

	private void _OnAutoZoom( float zoomValue )
	{
		ZoomTo( zoomValue );
	}

	/// <summary>
	/// Copies the current Colors and Vertices into the mesh; normals are recomputed only on the
	/// highest quality preset. Needs _Init to have created m_mesh. Predictions are refreshed only
	/// while the map is not moving.
	/// </summary>
	public void RefreshHeights()
	{
		if ( m_isRefreshing )
		{
			m_hasPushRefresh = true;
			return;
		}

		m_mesh.colors = Colors;
		m_mesh.vertices = Vertices;

	    if ( m_inGameQualityManager.IsOnHighestPreset )
	    {
	        m_mesh.RecalculateNormals();
	    }

        if ( IsMapStill )
        {
            PredictionManager predictionManager = Game.Instance.PredictionManager;
            if( predictionManager != null )
                predictionManager.Refresh( false );
        }

        m_isRefreshing = false;
	}

	/// <summary>
	/// Averages the leg's points in world space and converts the result back to a coordinate; the
	/// Vector2 entries hold (latitude, longitude). Start and end are each added three times, so
	/// they weigh three times as much as each displayed checkpoint. It teleports to the center,
	/// zooms to 0.99, then shrinks Resolution by 10% per pass until every point is visible. It
	/// stops after 100 passes or near zero zoom.
	/// </summary>
	public void CenterOnRace( LegInfos legInfos )
	{
		int i = -1;

		List< Vector2 > coords = new List< Vector2 >();

		coords.Add( new Vector2( legInfos.start.lat, legInfos.start.lon ) );
		coords.Add( new Vector2( legInfos.end.lat, legInfos.end.lon ) );
		coords.Add( new Vector2( legInfos.start.lat, legInfos.start.lon ) );
		coords.Add( new Vector2( legInfos.end.lat, legInfos.end.lon ) );
		coords.Add( new Vector2( legInfos.start.lat, legInfos.start.lon ) );
		coords.Add( new Vector2( legInfos.end.lat, legInfos.end.lon ) );


		if (legInfos.checkpoints != null && legInfos.checkpoints.Count > 0)
		{
			i = -1;
			while ( ++i < legInfos.checkpoints.Count )
			{
				if ( legInfos.checkpoints[ i ].display != CheckpointInfos.Display.none )
					coords.Add( new Vector2( legInfos.checkpoints[ i ].start.lat, legInfos.checkpoints[ i ].start.lon ) );
			}
		}

		Vector3 centerWorldPosition = Vector3.zero;

		i = -1;
		while ( ++i < coords.Count )
		{
			centerWorldPosition += GetWorldPos3DFromCoord( coords[ i ].x, coords[ i ].y );
		}

		centerWorldPosition /= coords.Count;
		Coord centerPosition = m_projection.GetCoordFromWorldPos( centerWorldPosition.x, centerWorldPosition.z );
		
		TeleportOnPosition( centerPosition.Latitude, centerPosition.Longitude );

		// start zoom
		float checkZoomValue = 0.99f;

		ZoomTo( checkZoomValue );

		bool isRaceInScreen = false;
		// The 10% zoom-out also runs on the pass that finds every point visible. The result ends
		// one step further out, and then a further 50% zoom-out follows.
		for ( int zoomTry = 0; !isRaceInScreen && checkZoomValue > 0.0001f && zoomTry < 100; checkZoomValue = m_currentZoom, zoomTry++ )
		{
			isRaceInScreen = true;
			i = -1;
			while ( ++i < coords.Count )
			{
				if ( m_projection.CheckIfInvisibleOnScreenFromCoord( coords[ i ].x, coords[ i ].y ) )
					isRaceInScreen = false;
			}

			ZoomBy( -0.1f, false );
			UpdateZoomValue();
		}

		ZoomBy( -0.5f );
		UpdateZoomValue();
	}

	/// <summary>
	/// These wrappers forward to whichever projection ChangeProjection last built, so their results
	/// change when the projection changes.
	/// </summary>
	public Vector3 GetWorldPos3DFromCoord( float lat, float lon, float yOffset = 0, bool alwaysOnScreen = true )
	{
		return m_projection.GetWorldPos3DFromCoord( lat, lon, yOffset, alwaysOnScreen );
	}

	public Vector4 GetWorldPos3DFromCoordWithOffset( float lat, float lon, float forceXOffset = float.NaN, float yOffset = 0, bool alwaysOnScreen = true )
	{
		return m_projection.GetWorldPos3DFromCoordWithOffset( lat, lon, forceXOffset, yOffset, alwaysOnScreen );
	}

	public Vector3[] GetWorldPos3DPairFromCoord( float lat1, float lon1, float lat2, float lon2, float yOffset = 0 )
	{
		return m_projection.GetWorldPos3DPairFromCoord( lat1, lon1, lat2, lon2, yOffset );
	}

	public Vector2 GetWorldPos2DFromCoord( float lat, float lon, bool alwaysOnScreen = true )
	{
		return m_projection.GetWorldPos2DFromCoord( lat, lon, alwaysOnScreen );
	}

	public Coord GetCoordFromWorldPos( float x, float y )
	{
		return m_projection.GetCoordFromWorldPos( x, y );
	}

	public Vector2 GetCoordFromWorldPosVec2( float x, float y )
	{
		return m_projection.GetCoordFromWorldPosVec2( x, y );
	}

	public Vector3 GetViewCenterWorldPosition( float yOffset = 0 )
	{
		return m_projection.GetViewCenterWorldPosition( yOffset );
	}

	public Vector2 GetViewCenterCoord()
	{
		return m_projection.GetViewCenterCoord();
	}

	public Vector2 GetBotLeftCoordFromCenteredCoord( float lat, float lon )
	{
		return m_projection.GetBotLeftCoordFromCenteredCoord( lat, lon, 0.5f, 0.5f );
	}

	public Rect GetCoordBorders()
	{
		return m_projection.GetCoordBorders();
	}

	public Rect GetWorldSpaceBorders()
	{
		return m_projection.GetWorldSpaceBorders();
	}

	public Rect GetCoordViewRectBorders()
	{
		return m_projection.GetCoordViewRectBorders();
	}

	public Vector3 GetWorldPosFromCanvasPos( Vector3 position, float yOffset = 0 )
	{
		return m_projection.GetWorldPosFromCanvasPos( position, yOffset );
	}

	public bool CheckIfInvisibleOnScreenFromWorldPos( Vector3 worldPosition )
	{
		return m_projection.CheckIfInvisibleOnScreenFromWorldPos( worldPosition );
	}

	public bool CheckIfInvisibleOnScreenFromCoord( float lat, float lon )
	{
		return m_projection.CheckIfInvisibleOnScreenFromCoord( lat, lon );
	}

	public bool CheckIfOutOfScreenFromCoord( float lat, float lon, Rect? forcedCoordBorders = null )
	{
		return m_projection.CheckIfOutOfScreenFromCoord( lat, lon, forcedCoordBorders );
	}

	/// <summary>
	/// Adds WorldOffset to each point so drawn lines follow the mesh's sub-cell slide. A null
	/// result from the projection is returned as is.
	/// </summary>
	public Vector3[] GetOrthoLineWorldPointsFromCoords( List< Vector2 > coords, Vector2 to, float yOffset = 0, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10, bool shouldApplyWorldOffset = true )
	{
		Vector3[] points = m_projection.GetOrthoLineWorldPointsFromCoords( coords, to, yOffset, shouldExcludeFirst, shouldExcludeLast, maxNumPoints );

		if ( !shouldApplyWorldOffset )
			return points;

		int numPoints = points != null ? points.Length : 0;
		for ( int i = 0; i < numPoints; i++ )
		{
			points[ i ] += WorldOffset;
		}

		return points;
	}
	
	public Vector3[] GetOrthoLineWorldPointsFromCoords( Vector2 from, Vector2 to, float yOffset = 0, float segmentsDistanceKm = 10, bool shouldExcludeFirst = true, bool shouldExcludeLast = false, int maxNumPoints = 10, bool shouldApplyWorldOffset = true )
	{
		Vector3[] points = m_projection.GetOrthoLineWorldPointsFromCoords( from, to, yOffset, segmentsDistanceKm, shouldExcludeFirst, shouldExcludeLast, maxNumPoints );

		if ( !shouldApplyWorldOffset )
			return points;

		int numPoints = points != null ? points.Length : 0;
		for ( int i = 0; i < numPoints; i++ )
		{
			points[ i ] += WorldOffset;
		}

		return points;
	}

	public bool IsCollidingLand( float lat, float lon, bool shouldCheckAround = false )
	{
		return GetHeight( lat, lon, shouldCheckAround ) > constMinHeightForCollision;
	}

	public bool IsCollidingLand( Vector3 worldPos, bool shouldCheckAround = false )
	{
		return GetHeight( worldPos, shouldCheckAround ) > constMinHeightForCollision;
	}
	
	/// <summary>
	/// The vector holds (longitude, latitude), so y is passed as latitude.
	/// </summary>
	public bool IsCollidingLand( Vector2 coords, bool shouldCheckAround = false )
	{
		return GetHeight( coords.y, coords.x, shouldCheckAround ) > constMinHeightForCollision;
	}

	private const float constMinHeightForCollision = 0.01f;
	
	/// <summary>
	/// Shifts centered mesh space into array indices and removes the sub-cell slide: with Width 180
	/// and no offset, world x 0 maps to column 90. Out-of-range and outermost cells return the
	/// default, so the ±1 neighbour reads below always stay inside the array. With
	/// shouldCheckAround it returns the first cell above the threshold, checking the center, then
	/// the diagonals, then the orthogonals. If none is above it, it returns the value of the cell
	/// below.
	/// </summary>
	public float GetHeight( Vector3 worldPos, bool shouldCheckAround = false, float outOfBoundDefault = 0 )
	{
		worldPos.x += ( Width * 0.5f ) - WorldOffset.x;
		worldPos.z += ( Height * 0.5f ) - WorldOffset.z;

		int x = Mathf.RoundToInt( worldPos.x );
		int y = Mathf.RoundToInt( worldPos.z );

		if ( x >= Width )
			return outOfBoundDefault;

		if ( y >= Height )
			return outOfBoundDefault;

		if ( x < 0 )
			return outOfBoundDefault;

		if ( y < 0 )
			return outOfBoundDefault;

		if ( x == 0 || x == Width - 1 )
			return outOfBoundDefault;

		if ( y == 0 || y == Height - 1 )
			return outOfBoundDefault;
		
		float height;
		if ( shouldCheckAround )
		{
			if ( ( height = m_dataManager.GlobalHeightMap[ x, y ] ) > constMinHeightForCollision )
				return height;

			// 45 degrees check
			if ( ( height = m_dataManager.GlobalHeightMap[ x + 1, y + 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x + 1, y - 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y + 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y - 1 ] ) > constMinHeightForCollision )
				return height;

			// corner check
			if ( (height = m_dataManager.GlobalHeightMap[ x + 1, y ] ) > constMinHeightForCollision )
				return height;
			
			if ( ( height = m_dataManager.GlobalHeightMap[ x, y + 1 ] ) > constMinHeightForCollision )
				return height;

			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y ] ) > constMinHeightForCollision )
				return height;

			return height = m_dataManager.GlobalHeightMap[ x, y - 1 ];
		}

		return m_dataManager.GlobalHeightMap[ x, y ];
	}

	/// <summary>
	/// Same lookup as the world-position overload, but WorldOffset is not subtracted here.
	/// </summary>
	public float GetHeight( float lat, float lon, bool shouldCheckAround = false, float outOfBoundDefault = 0 )
	{
		Vector2 gridCoord = GetWorldPos2DFromCoord( lat, lon );

		gridCoord.x += ( Width * 0.5f );
		gridCoord.y += ( Height * 0.5f );

		int x = Mathf.RoundToInt( gridCoord.x );  
		int y = Mathf.RoundToInt( gridCoord.y );

		if ( x >= Width )
			return outOfBoundDefault;

		if ( y >= Height )
			return outOfBoundDefault;

		if ( x < 0 )
			return outOfBoundDefault;

		if ( y < 0 )
			return outOfBoundDefault;

		if ( x == 0 || x == Width - 1 )
			return outOfBoundDefault;

		if ( y == 0 || y == Height - 1 )
			return outOfBoundDefault;
		
		float height;
		if ( shouldCheckAround )
		{
			if ( ( height = m_dataManager.GlobalHeightMap[ x, y ] ) > constMinHeightForCollision )
				return height;

			// 45 degrees check
			if ( ( height = m_dataManager.GlobalHeightMap[ x + 1, y + 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x + 1, y - 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y + 1 ] ) > constMinHeightForCollision )
				return height;
			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y - 1 ] ) > constMinHeightForCollision )
				return height;

			// corner check
			if ( (height = m_dataManager.GlobalHeightMap[ x + 1, y ] ) > constMinHeightForCollision )
				return height;
			
			if ( ( height = m_dataManager.GlobalHeightMap[ x, y + 1 ] ) > constMinHeightForCollision )
				return height;

			if ( ( height = m_dataManager.GlobalHeightMap[ x - 1, y ] ) > constMinHeightForCollision )
				return height;

			return height = m_dataManager.GlobalHeightMap[ x, y - 1 ];
		}

		return m_dataManager.GlobalHeightMap[ x, y ];
	}
	
	/// <summary>
	/// The zoom fraction is linear in Resolution. The linear zoom uses 1 + 0.135·ln(zoom), clamped
	/// to 0..1: zoom 0.05 gives about 0.596, 0.0008 gives about 0.037, and 1 gives 1. On the
	/// highest preset the vertical scale runs from 0.5 to 2. The overall offset at zoom 0.05 with
	/// multiplier 1.5 is 0.0375.
	/// </summary>
	public void UpdateZoomValue()
	{
		m_currentZoom       = ( Resolution - m_minRes ) / ( m_maxRes - m_minRes );
		m_currentZoomLinear = Mathf.Clamp( 1f + 0.135f * Mathf.Log( Mathf.Max( 0.0008f, m_currentZoom ) ), 0, 1 );

		if ( m_inGameQualityManager.IsOnHighestPreset )
	    {
            transform.localScale = new Vector3( 1, 0.5f + m_currentZoomLinear * 1.5f, 1 );
        }

		m_mapOverallOffset.x = m_mapOverallOffset.z = 0.5f * ResolutionRatioMultiplier * m_currentZoom;
		transform.position = m_mapWorldOffset + m_mapOverallOffset;
	}
	
	/// <summary>
	/// One row per GridResolution value, from 360 wide down to 100: grid width, camera x, y and z
	/// offsets in tenths, and wind resolution.
	/// </summary>
	public static uint[,] ResolutionPresets = new uint[,] { { 360, 0, 800, 0, 46 }, { 270, 0, 600, 0, 42 }, { 180, 0, 400, 0, 38 }, { 120, 0, 266, 0, 34 }, { 100, 0, 222, 0, 30 } };
	/// <summary>
	/// Shared static grid size in cells, set only by SetGridResolution, with Height always Width/2.
	/// _Init and GetHeight size and index against it.
	/// </summary>
	public static uint Width  = 180;
	public static uint Height = 90;
	/// <summary>
	/// Allocated by _Init with Width × Height entries in row-major order (index = z × cols + x).
	/// RefreshHeights pushes whatever they currently hold.
	/// </summary>
	public Vector3[] Vertices = null;
	[HideInInspector]
	public Color[] Colors     = null;
	public Texture2D HeightMapData = null;
	
	public readonly float SeaHeight = 0.001f;
	
	/// <summary>
	/// Builds a flat grid centered on the origin with one vertex per cell and UVs from 0 to (cols −
	/// 1)/cols. The largest preset, 360 × 180, gives 64,800 vertices, just under the 65,536 that a
	/// default 16-bit index buffer can address. The final refresh is not forced.
	/// </summary>
	private void _Init( bool shoulReset = false )
	{
		if ( m_mesh == null || shoulReset == true )
		{
			GetComponent<MeshFilter> ().mesh = m_mesh = new Mesh ();
			m_mesh.name = "Procedural Grid";
		}

		// input mesh properties
		m_mesh.MarkDynamic();

		int cols = (int) Width;
		int rows = (int) Height;

		float width  = cols / 2.0f;
		float height = rows / 2.0f;

		int nVertices = cols * rows;
		Vertices = new Vector3[ nVertices ];
		Colors = new Color[ nVertices ];
		Vector2[] UVs    = new Vector2[ nVertices ];

		// create procedural vertices
		int vertexIndex = 0;
		for ( int zVertex = 0; zVertex < rows; zVertex++)
		{
			for ( int xVertex = 0; xVertex < cols; xVertex++ )
			{
				Vertices[ vertexIndex ] = new Vector3( xVertex - width, 0, zVertex - height );
				UVs[ vertexIndex ] = new Vector2( (float)xVertex / cols, (float)zVertex / rows );
				vertexIndex++;
			}
		}

		// Update vertices, uvs and normals
		m_mesh.vertices = Vertices;
		m_mesh.uv = UVs;

		// Each quad gives two triangles, (v, v+cols, v+1) and (v+1, v+cols, v+cols+1); for cols
		// 180 the first quad is 0, 180, 1 and 1, 180, 181. 180 × 90 needs 179 × 89 × 6 = 95,586
		// indices.
		int[] triangles = new int[ ( cols - 1 ) * ( rows - 1 ) * 6 ];
		int index = 0;
		int baseVertex = 0;

		for (int zVertex = 0; zVertex < rows - 1; zVertex++)
		{
			for (int xVertex = 0; xVertex < cols - 1; xVertex++)
			{
				triangles [index] = baseVertex;
				triangles [index + 3] = triangles [index + 2] = baseVertex + 1;
				triangles [index + 4] = triangles [index + 1] = baseVertex + cols;
				triangles [index + 5] = baseVertex + cols + 1;

				index += 6;
				baseVertex++;
			}
			// Skips the last vertex of each row so no quad wraps from one row's end to the next
			// row's start.
			baseVertex++;
		}

		m_mesh.triangles = triangles;
		triangles = null;

		m_mesh.RecalculateNormals();

		m_dataManager.Refresh( BotLeftLat, BotLeftLon, Resolution, false );
	}
	
	/// <summary>
	/// Delegates the latitude limit test to the projection. A hit zeroes the vertical velocity, and
	/// the returned flag lets MoveBy clear the vertical sub-cell offset.
	/// </summary>
	private bool _CheckBounds()
	{
		if ( m_projection.CheckBounds( m_maxLatitude ) )
		{
			    m_velMove.y = 0;
			    return true;
		}

		return false;
	}
}
