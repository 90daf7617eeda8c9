using UnityEngine;

/// <summary>
/// The local player's account: details loaded at login, editable user infos,
/// lobby branding, and the race problems shown to them.
/// </summary>
public class PlayerManager : MonoBehaviour
{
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
    if (game.FSM != null && game.FSM.CurrState != null)
    {
      _RemoveProblem(game.FSM.CurrState.RaceInfos, problems);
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
