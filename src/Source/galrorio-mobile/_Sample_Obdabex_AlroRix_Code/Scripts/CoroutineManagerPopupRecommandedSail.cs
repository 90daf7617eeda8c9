/*
 * Flags a wrong sail during a race and offers to buy the missing sail option.
 * StopPopupRecommandSail compares GetBestSail(true) with the player's sail. A match, or auto sail
 * being on, clears the red tint, the warning message and the badSail flags. Otherwise it starts a
 * red flash that Update keeps cycling until the sail matches or auto sail turns on. A delayed
 * invoke waits, then opens a buy popup; its confirm calls the server, and the success handler
 * updates balance, options and the active sail.
 */
using System.Collections;
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CoroutineManagerPopupRecommandedSail : Singleton<CoroutineManagerPopupRecommandedSail>
{
  bool already_coroutine = false;

  private OverlayPopupMainControlsPopup m_myOverlayPopupMainControlsPopup;
  private BoatOptionType optionType;
  private bool m_wrongSail = false;
  [SerializeField]
  private Image m_sailButtonInterfaceImage;
  private Tween m_tweenColor;
  private bool tweenValueShow = false;
  [SerializeField]
  private float m_maxRed = 0.7f;
  [SerializeField]
  private float m_durationFlashing = 0.5f;
  [SerializeField]
  private float m_delayFlashing = 1.0f;

  protected override void OnAwake()
  {
    m_myOverlayPopupMainControlsPopup = GetComponent<OverlayPopupMainControlsPopup>();
    m_tweenColor = new Tween(gameObject);
  }

  void _UpdateColor(float value)
  {
    // Green and blue are lowered together: a value of 0 leaves the image white, and m_maxRed 0.7
    // tints it to (1, 0.3, 0.3).
    m_sailButtonInterfaceImage.color = new Color(1f, 1f - value, 1f - value);
  }

  void OnDestroy()
  {
    m_tweenColor.Destroy();
  }

  public void InvokePopupRecommandSail(bool withDelay = false)
  {
    // State is reset on every call; the delayed check starts only when withDelay is set and the
    // component is active and enabled.
    StopPopupRecommandSail();
    if (!already_coroutine && isActiveAndEnabled && withDelay)
    {
      StartCoroutine(WaitForSailPopupClosed());
    }
  }

  public void StopPopupRecommandSail()
  {
    already_coroutine = false;
    // This also cancels any pending delayed check.
    StopAllCoroutines();

    Game game = Game.Instance;
    PlayerMe player = game != null ? game.PlayersManager?.Me : null;
    if(player == null || Singleton<SailControlManager>.Instance == null) return;

    var bestSail = Singleton<SailControlManager>.Instance.GetBestSail(true);
    if (bestSail == player.SailIdNoAuto || Singleton<SailControlManager>.Instance.IsAutoSailActivated)
    {
      m_wrongSail = false;
      tweenValueShow = false;
      // Jump the flash to its end, then force the tint back to white.
      m_tweenColor.AdvanceToFinish();
      _UpdateColor(0f);
      ActionMessages actionMessages = Singleton<ActionMessages>.Instance;
      if (actionMessages != null)
        actionMessages.RemoveActionTypes("raceInfoProblemBadSail");
      Game gameInstance = Game.Instance;
      PlayerManager playerManager = (Object)gameInstance != (Object)null ? gameInstance.PlayerManager : null;
      if ((Object)playerManager != (Object)null)
      {
        playerManager.RemoveAllProblemFlags(RaceProblem.badSail);
      }
    }
    else
    {
      m_wrongSail = true;
      tweenValueShow = true;
      // This is the rising half of the flash, from 0 to m_maxRed with no delay; Update takes over
      // from here.
      m_tweenColor.TweenFunctionFloat(_UpdateColor, 0f, m_maxRed, Transitions.Type.easeIn, m_durationFlashing, 0f);
      ActionMessages actionMessages = Singleton<ActionMessages>.Instance;
      // The message is pushed only if it is not already present, not once per call.
      if (actionMessages != null && !actionMessages.ContainsActionType("raceInfoProblemBadSail"))
        actionMessages.PushActionType("raceInfoProblemBadSail", ActionMessage.Type.ProblemError);
      // Force badsail display on the RaceLauncherButton
      var gameInstance = Game.Instance;
      var stateInGame = gameInstance.FSM.CurrState as StateInGame;
      RaceLegInfos raceInfos = stateInGame.RaceInfos;
      // The key has the form raceId_legNum, so race 12 leg 3 gives 12_3. An entry is replaced only
      // when the button already holds one and the race has no other problem.
      string raceLegKey = string.Format("{0}_{1}", raceInfos.raceId, raceInfos.legNum);
      var displayStatus = new ProblemDisplayedStatus();
      if (raceInfos.problem == RaceProblem.none)
      {
        displayStatus.SetAsDisplayed(true, RaceProblem.forceBadSail);
        if (RaceLauncherButton.ProblemDisplayedStatuses.ContainsKey(raceLegKey))
        {
          RaceLauncherButton.ProblemDisplayedStatuses[raceLegKey] = displayStatus;
        }
      }
    }
  }

  private void Update()
  {
    // While the sail is flagged, auto sail is checked every frame. Otherwise each finished tween
    // starts the next half: a fall from m_maxRed to 0, then a rise delayed by m_delayFlashing,
    // which gives a flash, a pause, then another flash.
    if(m_wrongSail)
    {
      var sailControlManager = Singleton<SailControlManager>.Instance;
      if (sailControlManager.IsAutoSailActivated)
      {
        StopPopupRecommandSail();
      }
      else
      {
        if (!m_tweenColor.Update())
        {
          if (tweenValueShow)
          {
            tweenValueShow = false;
            m_tweenColor.TweenFunctionFloat(_UpdateColor, m_maxRed, 0f, Transitions.Type.easeOut, m_durationFlashing, 0f);
          }
          else
          {
            tweenValueShow = true;
            m_tweenColor.TweenFunctionFloat(_UpdateColor, 0f, m_maxRed, Transitions.Type.easeIn, m_durationFlashing, m_delayFlashing);
          }
        }
      }
    }
  }

  IEnumerator WaitForSailPopupClosed()
  {
    already_coroutine = true;
    // After a fixed 5 s wait, this waits for the main controls popup to be open before showing the
    // buy offer.
    yield return new WaitForSeconds(5.0f);

    if (!m_myOverlayPopupMainControlsPopup.IsOpen)
    {
      yield return new WaitUntil(() => m_myOverlayPopupMainControlsPopup.IsOpen);
      InvokePopupRecommandSail();
    }
    DisplayRecommandedPopupSailNow();
    already_coroutine = false;
  }

  public void DisplayRecommandedPopupSailNow()
  {
    var bestSail = Singleton<SailControlManager>.Instance.GetBestSail(true);
    Constants.SailsId bestSailForMyWeight;
    // The offer appears only when GetBestSail(false) differs from GetBestSail(true), and that sail
    // then picks the option to sell. Sails outside the listed groups leave optionType as set by an
    // earlier call.
    if ((bestSailForMyWeight = Singleton<SailControlManager>.Instance.GetBestSail(false)) != bestSail)
    {
      Debug.LogWarning("You don't own the best sail " + bestSailForMyWeight.ToString());
      if (bestSailForMyWeight == Constants.SailsId.LightGnk || bestSailForMyWeight == Constants.SailsId.LightJib)
      {
        optionType = BoatOptionType.light;
      }
      if (bestSailForMyWeight == Constants.SailsId.HeavyGnk || bestSailForMyWeight == Constants.SailsId.Staysail)
      {
        optionType = BoatOptionType.heavy;
      }
      if (bestSailForMyWeight == Constants.SailsId.Code0)
        optionType = BoatOptionType.reach;

      BuyPopup();

    }
  }
  private void BuyPopup()
  {
    var gameInstance = Game.Instance;
    var stateInGame = gameInstance.FSM.CurrState as StateInGame;
    if (null != stateInGame)
    {
      var legInfos = stateInGame.EnterRaceData.LegInfos;
      var currentBoatState = stateInGame.EnterRaceData.CurrentBoatState;
      // The price comes from the leg's options. The popup receives BuyOption for confirming and
      // CreditsCallback for adding credits, and opens only while the current state is StateInGame.
      int optionPrice = legInfos.options.GetOptionPrice(optionType);
      bool hasEnoughMoney = currentBoatState.balance.Total >= optionPrice;
      Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyOption", new OptionBuyStruct(false, optionType, BuyOption, CreditsCallback, optionPrice, hasEnoughMoney, true));
    }
  }

  private void BuyOption()
  {
    var gameInstance = Game.Instance;
    var stateInGame = gameInstance.FSM.CurrState as StateInGame;
    if (null != stateInGame)
    {
      RaceLegInfos raceInfos = stateInGame.EnterRaceData.RaceInfos;
      Debug.LogFormat("Buying option {0}".ColorTo("7a92ffff"), optionType.ToString().ColorTo("ffce00ff"));
      // The global blocker stays up until the server answers; success and both failure paths hide
      // it.
      Game.Instance.SetGlobalBlockerVisible(true);
      Game.Instance.GameSparksManager.BuyOption(OnOptionBought, raceInfos.raceId, raceInfos.legNum, optionType, OnOptionBuyFailed, OnOptionBuyFailed);
      Game.Instance.AnalyticsManager.InitPushNotifications(optionType == BoatOptionType.radio, true);
    }
  }
  private void OnOptionBought(ResponseBuyOption response)
  {
    Game.Instance.SetGlobalBlockerVisible(false);
    // Balance and options are updated first, then the best sail is applied. The id and flags
    // passed to SetSail depend on whether auto sail is on.
    OnCreditsUpdated(response.newBalance, optionType);
    var sailId = Singleton<SailControlManager>.Instance.GetBestSail(true);
    if (Singleton<SailControlManager>.Instance.IsAutoSailActivated)
      Singleton<SailControlManager>.Instance.SetSail(nameof(CoroutineManagerPopupRecommandedSail) + ".OnOptionBought(1)", sailId + 10, false, true);
    else
      Singleton<SailControlManager>.Instance.SetSail(nameof(CoroutineManagerPopupRecommandedSail) + ".OnOptionBought(1)", sailId, true, true);
  }
  private void OnOptionBuyFailed(ResponseBuyOption response)
  {
    Game game = Game.Instance;
    if((Object)game != (Object)null)
    {
      game.SetGlobalBlockerVisible(false);
    }
    string errorDetail = string.Empty;
    // GameSparks errors take precedence over the RC error for the detail text.
    if(response.HasGSErrors)
    {
      errorDetail = response.GSErrors.JSON;
    }
    else if(response.HasRCError)
    {
      errorDetail = response.RCError.Message;
    }
  }
  private void OnCreditsUpdated(DataBalance newBalance, BoatOptionType newOptions, bool animate = true)
  {
    var gameInstance = Game.Instance;
    var stateInGame = gameInstance.FSM.CurrState as StateInGame;
    if (null != stateInGame)
    {
      var currentBoatState = stateInGame.EnterRaceData.CurrentBoatState;
      currentBoatState.balance = newBalance;
      // Options are combined as flags, so options already owned are kept.
      currentBoatState.boatState.options |= newOptions;

      Game game = Game.Instance;
      PlayerMe playerMe = (Object)game != (Object)null ? game.PlayersManager?.Me : null;
      if(playerMe != null)
      {
        playerMe.AddOptions(newOptions);
        playerMe.SetBalance(newBalance);
      }

      if((Object)Singleton<RefreshManager>.Instance != (Object)null)
      {
        Singleton<RefreshManager>.Instance.Refresh();
      }
    }
  }
  private void OnAddCredits(bool discount = false)
  {
    if (discount)
      Debug.LogWarning("Add credits with discount popup");
    else
      Debug.LogWarning("Add credits popup");

    // A true flag opens the full-pack popup and false opens the credits shop.
    if (!discount)
      Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop");
    else
      Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyFullpack");
  }
  /// <summary>
  /// Passes the buy popup's flag on as the discount choice.
  /// </summary>
  private void CreditsCallback(bool val)
  {
    OnAddCredits(val);
  }
}
