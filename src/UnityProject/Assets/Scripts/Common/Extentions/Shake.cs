/*
 * Moves the object along m_extent by a sine wave for m_animTimeS seconds, then returns it to its
 * recorded rest position. Play scales the amplitude, may vibrate the device and restarts the
 * countdown. Update advances the phase each frame, and Stop and the timeout both reset the phase,
 * timer and position.
 */
using UnityEngine;

/// <summary>
/// Shake something.
/// </summary>
public class Shake : MonoBehaviour
{
    #region Members

    [SerializeField]
    private float m_speed;
    private float m_adv = 0.0f;
    [SerializeField]
    private Vector3 m_extent = Vector3.zero;
    [SerializeField]
    private float m_animTimeS = 1f;
    private float m_extentMultiplier = 1f;

    #endregion //Members

    #region Private Members

    private Transform m_transform;
    /// <summary>
    /// The first read caches the transform and records the rest position; Start's call to Stop
    /// makes this happen before any offset is applied.
    /// </summary>
    private Transform _Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = transform;
                m_startPosition = m_transform.localPosition; //need it only once
            }
            return m_transform;
        }
    }
    private float m_remainingTimeS = 0;
    [SerializeField]
    private bool m_isPlaying = false;
    [SerializeField]
    private bool m_canVibrate = false;
    private Vector3 m_startPosition;

    #endregion //Private Members

    #region Protected Members

    void Start()
    {
        Stop();
    }

    /// <summary>
    /// This function is called when the behaviour becomes disabled or inactive.
    /// </summary>
    void OnDisable()
    {
        Stop();
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_isPlaying)
            return;

        m_remainingTimeS -= Time.deltaTime;
        // On timeout, the timer is rearmed for the next Play and the object snaps back to rest.
        if(m_remainingTimeS <= 0)
        {
            m_extentMultiplier = 1f;
            m_remainingTimeS = m_animTimeS;
            m_adv = 0;
            m_isPlaying = false;
            _Transform.localPosition = m_startPosition;
        }
        else
        {

            // The phase grows by m_speed radians per second; a speed of 20 gives about three full
            // swings per second.
            m_adv += Time.deltaTime * m_speed;
            _Transform.localPosition = m_startPosition + m_extent * m_extentMultiplier * Mathf.Sin(m_adv);
        }

    }


    #endregion //Protected Members

    #region Public Members

    public void Play(float extentMultiplier = 1f)
    {
        m_extentMultiplier = extentMultiplier;
        if(m_canVibrate)
            Handheld.Vibrate();

        // Calling Play while already playing restarts the full duration but keeps the current
        // phase.
        m_remainingTimeS = m_animTimeS;
        if (!m_isPlaying)
        {
            m_isPlaying = true;
        }
    }

    public void Stop()
    {
        m_isPlaying = false;
        m_remainingTimeS = m_animTimeS;
        m_adv = 0;
        _Transform.localPosition = m_startPosition;
    }

    #endregion //Public Members
}
