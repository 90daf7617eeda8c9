/*
 * Counts a UI Text label from a start value to a target value after an optional delay, printing
 * the number each frame. Play stores the values and speed, then resets the count through Stop.
 * Update then steps the count with MathsUtils.AnimateAmount until it nears the target. The
 * configured stop behaviour decides whether halting leaves the label alone, resets it to the start
 * or jumps it to the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimateAmount : MonoBehaviour
{
    public enum StopBehavior
    {
        Nothing,
        Reset,
        ForceEnd
    }

    [SerializeField]
    private Text m_labelAmount;

    [SerializeField]
    private float m_origValue;

    [SerializeField]
    private float m_targetValue = 100f;

    [SerializeField]
    private float m_animTimesS = 1f;

    [SerializeField]
    private float m_delayS;

    [SerializeField]
    private bool m_isEnable;

    [SerializeField]
    private StopBehavior m_stopBehavior;

    private float m_remainingDelayTimeS;

    private bool m_isPlaying;

    private double m_amount;

    private float m_speed;

    public float TargetAmount
    {
        get
        {
            return m_targetValue;
        }
        set
        {
            m_targetValue = value;
        }
    }

    private void OnEnable()
    {
        if (m_isEnable)
        {
            Play();
        }
        else
        {
            Stop();
        }
    }

    private void Update()
    {
        if (!m_isPlaying)
        {
            return;
        }
        if (m_remainingDelayTimeS > 0f)
        {
            m_remainingDelayTimeS -= Time.deltaTime;
        }
        else
        {
            MathsUtils.AnimateAmount(ref m_amount, m_targetValue, Time.deltaTime, m_speed);
            // The run finishes once the count passes the integer part of the target minus one, and
            // the exact target is then printed; for a target of 100.7, any count above 99 ends the
            // run.
            if (m_amount > (int)m_targetValue - 1)
            {
                m_isPlaying = false;
                m_labelAmount.text = VRStringUtils.FloatToString(m_targetValue, 0u, 1u, false, true, false);
            }
            else
            {
                m_labelAmount.text = VRStringUtils.FloatToString((float)m_amount, 0u, 1u, false, true, false);
            }
        }
    }

    public void Play()
    {
        Play(m_origValue, m_targetValue, m_animTimesS);
    }

    public void Play(float targetValue, float animTimeS = float.NaN)
    {
        Play(m_origValue, targetValue, animTimeS);
    }

    public void Play(float origValue, float targetValue, float animTimeS = float.NaN)
    {
        // NaN marks an omitted duration, which reuses the stored m_animTimesS; a given duration
        // replaces it for later plays.
        if (!float.IsNaN(animTimeS))
        {
            m_animTimesS = animTimeS;
        }
        else
        {
            animTimeS = m_animTimesS;
        }
        m_origValue = origValue;
        m_targetValue = targetValue;
        StopBehavior stopBehavior = m_stopBehavior;
        // Forces a Reset stop so each play restarts from origValue with the full delay, then
        // restores the configured behaviour.
        m_stopBehavior = StopBehavior.Reset;
        Stop();
        m_stopBehavior = stopBehavior;
        // A 1 s animation gives a speed of 10 and 0.5 s gives 20; a zero duration gives an
        // infinite float speed.
        m_speed = 10f / m_animTimesS;
        m_isPlaying = true;
    }

    public void Stop()
    {
        m_isPlaying = false;
        // Re-arms the start delay so the next play waits again.
        m_remainingDelayTimeS = m_delayS;
        if (m_stopBehavior == StopBehavior.ForceEnd)
        {
            m_amount = m_targetValue;
            m_labelAmount.text = VRStringUtils.FloatToString(m_targetValue, 0u, 1u, false, true, false);
        }
        else if (m_stopBehavior == StopBehavior.Reset)
        {
            m_amount = m_origValue;
            m_labelAmount.text = VRStringUtils.FloatToString(m_origValue, 0u, 1u, false, true, false);
        }
    }
}
