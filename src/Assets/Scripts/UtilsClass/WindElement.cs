/*
 * Moves one wind particle across the map along the local wind and fades it in and out over a
 * lifetime. Reset samples wind at a grid position through the winds manager and passes it to
 * _OnWindData, which sets heading, scale, trail width and speed. UpdatePosition, called from
 * outside each frame, advances a move timer and calls _UpdateMovingPosition to step the transform
 * forward, re-sampling wind there when asked. Once the timer passes the lifetime, the particle
 * jumps back to its stored lat/lon and _ResetTrail clears the trails over two frames. The timer
 * and m_isResetingTrail are shared between the per-frame path and that coroutine.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// This class represent an instance of a wind particule.
/// </summary>
public class WindElement : MonoBehaviour
{
    [SerializeField]
    private MapDisplayGrid m_grid;

    [SerializeField]
    private MapDataManager m_mapData;

    [SerializeField]
    private float m_defaultHeight = 5.0f;

    [SerializeField]
    private float m_lifeTimeS = 6.0f;

    [SerializeField]
    private TrailRenderer m_trailRenderer;

    [SerializeField]
    private TrailRenderer[] m_secondaryTrailRenderers;

    /// <summary>
    /// Forecast hour offset passed to GetWindData; kept so that re-samples made from
    /// _UpdateMovingPosition use the same hour.
    /// </summary>
    public float CurrentDeltaHours;

    /// <summary>
    /// Time elapsed in the current life; drives the sine fade in _ComputeAlpha and the respawn
    /// check in UpdatePosition.
    /// </summary>
    private float m_currMoveTime = 0.0f; 

    /// <summary>
    /// Spawn coordinate, written only when _OnWindData runs as initialization; every respawn
    /// returns here.
    /// </summary>
    private float m_lat;
    private float m_lon;

    private float m_currWindSpeed = 0.0f;
    /// <summary>
    /// Stays NaN until wind data first arrives, and UpdatePosition does nothing while it is NaN.
    /// </summary>
    private float m_currSpeed = float.NaN; //In grid normalized unit

    private float m_currSpeedMultipler = 2.0f;
    /// <summary>
    /// White with zero alpha, so the sprite starts invisible until _SetAlpha runs.
    /// </summary>
    private Color m_refColor = new Color(1, 1, 1, 0);

    private float m_windRotationLerpRatio = 1.0f;

    /// <summary>
    /// Extra factor on the step distance in _UpdateMovingPosition.
    /// </summary>
    private float m_currentWindPositionMoveRatio = 1;

    private Transform m_transform;
    private SpriteRenderer m_renderer;

    /// <summary>
    /// Stops a second _ResetTrail from starting while one is between its two frames; cleared on
    /// disable because Unity stops an object's coroutines when it is disabled, which would leave it
    /// stuck true.
    /// </summary>
    private bool m_isResetingTrail = false;

    private Vector3 m_scale = Vector3.one;
    private Vector3 m_angle = Vector3.zero;

    private Color m_color = Color.white;

    private Gradient m_gradient = new Gradient();
    /// <summary>
    /// Five keys placed at 0, 0.25, 0.5, 0.75 and 1 by _SetAlpha.
    /// </summary>
    private GradientColorKey[] m_gradientColorKeys = new GradientColorKey[5];
    private GradientAlphaKey[] m_gradientAlphaKeys = new GradientAlphaKey[5];

    private void Awake() {
        m_transform = GetComponent<Transform>();
        // Falls back to a tag lookup when the reference is not assigned in the inspector.
        if (m_grid == null) {
            m_grid = GameObject.FindGameObjectWithTag("MapDisplay").GetComponent<MapDisplayGrid>();
        }

        if (m_mapData == null) {
            m_mapData = GameObject.FindGameObjectWithTag("MapDataManager").GetComponent<MapDataManager>();
        }

        m_renderer = GetComponentInChildren<SpriteRenderer>();
        m_renderer.color = m_refColor;
    }

    private void OnEnable() {
        StartCoroutine(_ResetTrail());
    }

    private void OnDisable() {
        m_isResetingTrail = false;
    }

    public void UpdatePosition(bool shouldUseWindInterpolation, int nbSteps = 1, float speedMultiplier = 2.0f, float lifeTimeS = 6.0f, float windRotationLerpRatio = 1.0f) {
        m_lifeTimeS = lifeTimeS;

        //If speed is NaN it means wind data was never called and is not up to date
        //trailRenderer.time is -1 if it was reset and should not move
        if (float.IsNaN(m_currSpeed) || m_trailRenderer.time < 0) {
            //We keep the element frozen until we have valid data
            return;
        }

        m_currSpeedMultipler = speedMultiplier;
        m_windRotationLerpRatio = windRotationLerpRatio;

        // _ResetTrail sets wind speed to 0, so the timer pauses until fresh wind data is applied.
        if (m_currWindSpeed > 0) {
            m_currMoveTime += Time.deltaTime * nbSteps;
        }

        if (m_currMoveTime > m_lifeTimeS) {
            m_transform.position = m_grid.Projection.GetWorldPos3DFromCoord(m_lat, m_lon, m_defaultHeight);
            //We will refresh speed asynchroneously to avoid holding the GPU
            StartCoroutine(_ResetTrail());
            // Forces a wind re-sample at the spawn point, since the old heading belongs to where
            // the particle was.
            shouldUseWindInterpolation = true;
        }

        _UpdateMovingPosition(shouldUseWindInterpolation, nbSteps);
    }

    /// <summary>
    /// Takes grid y before x; with isInit false the spawn lat/lon are kept and the rotation is
    /// blended rather than set.
    /// </summary>
    public void Reset(float y, float x, float deltaHours = 0.0f, float speedMultipler = 2.0f, bool isInit = true, float windRotationLerpRatio = 1.0f, float windPositionMoveRatio = 1) {
        CurrentDeltaHours = deltaHours;
        m_currSpeedMultipler = speedMultipler;
        m_windRotationLerpRatio = windRotationLerpRatio;
        m_currentWindPositionMoveRatio = windPositionMoveRatio;

        Vector2 coord = m_grid.Projection.GetCoordFromGridPos(x, y);

        m_renderer.color = m_refColor;

        _OnWindData(Game.Instance.WindsManager.GetWindData(coord.y, coord.x, deltaHours), coord.y, coord.x, isInit);
    }

    private void _OnWindData(WindData? dataNullable, float lat, float lon, bool isInitialization) {
        if (isInitialization) {
            m_lat = lat;
            m_lon = lon;
            m_transform.position = m_grid.Projection.GetWorldPos3DFromCoord(m_lat, m_lon, m_defaultHeight);

            //Call trail only if active, otherwise can be operated but never activated
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(_ResetTrail());
            }
        }

        // With no data the position is still set on initialization, but speed stays unchanged, so
        // a never-fed particle remains frozen.
        if (!dataNullable.HasValue) {
            return;
        }

        WindData windData = dataNullable.Value;

        m_currWindSpeed = windData.SpeedKmh;
        // Turned half a turn from the reported wind angle, because the particle moves along its
        // own forward axis.
        m_angle.y = windData.AngleDegree + 180.0f;

        if (!isInitialization) {
            m_transform.rotation = Quaternion.Lerp(m_transform.rotation, Quaternion.Euler(m_angle), m_windRotationLerpRatio);
        }
        else {
            m_transform.eulerAngles = m_angle;        
        }

        // Width from wind speed: 20 km/h gives 20*0.008+0.06 = 0.22, times the grid resolution
        // multiplier.
        float s = (windData.SpeedKmh * 0.008f + 0.06f) * m_grid.ResolutionRatioMultiplier;
        // With a lerp ratio of 1 the scale jumps straight to s; smaller ratios ease toward it
        // across re-samples.
        m_scale.x = m_scale.z = Mathf.Lerp(m_scale.x, s, m_windRotationLerpRatio);
        m_transform.localScale = m_scale;

        m_trailRenderer.endWidth = m_trailRenderer.startWidth = s;
        for (int i = 0, len = m_secondaryTrailRenderers.Length; i < len; ++i)
        {
            TrailRenderer tr = m_secondaryTrailRenderers[i];
            tr.endWidth = tr.startWidth = s;
        }

        m_currSpeed = windData.SpeedKmh * m_grid.ResolutionRatioMultiplier;
    }

    /// <summary>
    /// In a coroutine to not hold the GPU
    /// </summary>
    private IEnumerator _ResetTrail() {

        if (m_isResetingTrail == true) {
            yield break;
        }

        m_isResetingTrail = true;
        // Random start between 0 and twice the lifetime, so particles reset together do not share
        // a timer; a value above the lifetime makes a later UpdatePosition respawn it again.
        m_currMoveTime = UnityEngine.Random.Range(0, m_lifeTimeS*2f);
        _SetAlpha(0);

        m_currWindSpeed = 0;
        // A time of -1 empties the trail and is also the signal UpdatePosition checks to stay
        // frozen.
        m_trailRenderer.time = -1;
        TrailRenderer[] trailsR = m_secondaryTrailRenderers;
        int numSecondaryTrails = trailsR.Length;
        for (int i = 0; i < numSecondaryTrails; i++) {
            trailsR[i].time = -1;
        }

        //Spread operation on 2 frame to not froze
        yield return null;

        // Restoring the lifetime one frame later lets the trail start recording again from the new
        // position.
        m_trailRenderer.time = m_lifeTimeS;
        for (int i = 0; i < numSecondaryTrails; i++) {
            trailsR[i].time = m_lifeTimeS;
        }

        m_isResetingTrail = false;
    }

    private void _UpdateMovingPosition(bool shouldUseWindInterpolation, int nbSteps = 1) {
        if (shouldUseWindInterpolation) {
            Vector2 p = m_grid.Projection.GetGridPosFromWorldPos(m_transform.position.x, m_transform.position.z);
            Reset(p.y, p.x, CurrentDeltaHours, m_currSpeedMultipler, false, m_windRotationLerpRatio, m_currentWindPositionMoveRatio);
        }
        else {
            m_transform.rotation = Quaternion.Lerp(m_transform.rotation, Quaternion.Euler(m_angle), m_windRotationLerpRatio);
        }

        if (m_currMoveTime < 0) {
            _SetAlpha(0);
            return;
        }

        // Only x and z come from the step; y is pinned to the default height. Example: deltaTime
        // 0.016, speed 20, multiplier 2, one step and ratio 1 move 0.016*0.06*20*2 = 0.0384 units
        // forward.
        Vector3 newPosition = m_transform.forward * (Time.deltaTime * 0.06f * m_currSpeed * m_currSpeedMultipler * nbSteps * m_currentWindPositionMoveRatio);
        newPosition.x += m_transform.position.x;
        newPosition.z += m_transform.position.z;
        newPosition.y = m_defaultHeight;
        m_transform.position = newPosition;

        _ComputeAlpha();
    }

    private void _ComputeAlpha() {
        // Maps wind speed to an alpha ceiling between 0.15 and 0.60 along a sigmoid centred on 15
        // km/h, where it gives 0.375.
        float sigmoidSpeed = 1.0f / (1.0f + Mathf.Exp(-0.35f * (m_currWindSpeed - 15.0f))) * 0.45f + 0.15f;
        // Peaks at half the lifetime (sin of pi/2 is 1) and reaches 0 at the start and end of a
        // life.
        float sineAlpha = Mathf.Sin(m_currMoveTime / m_lifeTimeS * Mathf.PI) * sigmoidSpeed;

        _SetAlpha(sineAlpha);
    }

    private void _SetAlpha(float alpha) {

        m_color.a = alpha;
        float time = 0.0f;

        for (int i = 0; i < 5; ++i) {
            m_gradientColorKeys[i].color = m_color;
            m_gradientColorKeys[i].time = time;

            // Alpha falls linearly along the trail: the five keys get alpha times 1, 0.75, 0.5,
            // 0.25 and 0.
            m_gradientAlphaKeys[i].alpha = alpha * (1 - time);
            m_gradientAlphaKeys[i].time = time;

            time += 0.25f;
        }
        m_gradient.SetKeys(m_gradientColorKeys, m_gradientAlphaKeys);

        m_renderer.color = m_color;
        m_trailRenderer.colorGradient = m_gradient;

        int length = m_secondaryTrailRenderers.Length;
        for (int i = 0; i < length; ++i) {
            m_secondaryTrailRenderers[i].colorGradient = m_gradient;
        }
    }
}
