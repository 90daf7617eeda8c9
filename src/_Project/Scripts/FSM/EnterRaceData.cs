using Services.GameSparks;

/// <summary>
/// What the race states pass along while entering a race: the leg, the player's boat state,
/// the leg details (course, checkpoints) and the partner code used.
/// </summary>
public class EnterRaceData
{
  /// <summary>
  /// How the race map starts
  /// </summary>
  public struct StartSetup
  {
    // Map resolution to start with (NaN: the map's own)
    public float Resolution;

    public void FromDefault()
    {
      Resolution = float.NaN;
    }
  }

  public RaceLegInfos RaceInfos;
  public ResponseGetBoatState CurrentBoatState;
  public LegInfos LegInfos;
  public string PartnerCode;
  public StartSetup StartData;

  public EnterRaceData()
  {
    StartData.FromDefault();
  }

  /// <summary>
  /// Take a fresh boat state; one without leg details keeps the known ones
  /// </summary>
  public void OnNewBoatState(ResponseGetBoatState response)
  {
    if (response == null) return;

    if (response.leg == null) response.leg = LegInfos;
    else LegInfos = response.leg;
    CurrentBoatState = response;
  }

  public int RaceId
  {
    get { return RaceInfos != null ? RaceInfos.raceId : 0; }
  }

  public int LegNum
  {
    get { return RaceInfos != null ? RaceInfos.legNum : 0; }
  }

  public long StartDateTS
  {
    get { return RaceInfos != null ? RaceInfos.StartDateTS : 0; }
  }

  /// <summary>
  /// Last update of the leg on the server (seconds)
  /// </summary>
  public long LastLegUpdateTS
  {
    get { return RaceInfos != null ? RaceInfos.LastUpdateTS : 0; }
  }

  /// <summary>
  /// Local storage file of the leg details
  /// </summary>
  public string LegInfosFilename
  {
    get { return RaceInfos != null ? RaceInfos.LegInfosFilename : null; }
  }

  /// <summary>
  /// True when the leg details are to be asked to the server (none cached up to date)
  /// </summary>
  public bool ShouldGetLegInfos
  {
    get { return LegInfos == null; }
  }

  public override string ToString()
  {
    return string.Format("EnterRaceData: race {0}, leg {1}, boat state {2}, leg infos {3}", RaceId, LegNum,
      CurrentBoatState != null ? "set" : "none", LegInfos != null ? "set" : "none");
  }
}
