using UnityEngine;

/// <summary>
/// Sends the player's actions to the analytics service (DevToDev custom events)
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
  public void UserSignIn()
  {
    _Send("user_sign_in", new DevToDev.CustomEventParams());
  }

  public void UserSignUp()
  {
    _Send("user_sign_up", new DevToDev.CustomEventParams());
  }

  /// <summary>
  /// The radio option brings the race notifications: count the players who take it
  /// </summary>
  public void InitPushNotifications(bool isRadioOption, bool isInRace = false)
  {
    if (!isRadioOption) return;

    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("in_race", isInRace ? 1 : 0);
    _Send("push_notifications", eventParams);
  }

  public void SetUserOptions(PlayerPreferences preferences)
  {
    if (preferences == null) return;

    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("quality", preferences.QualitySetting);
    eventParams.AddParam("metric", preferences.IsUsingMetric ? 1 : 0);
    _Send("user_options", eventParams);
  }

  public void SetUserNotifications(bool raceInfos, bool partners)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("race_infos", raceInfos ? 1 : 0);
    eventParams.AddParam("partners", partners ? 1 : 0);
    _Send("user_notifications", eventParams);
  }

  public void RaceSail(int sailId, int numAvailableSails)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("sail", sailId);
    eventParams.AddParam("available_sails", numAvailableSails);
    _Send("race_sail", eventParams);
  }

  public void RaceWeather(int previsionHours)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("hours", previsionHours);
    _Send("race_weather", eventParams);
  }

  public void RacePrep(DataBoatState boatState)
  {
    if (boatState == null) return;

    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("options_bought", boatState.NumOptionBought);
    _Send("race_prep", eventParams);
  }

  public void ViewerAction(bool isMyBoat)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("my_boat", isMyBoat ? 1 : 0);
    _Send("viewer", eventParams);
  }

  public void UseCard(BoatCardType cardType, int numUsed, int numBeforeUse)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("card", (int)cardType);
    eventParams.AddParam("used", numUsed);
    eventParams.AddParam("before", numBeforeUse);
    _Send("use_card", eventParams);
  }

  /// <summary>
  /// Cards left at the end of a race
  /// </summary>
  public void LogUnusedCards(DataCardDeck cardDeck)
  {
    if (cardDeck.cards == null) return;

    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    foreach (var card in cardDeck.cards)
    {
      eventParams.AddParam(card.Key.ToString(), card.Value);
    }
    _Send("unused_cards", eventParams);
  }

  public void PurchaseCardPack(DataCardPack pack)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("card", (int)pack.code);
    eventParams.AddParam("credits", (int)pack.credits);
    _Send("purchase_card_pack", eventParams);
  }

  /// <summary>
  /// Free card pack picked, secondsSinceAvailable after it was available
  /// </summary>
  public void GetRegularPack(int packId, long secondsSinceAvailable)
  {
    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
    eventParams.AddParam("pack", packId);
    eventParams.AddParam("delay_s", (int)secondsSinceAvailable);
    _Send("regular_pack", eventParams);
  }

  private void _Send(string eventName, DevToDev.CustomEventParams eventParams)
  {
    Debug.LogFormat("[Analytics] {0}".ColorTo("7a92ffff"), eventName);
    DevToDev.Analytics.CustomEvent(eventName, eventParams);
  }
}
