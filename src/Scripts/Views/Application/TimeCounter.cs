using System;
using UnityEngine;

/// <summary>
/// Runs a Timer: each second tells the remaining seconds (and writes them to the timer's label), then its end.
/// </summary>
public class TimeCounter : MonoBehaviour
{
  const string DurationFormat = "dd'd' HH'h' mm'm' ss's'";

  public Action<long> OnCounterUpdate;
  public Action OnCounterEnd;

  private Timer m_timer;
  private long m_lastSeconds = -1;

  public void Go(Timer timer)
  {
    m_timer = timer;
    m_lastSeconds = -1;
    _Tick();
  }

  public void Stop()
  {
    m_timer = null;
  }

  void Update()
  {
    _Tick();
  }

  private void _Tick()
  {
    if (m_timer == null) return;

    long seconds = m_timer.SecondsToEnd;
    if (seconds != m_lastSeconds)
    {
      m_lastSeconds = seconds;
      if (m_timer.targetText != null)
      {
        m_timer.targetText.text = TimeUtils.DurationToReadable(seconds, DurationFormat, true);
      }
      if (OnCounterUpdate != null) OnCounterUpdate(seconds);
    }

    if (m_timer != null && m_timer.IsFinished)
    {
      m_timer = null;
      if (OnCounterEnd != null) OnCounterEnd();
    }
  }
}
