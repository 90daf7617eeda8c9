using System.Text;
using UnityEngine.UI;

/// <summary>
/// Count down to a server timestamp (next free pack, early bird offer, race start...).
/// </summary>
public class Timer
{
  /// <summary>
  /// End of the count down, in seconds (server time)
  /// </summary>
  public long EndTimestamp { get; private set; }

  /// <summary>
  /// False for a timer without end (nothing to wait for)
  /// </summary>
  public bool IsInit { get; private set; }

  /// <summary>
  /// Label a TimeCounter writes the remaining time to
  /// </summary>
  public Text targetText;

  public Timer()
  {
  }

  /// <summary>
  /// endTimestamp: in seconds, or milliseconds when isMilliseconds (server format)
  /// </summary>
  public Timer(long endTimestamp, bool isMilliseconds = false)
  {
    EndTimestamp = isMilliseconds ? endTimestamp / 1000 : endTimestamp;
    IsInit = true;
  }

  public long SecondsToEnd
  {
    get { return IsInit ? System.Math.Max(0, EndTimestamp - TimeUtils.UnixTimeStampNowServer) : 0; }
  }

  public long SecondsSinceEnd
  {
    get { return IsInit ? System.Math.Max(0, TimeUtils.UnixTimeStampNowServer - EndTimestamp) : 0; }
  }

  public bool IsFinished
  {
    get { return SecondsToEnd <= 0; }
  }

  public Timer CopyFrom(Timer other)
  {
    if (other != null)
    {
      EndTimestamp = other.EndTimestamp;
      IsInit = other.IsInit;
      targetText = other.targetText;
    }
    return this;
  }

  public override string ToString()
  {
    StringBuilder sb = new StringBuilder("Timer: ");
    if (!IsInit) return sb.Append("not set").ToString();
    return sb.AppendFormat("end {0}, {1} s left", EndTimestamp, SecondsToEnd).ToString();
  }
}
