/*
 * Shows the wind at the probe's spot on the world map (angle, speed and distance from the player)
 * and spins the probe icon at a rate set by the wind speed. Each frame, Update turns the probe's
 * world position, minus the grid's WorldOffset, into a longitude/latitude pair. It asks the winds
 * manager for data only when the position, coordinate or prevision time has changed, or when
 * m_shouldForceUpdate is set. Any failure blanks the texts and sets that flag, so the next frame
 * retries. Refresh, CenterOnView, ResetToStartLocation and OnDrag move the probe or set the flag
 * so that Update recomputes.
 */
using GameSparks.Core;
using TMPro;
using UnityEngine;

public class ProbeController : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro m_angleText;
    [SerializeField]
    private TextMeshPro m_speedText;
    [SerializeField]
    private TextMeshPro m_distAndAngleText;
    [SerializeField]
    private SphereCollider m_collider1;
    [SerializeField]
    private SphereCollider m_collider2;
    [SerializeField]
    private Transform m_probeIcon;
    [SerializeField]
    private Transform m_probeStartLocationTransform;
    [SerializeField]
    private bool m_shouldFollowMouse = false;
    [SerializeField]
    private bool m_shouldStayInCoord = true;
    [SerializeField]
    private Camera m_orthoCam;
    [SerializeField]
    private TextAnchor m_defaultSpeedTextAnchor;
    [SerializeField]
    private float m_windSpeedReferenceKts = 16;
    [SerializeField]
    private int m_maxWindLoadNumFailures = 20;
    [SerializeField]
    private float m_windLoadFailureCountResetTimeS = 5;
    [SerializeField]
    private float m_yOffset = 20;
    [SerializeField]
    private WindsListController m_windListController;
    [SerializeField]
    private WorldMapInputs m_mapInputs;

    private MapDisplayGrid m_grid;
    private Constants.PrevisionTime m_currPrevTime;
    /// <summary>
    /// NaN marks "nothing seen yet": any comparison with NaN is false, so the first Update after
    /// start or OnDisable never takes the unchanged-position early return.
    /// </summary>
    private Vector3 m_lastPosition = new Vector3(float.NaN, float.NaN, float.NaN);
    private Vector2 m_lastCoord = new Vector2(float.NaN, float.NaN);
    private int m_numWindLoadFailures = 0;
    private float m_windLoadFailureCountResetTimeRemainingS = 0;
    private bool m_isDraggedOnCollider1 = false;
    private bool m_shouldForceUpdate = false;
    private float m_currentWindSpeedKts = float.NaN;
    private Vector3 m_dragOffset = Vector3.zero;

    public Vector2 Coord { get { return m_lastCoord; } }
    public float YOffset { get { return m_yOffset; } }
    public Vector3 DragOffset { get { return m_dragOffset; } private set{ m_dragOffset = value; } }
    private MapDisplayGrid _MapDisplayGrid
    {
        get
        {
            if (m_grid == null)
            {
                GameObject mapObj = GameObject.FindGameObjectWithTag("MapDisplay");
                m_grid = mapObj != null ? mapObj.GetComponent<MapDisplayGrid>() : null;
            }
            return m_grid;
        }
    }

    void Awake()
    {
        m_angleText.text = string.Empty;
        m_speedText.text = string.Empty;
        m_distAndAngleText.text = string.Empty;
        // An instance set to follow the mouse clears the flag and destroys its own GameObject
        // during Awake.
        if(m_shouldFollowMouse)
        {
            m_shouldFollowMouse = false;
            Destroy(gameObject);
        }
    }

    public float ZOffset
    {
        get
        {
            // Nonzero only while the drag began on m_collider1: collider z scale × collider
            // center.y × probe z scale. The mouse-follow branch of Update subtracts it from z.
            return m_isDraggedOnCollider1 ? m_collider1.gameObject.transform.localScale.z * m_collider1.center.y * transform.localScale.z : 0;
        }
    }

    void OnDisable()
    {
        m_angleText.text = string.Empty;
        m_speedText.text = string.Empty;
        m_distAndAngleText.text = string.Empty;
        m_shouldForceUpdate = false;
        // Clearing the coordinate stops the stay-in-coord branch from snapping back to a stale
        // spot after re-enabling, and forces a fresh lookup.
        m_lastCoord = new Vector2(float.NaN, float.NaN);
    }

    void OnEnable()
    {
        MapDisplayGrid grid = _MapDisplayGrid;
        if (grid != null)
        {
            _SetScale(2 * grid.ResolutionRatioMultiplier);
        }
        ResetToStartLocation();
    }

    void Update()
    {
        if (Game.Instance == null)
        {
            // Returns without blanking the texts, unlike the failure paths below.
            return;
        }
        MapDisplayGrid grid = _MapDisplayGrid;
        if(grid == null)
        {
            _OnUpdateFailure();
            return;
        }
        // When set, the stored coordinate is reused as it is instead of being derived again from
        // the world position.
        bool bNoTransformCorrection = false;

        if (m_shouldFollowMouse)
        {
            Vector3 worldMouse = m_orthoCam.ScreenToWorldPoint(Input.mousePosition);
            worldMouse.y = m_yOffset;
            worldMouse.z -= ZOffset;
            transform.position = worldMouse;
        }
        else if(m_shouldStayInCoord && !m_mapInputs.IsDraggingProbe && !float.IsNaN(m_lastCoord.y) && !float.IsNaN(m_lastCoord.x))
        {
            // Pins the probe to its last coordinate while it is not being dragged, passing
            // latitude (y) then longitude (x). The m_grid field is already filled by the property
            // read above.
            Vector3 transformPos = transform.position;
            transform.position = grid.GetWorldPos3DFromCoord(m_lastCoord.y,m_lastCoord.x, transformPos.y, true) + m_grid.WorldOffset;
            bNoTransformCorrection = true;
        }
        

        // Once failures reach the limit, lookups stop until the timer runs out. The timer starts
        // at 0, so the first time the limit is reached it expires at once: the counter resets and
        // the timer is set to the full period, which then governs the next time the limit is hit.
        if (m_numWindLoadFailures >= m_maxWindLoadNumFailures)
        {
            m_windLoadFailureCountResetTimeRemainingS -= Time.deltaTime;
            if(m_windLoadFailureCountResetTimeRemainingS > 0)
            {
                _OnUpdateFailure();
                return;
            }
            m_windLoadFailureCountResetTimeRemainingS = m_windLoadFailureCountResetTimeS;
            m_numWindLoadFailures = 0;
        }

        if (m_probeIcon != null && !float.IsNaN(m_currentWindSpeedKts))
        {
            // Degrees per frame = stored speed / reference × −360 × deltaTime. With the 16
            // reference, a stored 32 turns the icon two full turns per second about z.
            float angleDeltaDegrees = m_currentWindSpeedKts / m_windSpeedReferenceKts * -360 * Time.deltaTime;
            m_probeIcon.Rotate(new Vector3(0, 0, angleDeltaDegrees));
        }

        float targetScale = 2 * grid.ResolutionRatioMultiplier;
        if (transform.localScale.x != targetScale)
        {
            _SetScale(targetScale);
        }

        IWindManager manager = Game.Instance.WindsManager;
        if (manager == null || !manager.IsStarted)
        {
            _OnUpdateFailure();
            return;
        }

        Vector3 transformPositionWithNoOffset = transform.position - m_grid.WorldOffset;
        // x is longitude and y is latitude, matching the playerCoord built below.
        Vector2 coord = bNoTransformCorrection ? m_lastCoord : grid.GetCoordFromWorldPosVec2(transformPositionWithNoOffset.x, transformPositionWithNoOffset.z);
        Constants.PrevisionTime prevTime = m_windListController.PrevisionTimeSelection;
        // Skips the lookup and leaves the current texts in place when nothing that affects the
        // result has changed.
        if (!m_shouldForceUpdate &&
            m_lastPosition.x == transformPositionWithNoOffset.x && m_lastPosition.z == transformPositionWithNoOffset.z &&
            m_currPrevTime == prevTime &&
            !float.IsNaN(m_lastCoord.y) && !float.IsNaN(m_lastCoord.x) &&
            coord.x == m_lastCoord.x && coord.y == m_lastCoord.y)
        {
            return;
        }
        m_shouldForceUpdate = false;
        m_lastPosition = transformPositionWithNoOffset;
        m_lastCoord = coord;
        m_currPrevTime = prevTime;
        // The prevision enum's integer value is added to the manager's StartDeltaHours to pick the
        // forecast slot.
        WindData? windData = manager.GetWindData(coord.y, coord.x, 
            manager.StartDeltaHours + (int)prevTime);

        // Only a missing wind result counts toward the failure limit; the other failure paths just
        // blank the display.
        if (!(windData is WindData))
        {
            _OnUpdateFailure(true);
            return;
        }

        m_numWindLoadFailures = 0;

        WindData wind = (WindData)windData;

        PlayerMe me = Game.Instance.PlayersManager.Me;
        if (me == null || float.IsNaN(wind.AngleDegree) || float.IsNaN(wind.SpeedKmh))
        {
            _OnUpdateFailure();
            return;
        }
        // The SpeedKmh value is stored here and drives the icon spin above.
        m_currentWindSpeedKts = wind.SpeedKmh;

        PlayerPreferences pref = Game.Instance.Preferences;
        bool usingMetrics = pref != null ? pref.IsUsingMetric : false;
        m_angleText.text = VRStringUtils.FloatToString(wind.AngleDegree,0) + "°";
        // 1.852 km per nautical mile: 37.04 km/h shows as 20.0 with the knots label when metric is
        // off.
        m_speedText.text = VRStringUtils.FloatToString(usingMetrics ? wind.SpeedKmh : wind.SpeedKmh / 1.852f, 1, 1) +
            " " + (usingMetrics ? Game.Instance.Localizator.GetLoc("vro.app.general.Kmh") : Game.Instance.Localizator.GetLoc("vro.app.general.Nds"));
        Vector2 playerCoord = new Vector2(me.Longitude, me.Latitude);
        Vector2 probeCoord = coord;
        float distMilesLoxon = SailUtils.GetDistLoxoMiles(playerCoord, probeCoord);
        float distMilesOrtho = SailUtils.GetDistOrthoMiles(playerCoord, probeCoord);
        // Shows the shorter of the rhumb-line and great-circle distances.
        float actualDistMiles = distMilesOrtho < distMilesLoxon ? distMilesOrtho : distMilesLoxon;
        if (usingMetrics)
        {
            // Converts nautical miles to kilometres with the same 1.852 factor.
            actualDistMiles *= 1.852f;
        }
        m_distAndAngleText.text = VRStringUtils.FloatToString(actualDistMiles, 1, 2, false, true, false) + " " +
            Game.Instance.Localizator.GetLoc(usingMetrics ? "vro.app.general.Km" : "vro.app.general.Mille");
    }

    public void Toggle()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }
    public void Toggle(TogglePhase phase)
    {
        // The probe is active only in Phase1; any other phase hides it.
        gameObject.SetActive(phase == TogglePhase.Phase1);
    }

    public void SetWindAngleDisplayEnability(bool value)
    {
        m_angleText.gameObject.SetActive(value);
    }

    public void Refresh()
    {
        // Forces a full recompute within this call instead of waiting for the next frame.
        m_shouldForceUpdate = true;
        Update();
    }
    public void CenterOnView()
    {
        MapDisplayGrid grid = _MapDisplayGrid;
        if(grid != null)
        {
            Vector3 otherPosition = grid.GetViewCenterWorldPosition();
            otherPosition.y = m_yOffset;
            transform.position = otherPosition;
        }
        // The flag is set even when no grid was found, so the next Update still looks up the wind.
        m_shouldForceUpdate = true;
    }

    public void ResetToStartLocation()
    {
        if(m_shouldFollowMouse)
        {
            // A mouse-following probe has no fixed start spot, so Update places it under the
            // cursor.
            Update();
            return;
        }
        if(m_probeStartLocationTransform != null)
        {
            MapDisplayGrid grid = _MapDisplayGrid;
            if(grid != null)
            {
                // The start marker lives in canvas space, so it is converted to map world space
                // and lifted to m_yOffset.
                Vector3 otherPosition = grid.GetWorldPosFromCanvasPos(m_probeStartLocationTransform.position);
                otherPosition.y = m_yOffset;
                transform.position = otherPosition;
            }    
        }
        m_shouldForceUpdate = true;
    }

    public void OnDrag(Collider collider, Vector3 fromPosition)
    {
        // Records whether the drag began on m_collider1, which switches ZOffset on or off.
        m_isDraggedOnCollider1 = collider == m_collider1;
        m_dragOffset = fromPosition - transform.position;
        // Zeroing y keeps the grab offset in the map plane.
        m_dragOffset.y = 0;
    }

    /// <summary>
    /// NaN speed stops the icon spin, and the force flag keeps the next frame from being skipped as
    /// unchanged.
    /// </summary>
    private void _OnUpdateFailure(bool shouldIncrementNumWindLoadFailures = false)
    {
        m_angleText.text = string.Empty;
        m_speedText.text = string.Empty;
        m_distAndAngleText.text = string.Empty;
        m_currentWindSpeedKts = float.NaN;
        m_shouldForceUpdate = true;
        if(shouldIncrementNumWindLoadFailures)
        {
            m_numWindLoadFailures++;
        }
    }

    private void _SetScale(float scale)
    {
        transform.localScale = Vector3.one * scale;
        // Each collider's center z = position.y / scale / its own z scale. For example y = 20 and
        // scale 2 give 10, and a collider with z scale 0.5 gets center.z = 20.
        float targetValue = transform.position.y / scale;

        if ( m_collider1 != null)
        {
            Vector3 colliderCenter = m_collider1.center;
            colliderCenter.z = targetValue / m_collider1.transform.localScale.z;
            m_collider1.center = colliderCenter;
        }
        if(m_collider2 != null)
        {
            Vector3 colliderCenter = m_collider2.center;
            colliderCenter.z = targetValue / m_collider2.transform.localScale.z;
            m_collider2.center = colliderCenter;
        }
    }
}
