using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down to an end timestamp (server time): each second tells the remaining seconds
/// (and writes them to the timer's label), then tells the end. A frozen counter keeps its remaining time.
/// </summary>
public class TimeCounter : MonoBehaviour
{
  const string DurationFormat = "dd'd' HH'h' mm'm' ss's'";

  public Action<long> OnCounterUpdate;
  public Action OnCounterEnd;

  // End of the count, in seconds
  [NonSerialized] public long endTS;

  private Text m_targetText;
  private bool m_isRunning;
  private bool m_isFrozen;
  private long m_frozenRemainingS;
  private long m_lastSeconds = -1;

  /// <summary>
  /// Remaining seconds
  /// </summary>
  public long CounterInSeconds
  {
    get { return m_isFrozen ? m_frozenRemainingS : Math.Max(0, endTS - TimeUtils.UnixTimeStampNowServer); }
  }

  /// <summary>
  /// While frozen the remaining time does not go down
  /// </summary>
  public bool Frozen
  {
    get { return m_isFrozen; }
    set
    {
      if (value == m_isFrozen) return;

      if (value) m_frozenRemainingS = CounterInSeconds;
      else endTS = TimeUtils.UnixTimeStampNowServer + m_frozenRemainingS;
      m_isFrozen = value;
    }
  }

  /// <summary>
  /// Count down to the timer's end, shown in its label; false when already ended
  /// </summary>
  public bool Go(Timer timer)
  {
    m_targetText = timer != null ? timer.targetText : null;
    return _Go(timer != null && timer.IsInit ? timer.EndTimestamp : 0);
  }

  /// <summary>
  /// Count down to a timestamp (seconds); false when already passed
  /// </summary>
  public bool Go(long endTimestampS)
  {
    m_targetText = null;
    return _Go(endTimestampS);
  }

  public void Stop()
  {
    m_isRunning = false;
  }

  /// <summary>
  /// Go on counting to the same end after a stop
  /// </summary>
  public void Resume()
  {
    if (m_isRunning) return;

    m_isRunning = true;
    m_lastSeconds = -1;
    _Tick();
  }

  void Update()
  {
    _Tick();
  }

  private bool _Go(long endTimestampS)
  {
    endTS = endTimestampS;
    m_isFrozen = false;
    m_isRunning = true;
    m_lastSeconds = -1;
    _Tick();
    return m_isRunning;
  }

  private void _Tick()
  {
    if (!m_isRunning) return;

    long seconds = CounterInSeconds;
    if (seconds != m_lastSeconds)
    {
      m_lastSeconds = seconds;
      if (m_targetText != null) m_targetText.text = TimeUtils.DurationToReadable(seconds, DurationFormat, true);
      if (OnCounterUpdate != null) OnCounterUpdate(seconds);
    }

    if (m_isRunning && seconds <= 0 && !m_isFrozen)
    {
      m_isRunning = false;
      if (OnCounterEnd != null) OnCounterEnd();
    }
  }
}
