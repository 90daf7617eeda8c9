/*
 * Pulses an object's local scale up by m_scaleMultiplier and back, m_numBumps times per cycle,
 * optionally looping with a pause between cycles. Enabling starts a coroutine that records the
 * rest scale, waits the start delay and launches the first outward tween. Update then chains
 * tweens, switching from outward to return as each finishes and counting completed bumps. _Clear
 * cancels tweens and coroutines, and disabling restores the rest scale and the enabled flag read
 * in Awake.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Transform))]
public class BumpObject : MonoBehaviour
{
    [SerializeField]
    private bool m_shouldLoop;

    [SerializeField]
    private bool m_shouldSkipLoopDelayOnFirstIteration;

    private Tween m_tween;

    private Transform m_transform;

    private int m_currentBumpIndex;

    private bool m_isBumpingForth;

    private bool m_isSetup;

    /// <summary>
    /// While true, Update does not advance the tween, so the object holds its current scale;
    /// OnDisable clears it.
    /// </summary>
    public bool IsPaused;

    [SerializeField]
    private Transitions.Type m_transitionForth = Transitions.Type.easeIn;

    [SerializeField]
    private Transitions.Type m_transitionBack = Transitions.Type.easeIn;

    [SerializeField]
    private float m_animationTimeS = 0.8f;

    [SerializeField]
    private float m_animationStartDelayTimeS = 0.8f;

    [SerializeField]
    private float m_animationLoopDelayTimeS = 5f;

    [SerializeField]
    private int m_numBumps = 2;

    [SerializeField]
    private Vector3 m_scaleMultiplier = new Vector3(1.5f, 1.5f, 1f);

    [SerializeField]
    private bool m_isEnabled = true;

    /// <summary>
    /// Value of m_isEnabled captured in Awake; OnDisable restores it, so runtime changes and
    /// finished runs do not carry over to the next enable.
    /// </summary>
    private bool m_didStartEnabled = true;

    private Vector3 m_initScale = Vector3.one;

    [SerializeField]
    private bool m_canBumpBack = true;

    public bool IsEnabled
    {
        get
        {
            return m_isEnabled;
        }
        set
        {
            if (m_isEnabled != value)
            {
                m_isEnabled = value;
                if (value)
                {
                    // An inactive object cannot run coroutines, so only the rest scale is captured
                    // here and OnEnable starts playback later.
                    if (base.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(_Play());
                    }
                    else
                    {
                        _Setup();
                    }
                }
                else
                {
                    _Setup();
                    _Clear();
                }
            }
        }
    }

    private void Awake()
    {
        m_didStartEnabled = m_isEnabled;
    }

    private void OnEnable()
    {
        m_currentBumpIndex = 0;
        if (m_isEnabled)
        {
            StartCoroutine(_Play());
        }
        else
        {
            _Setup();
            _Clear();
        }
    }

    private void OnDisable()
    {
        IsPaused = false;
        if (m_isSetup)
        {
            m_transform.localScale = m_initScale;
        }
        _Clear();
        m_isEnabled = m_didStartEnabled;
    }

    private void Update()
    {
        if (IsPaused)
        {
            return;
        }
        // A tween whose Update returns false has finished, which moves the bump sequence on.
        if (m_tween != null && !m_tween.Update())
        {
            if (m_isBumpingForth)
            {
                if (!m_canBumpBack)
                {
                    // Without a return leg the object stays at the multiplied scale and the
                    // component switches itself off.
                    _Clear(true);
                    m_isEnabled = false;
                }
                else
                {
                    _InitToBack();
                }
            }
            else
            {
                m_currentBumpIndex++;
                if (m_currentBumpIndex >= m_numBumps)
                {
                    if (!m_shouldLoop)
                    {
                        _Clear(true);
                        m_isEnabled = false;
                        return;
                    }
                    m_currentBumpIndex = 0;
                }
                _InitToForth();
            }
        }
    }

    private IEnumerator _Play()
    {
        _Setup();
        yield return new WaitForSeconds(m_animationStartDelayTimeS);
        _InitToForth(true);
    }

    private void _Clear(bool shouldResetScale = false)
    {
        // This also cancels a pending _Play, so a start delay still in progress never launches its
        // tween.
        StopAllCoroutines();
        if (m_tween != null)
        {
            m_tween.Destroy();
            m_tween = null;
        }
        m_isBumpingForth = false;
        if (shouldResetScale && m_transform != null)
        {
            if (!m_canBumpBack)
            {
                Vector3 localScale = new Vector3(m_initScale.x, m_initScale.y, m_initScale.z);
                localScale.x *= m_scaleMultiplier.x;
                localScale.y *= m_scaleMultiplier.y;
                localScale.z *= m_scaleMultiplier.z;
                m_transform.localScale = localScale;
            }
            else
            {
                m_transform.localScale = m_initScale;
            }
        }
        m_currentBumpIndex = 0;
    }

    private void _InitToForth(bool isFirstIteration = false)
    {
        m_isBumpingForth = true;
        m_transform.localScale = m_initScale;
        m_tween = new Tween(base.gameObject);
        Vector3 a = new Vector3(m_initScale.x, m_initScale.y, m_initScale.z);
        a.x *= m_scaleMultiplier.x;
        a.y *= m_scaleMultiplier.y;
        a.z *= m_scaleMultiplier.z;
        // The first outward leg skips the loop delay when that is requested or when there is a
        // single bump, and starts explicitly from the rest scale.
        if (isFirstIteration && (m_shouldSkipLoopDelayOnFirstIteration || m_numBumps == 1))
        {
            m_tween.TweenScale(m_initScale, a, m_transitionForth, m_animationTimeS / ((float)m_numBumps * 2f), 0f, false);
        }
        else
        {
            // Each leg lasts m_animationTimeS / (2 × m_numBumps): 0.8 s over 2 bumps gives 0.2 s
            // per leg. The loop delay applies only before the first bump of a cycle.
            m_tween.TweenScale(a, m_transitionForth, m_animationTimeS / ((float)m_numBumps * 2f), (m_currentBumpIndex > 0) ? 0 : m_animationLoopDelayTimeS, false);
        }
    }

    private void _InitToBack()
    {
        m_isBumpingForth = false;
        Vector3 localScale = new Vector3(m_initScale.x, m_initScale.y, m_initScale.z);
        localScale.x *= m_scaleMultiplier.x;
        localScale.y *= m_scaleMultiplier.y;
        localScale.z *= m_scaleMultiplier.z;
        m_transform.localScale = localScale;
        m_tween = new Tween(base.gameObject);
        // The return leg first snaps to the multiplied scale so it always starts from the peak.
        m_tween.TweenScale(localScale, m_initScale, m_transitionBack, m_animationTimeS / ((float)m_numBumps * 2f), 0f, false);
    }

    /// <summary>
    /// Captures the rest scale only on the first call and returns true then; later calls snap the
    /// transform back to it and return false.
    /// </summary>
    private bool _Setup()
    {
        if (!m_isSetup)
        {
            m_transform = base.transform;
            m_initScale = m_transform.localScale;
            m_isSetup = true;
            return true;
        }
        m_transform.localScale = m_initScale;
        return false;
    }
}
