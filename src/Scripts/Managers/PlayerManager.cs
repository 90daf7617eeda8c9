using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;

/// <summary>
/// The local player's account: details loaded at login, editable user infos,
/// lobby branding, details of the legs of the race list, and the race problems shown to them.
/// </summary>
public class PlayerManager : MonoBehaviour
{
  // Details of the legs of the last race list, by "raceId_legNum"
  private Dictionary<string, RaceLegInfosDetails> m_legInfosDetails = new Dictionary<string, RaceLegInfosDetails>();

  /// <summary>
  /// Account details (null until loaded)
  /// </summary>
  public DataPlayerDetails PlayerDetails { get; set; }

  /// <summary>
  /// Profile infos (names, birth date, locality, club...), IsLoaded once got from the server
  /// </summary>
  public UserInfos UserInfos { get; set; } = new UserInfos();

  /// <summary>
  /// Partner background of the lobby, given by the race list
  /// </summary>
  public string BrandedBackgroundImageUrl { get; set; }

  /// <summary>
  /// The player in the current race
  /// </summary>
  public PlayerMe Me
  {
    get
    {
      Game game = Game.Instance;
      return (game != null && game.PlayersManager != null) ? game.PlayersManager.Me : null;
    }
  }

  /// <summary>
  /// Keep the details of the legs the race list gives
  /// </summary>
  public void OnLegListReceived(ResponseGetLegsList response)
  {
    if (response == null || !response.IsValid) return;

    m_legInfosDetails = response.LegInfosDetails;
  }

  /// <summary>
  /// Details of a leg of the race list (null when unknown)
  /// </summary>
  public RaceLegInfosDetails? GetRaceLegInfoDetails(int raceId, int legNum)
  {
    RaceLegInfosDetails details;
    return m_legInfosDetails.TryGetValue(string.Format("{0}_{1}", raceId, legNum), out details) ? details : (RaceLegInfosDetails?)null;
  }

  /// <summary>
  /// Details of the leg the game is in
  /// </summary>
  public RaceLegInfosDetails? GetCurrentRaceLegInfoDetails()
  {
    RaceLegInfos raceInfos = _CurrentRaceInfos;
    return raceInfos != null ? GetRaceLegInfoDetails(raceInfos.raceId, raceInfos.legNum) : null;
  }

  /// <summary>
  /// The player's boat ran aground in the current race
  /// </summary>
  public void ForceAground()
  {
    RaceLegInfos raceInfos = _CurrentRaceInfos;
    if (raceInfos == null) return;

    raceInfos.problem = RaceProblem.aground;
    Game game = Game.Instance;
    RaceLegInfos listedLeg = (game != null && game.RaceListManager != null) ? game.RaceListManager.GetLegInfos(raceInfos.raceId, raceInfos.legNum) : null;
    if (listedLeg != null) listedLeg.problem = RaceProblem.aground;
  }

  /// <summary>
  /// Clear the given problems (aground, bad sail...) from the player's legs once shown or solved
  /// </summary>
  public void RemoveAllProblemFlags(params RaceProblem[] problems)
  {
    if (problems == null || problems.Length == 0) return;

    Game game = Game.Instance;
    if (game == null) return;

    if (game.RaceListManager != null)
    {
      foreach (RaceLegInfos leg in game.RaceListManager.Legs)
      {
        _RemoveProblem(leg, problems);
      }
    }
    _RemoveProblem(_CurrentRaceInfos, problems);
  }

  private RaceLegInfos _CurrentRaceInfos
  {
    get
    {
      Game game = Game.Instance;
      return (game != null && game.FSM != null && game.FSM.CurrState != null) ? game.FSM.CurrState.RaceInfos : null;
    }
  }

  private static void _RemoveProblem(RaceLegInfos leg, RaceProblem[] problems)
  {
    if (leg == null) return;

    if (System.Array.IndexOf(problems, leg.problem) >= 0)
    {
      leg.problem = RaceProblem.none;
    }
  }
}
