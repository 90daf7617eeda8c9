using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Specific to the slide P3 of the tuto : boat animation that moves the element and provide a trail of dots before to break.
/// </summary>
public class TutoBoatAnim : TutoSlideLoadable
{
    //------------------------------------------------------------------------//
    // GENERIC MEMBERS														  //
    //------------------------------------------------------------------------//
    [SerializeField] private Image m_defaultImage = null;
    [SerializeField] private Image m_brokenImage = null;
    [SerializeField] private GameObject m_dotPrefab = null;
    [SerializeField] private Transitions.Type m_tweenTransitionType = Transitions.Type.easeOut;
    [SerializeField] private float m_waitTimeS = 0.0f;
    [SerializeField] private float m_timesS = 3.0f;
    [SerializeField] private RectTransform m_boatTransform = null;
    /// <summary>
    /// Movement needs two or more waypoints. A single one only places the boat.
    /// </summary>
    [SerializeField] private RectTransform[] m_waypointsTransforms = null;
    /// <summary>
    /// The mood plays once the tween's RegularPercent reaches this fraction, or when the tween ends
    /// if it never did.
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f)] private float m_moodDisplayTimePc = 0.95f;
    [SerializeField] private float m_timeBetweenTwoDots = 0.2f;
    [SerializeField] private TutoBoatMood m_mood = null;

    // Internal
    private Vector2[] m_waypoints = new Vector2[0];
    private float[] m_times = new float[0];
    private Tween m_tween = null;
    private bool m_isWaiting = false;
    private Vector3 m_eulerRotation = Vector3.zero;
    private List<GameObject> m_dotsPool = new List<GameObject>();
    private Transform m_dotsContainer = null;
    private Transform _DotsContainer
    {
        get
        {
            if (m_dotsContainer == null)
            {
                // Dots are created under the prefab's own parent.
                m_dotsContainer = m_dotPrefab.transform.parent;
            }
            return m_dotsContainer;
        }
    }
    private bool m_isMoodDisplayed = false;
    private TutoBoatMood _Mood
    {
        get
        {
            if(m_mood == null)
            {
                m_mood = GetComponentInChildren<TutoBoatMood>();
            }
            return m_mood;
        }
    }

    //------------------------------------------------------------------------//
    // GETTERS																  //
    //------------------------------------------------------------------------//
    public bool IsWaiting { get { return m_isWaiting; } }
    public Vector3 EulerRotation { get { return m_eulerRotation; } }

    //------------------------------------------------------------------------//
    // CALLBACKS															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Resets the default state.
    /// </summary>
    protected override void OnDisable()
    {
        // Set default state
        if (m_brokenImage != null)
        {
            m_brokenImage.gameObject.SetActive(false);
            if (m_defaultImage != null)
            {
                m_defaultImage.gameObject.SetActive(true);
            }
        }

        // Push back all dots
        _PushAllDots();

        // Allow to play again
        base.OnDisable();
    }

    private void Update()
    {
        // IsLoaded and m_isStarted come from the base class. Nothing moves while waiting for the
        // reset.
        if (!IsLoaded || !m_isStarted || m_isWaiting)
        {
            return;
        }

        // Move the elements
        if (!m_tween.Update())
        {
            // The animation is finished, reset it after a delay and stop dot generation
            m_isWaiting = true;
            // CancelInvoke clears every pending invoke on this component, both the _PlaceDot
            // repetition and any earlier reset. _ResetAnimation is invoked by name, so renaming it
            // breaks this call without a compile error.
            CancelInvoke();
            Invoke("_ResetAnimation", m_waitTimeS);

            // Display the boat mood
            if (!m_isMoodDisplayed)
            {
                // m_isMoodDisplayed limits the mood to once per run. It plays here if the
                // threshold was never reached.
                m_isMoodDisplayed = true;
                if(_Mood != null)
                {
                    _Mood.Play();
                }
            }

            // Display the broken boat
            if (m_brokenImage != null)
            {
                m_brokenImage.gameObject.SetActive(true);
                if (m_defaultImage != null)
                {
                    m_defaultImage.gameObject.SetActive(false);
                }
            }
        }
        else if (!m_isMoodDisplayed && m_tween.RegularPercent >= m_moodDisplayTimePc)
        {
            // Display the boat mood
            m_isMoodDisplayed = true;
            if (_Mood != null)
            {
                _Mood.Play();
            }
        }
    }

    //------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Start the animation.
    /// </summary>
    public override void Play()
    {
        if (!IsLoaded)
        {
            return;
        }

        // Set the first position and rotation
        if (m_waypoints.Length > 0)
        {
            // The boat is placed even with one waypoint, but rotation needs a second point.
            m_boatTransform.anchoredPosition = m_waypoints[0];
            if (m_waypoints.Length > 1) _UpdateRotation(0);
        }

        // Nothing to play if there is less than two waypoints
        if (m_waypoints.Length < 2)
        {
            // With fewer than two waypoints base.Play is not called, so Update stays idle.
            return;
        }

        // Ensure the animation start at the begining
        _ResetAnimation();

        // Play the animation
        base.Play();
    }

    /// <summary>
    /// Stop the animation.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        // Dots already placed stay visible. Only spawning and a pending reset stop.
        CancelInvoke();
        m_isWaiting = false;        
    }

    /// <summary>
    /// Abstract internal handler than contains all specific loading instructions.
    /// </summary>
    /// <param name="callback">Action to call at the end of the loading.</param>
    /// <returns>IEnumerator responsible to execute the loading coroutine.</returns>
    protected override IEnumerator _Load(System.Action callback)
    {
        // No needs to reload
        if (IsLoaded)
        {
            // When already loaded this only repositions the boat. The yield keeps the callback one
            // frame late on every path.
            if(m_waypoints.Length > 0)
            {
                m_boatTransform.anchoredPosition = m_waypoints[0];
                if (m_waypoints.Length > 1) _UpdateRotation(0);
            }
            yield return null;
            if (callback != null)
            {
                callback();
            }
            yield break;
        }

        // Init the tween
        m_tween = new Tween(m_boatTransform.gameObject);

        // Init waypoints
        int numWaypoints = m_waypointsTransforms.Length;
        m_waypoints = new Vector2[numWaypoints];

        // No reason to continue if there is no animation
        if(numWaypoints < 2)
        {
            if(numWaypoints == 1)
            {
                // -90 is what _UpdateRotation gives for a move along +x, so a lone waypoint faces
                // the same way as a rightward path. It is only stored here, and _ResetAnimation
                // applies it.
                m_eulerRotation.z = -90f;
                m_waypoints[0] = m_waypointsTransforms[0].anchoredPosition;
                m_boatTransform.anchoredPosition = m_waypoints[0];
            }

            // Done
            yield return null;
            IsLoaded = true;
            if (callback != null)
            {
                callback();
            }
            yield break;
        }
        // m_times[i] is the path time at which waypoint i+1 is reached.
        m_times = new float[numWaypoints - 1];

        // More, than two waypoints, calculate waypoints' time
        if (numWaypoints > 2)
        {
            float[] cumulatedDistances = new float[numWaypoints - 1];
            float cumulatedDistance = 0f;
            float totalDistance = 0f;
            for (int i = 1; i < numWaypoints; i++)
            {
                // The assignments inside the call fill m_waypoints as a side effect, and every
                // index gets written.
                cumulatedDistance += Vector2.Distance(
                    m_waypoints[i - 1] = m_waypointsTransforms[i - 1].anchoredPosition,
                    m_waypoints[i] = m_waypointsTransforms[i].anchoredPosition
                );
                cumulatedDistances[i - 1] = cumulatedDistance;
            }
            totalDistance = cumulatedDistances[numWaypoints - 2];
            for (int i = 0; i < numWaypoints - 1; i++)
            {
                // Time is proportional to distance. For example, (0,0), (300,0), (300,100) give
                // cumulative distances 300 and 400, so with m_timesS 3 the times are 2.25 and 3.0.
                // If all waypoints coincide, totalDistance is 0 and the times become NaN.
                m_times[i] = cumulatedDistances[i] / totalDistance * m_timesS;
            }
        }
        // Exactly two, no calculation needed
        else
        {
            m_waypoints[0] = m_waypointsTransforms[0].anchoredPosition;
            m_waypoints[1] = m_waypointsTransforms[1].anchoredPosition;
            m_times[0] = m_timesS;
        }
        m_boatTransform.anchoredPosition = m_waypoints[0];
        _UpdateRotation(0);

        // Done
        yield return null;
        IsLoaded = true;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Resets the element to its first waypoint and starts the tween again.
    /// </summary>
    private void _ResetAnimation()
    {
        // Init internal vars
        m_isWaiting = false;
        // The tween feeds _OnTweenUpdate a value from 0 to m_timesS over m_timesS seconds. That
        // value is a path time, warped by the easing type.
        if (m_tween == null)
        {
            m_tween = new Tween(m_boatTransform.gameObject);
        }

        // Start the tween
        m_tween.TweenFunctionFloat(_OnTweenUpdate, 0.0f, m_timesS, m_tweenTransitionType, m_timesS);

        // Compute first rotation
        if (m_waypoints.Length > 0)
        {
            m_boatTransform.anchoredPosition = m_waypoints[0];
            if (m_waypoints.Length > 1)
            {
                _UpdateRotation(0);
            }
            else
            {
                m_eulerRotation.z = -90f;
                m_boatTransform.localEulerAngles = m_eulerRotation;
            }
        }

        // Stop boat reaction
        if(_Mood != null)
        {
            _Mood.Stop();
        }
        m_isMoodDisplayed = false;

        // Display normal boat 
        if (m_brokenImage != null)
        {
            m_brokenImage.gameObject.SetActive(false);
            if (m_defaultImage != null)
            {
                m_defaultImage.gameObject.SetActive(true);
            }
        }

        // Destroy all dots
        CancelInvoke();
        // This must come before InvokeRepeating because it cancels all invokes. It also fills
        // m_dotsContainer, which _PullDot needs.
        _PushAllDots();

        // Start dot generation
        InvokeRepeating("_PlaceDot", 0.0f, m_timeBetweenTwoDots);
    }

    /// <summary>
    /// Animation callback to dispatch movement computation and rotation.
    /// </summary>
    /// <param name="timeS">Current time in seconds.</param>
    private void _OnTweenUpdate(float timeS)
    {
        // Determine waypoints indexes to lerp
        int index = 0;
        // Picks the first segment whose end time is at or past timeS, otherwise the last segment.
        int numTimes = m_times.Length;
        for (int i = 0; i < numTimes; i++)
        {
            index = i;
            if (m_times[i] >= timeS)
            {
                break;
            }
        }
        float previousTimeS = index > 0 ? m_times[index - 1] : 0f;
        float nextTimeS = index < numTimes ? m_times[index] : m_timesS;

        // Move
        float ratio = (timeS - previousTimeS) / (nextTimeS - previousTimeS);
        // With times 2.25 and 3.0 and timeS 2.6, index is 1 and ratio is 0.35 / 0.75 ≈ 0.47.
        // Vector2.Lerp clamps the ratio to 0..1.
        m_boatTransform.anchoredPosition = Vector2.Lerp(
            m_waypoints[index],
            m_waypoints[index + 1],
            ratio
        );

        // Orientate the boat forward
        _UpdateRotation(index);
    }

    /// <summary>
    /// Orientate the element considering its the global movement forward.
    /// </summary>
    /// <param name="index">Index of waypoints affected.</param>
    private void _UpdateRotation(int index)
    {
        // Compute boat rotation
        Vector2 dirVec = m_waypoints[index + 1] - m_waypoints[index];
        // Vector2.Angle is unsigned (0 to 180), so the sign comes from the y direction. With the
        // -90 offset, right gives -90, up 0, left 90 and down -180. The index must have a next
        // waypoint after it.
        float yfactor = m_waypoints[index + 1].y < m_waypoints[index].y ? -1f : 1f;
        m_eulerRotation.z = Vector2.Angle(Vector2.right, dirVec) * yfactor - 90f;
        m_boatTransform.localEulerAngles = m_eulerRotation;
    }

    /// <summary>
    /// Add a dot in the trail.
    /// </summary>
    private void _PlaceDot()
    {
        // Do not place dot if the animation in pause
        if (m_isWaiting)
        {
            // The trail stops while waiting for the reset.
            return;
        }

        // Spawn or recycle dot
        GameObject dotGo = _PullDot();

        // Position the dot
        RectTransform rectTr = dotGo.GetComponent<RectTransform>();
        rectTr.anchoredPosition = m_boatTransform.anchoredPosition;

        // Active the dot
        dotGo.SetActive(true);
    }

    /// <summary>
    /// Retrieve a dot from the pool and create it if not present.
    /// </summary>
    /// <returns>The retrieved dot.</returns>
    private GameObject _PullDot()
    {
        GameObject res = null;

        // No dot available, create it
        if (m_dotsPool.Count == 0)
        {
            res = Instantiate(m_dotPrefab);
            // Reads the field, not _DotsContainer. _ResetAnimation calls _PushAllDots before
            // starting the dots, which fills it.
            res.transform.SetParent(m_dotsContainer, false);
            // The dot is returned inactive, and _PlaceDot positions it before activating it.
            res.SetActive(false);
            return res;
        }

        // Retrieve dot from the pool
        res = m_dotsPool[0];
        res.SetActive(false);
        m_dotsPool.RemoveAt(0);
        return res;
    }

    /// <summary>
    /// Hide the dot and add it to the pool is not present.
    /// </summary>
    /// <param name="dotGo">Dot to hide and add in the pool.</param>
    private void _PushDot(GameObject dotGo)
    {
        // Hide and add in the pool if not already
        dotGo.SetActive(false);
        // _PushAllDots pushes every child, including ones already pooled, so duplicates are
        // skipped here.
        if (!m_dotsPool.Contains(dotGo))
        {
            m_dotsPool.Add(dotGo);
        }
    }

    /// <summary>
    /// Push back all dots in the pool.
    /// </summary>
    private void _PushAllDots()
    {
        // CancelInvoke here also stops a pending reset, so OnDisable halts both the loop and the
        // trail.
        CancelInvoke();
        // Walks every child of the container, whether active or pooled.
        int dotsCount = _DotsContainer.childCount;
        for (int i = 0; i < dotsCount; ++i)
        {
            GameObject dotGo = _DotsContainer.GetChild(i).gameObject;
            _PushDot(dotGo);
        }
    }
}
