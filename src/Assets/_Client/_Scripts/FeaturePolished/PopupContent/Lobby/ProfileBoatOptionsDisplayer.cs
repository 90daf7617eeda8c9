/*
 * Shows the local player's eight boat-option toggles and drives buying them. _Init runs on enable,
 * from Setup and after a purchase; it hides the panel unless it describes the local player, tags
 * each toggle with its option and enables owned ones. A click waits one frame, then opens the
 * option bubble for an owned option or the skin, or otherwise the buy popup. BuyOption sends the
 * request, and OnCreditsUpdated applies the new balance and option to the race data and player,
 * then reinitialises. The shared optionType field carries the clicked option to the purchase
 * callbacks.
 */
using System.Collections;
using Services.GameSparks;
using UnityEngine;

public class ProfileBoatOptionsDisplayer : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Local player read by _Init; ownership of each option is asked of it.
    /// </summary>
    private PlayerMe m_me;
    #endregion

    #region Editor fields

    [Header("Options buttons")]

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionLightWeatherSails = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionHeavyWeatherSails = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionReachingSails = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionHull = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionRadio = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionWinch = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionFoils = null;

    [SerializeField]
    private ToggleScaleWithIcon m_btnOptionSkins = null;
    [Header("Options bubble")]

    [SerializeField]
    private ProfileOptionBubble m_profilOptionBubble = null;

    [SerializeField]
    private OptionBuyer m_optionBuyerPopup = null;
    #endregion

    /// <summary>
    /// Last clicked option; BuyOption and OnOptionBought read it, so the value at response time is
    /// the one applied.
    /// </summary>
    BoatOptionType optionType;
    #region Lifecycle

    private void OnEnable()
    {
        if (m_profilOptionBubble != null)
        {
            m_profilOptionBubble.Hide();
        }

        // Auto-toggle is off so clicks leave the phase alone; _Init sets each phase from ownership
        // instead.
        m_btnOptionLightWeatherSails.IsAutoToggle = false;
        m_btnOptionHeavyWeatherSails.IsAutoToggle = false;
        m_btnOptionReachingSails.IsAutoToggle = false;
        m_btnOptionHull.IsAutoToggle = false;
        m_btnOptionRadio.IsAutoToggle = false;
        m_btnOptionWinch.IsAutoToggle = false;
        m_btnOptionFoils.IsAutoToggle = false;
        m_btnOptionSkins.IsAutoToggle = false;
        m_btnOptionLightWeatherSails.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionHeavyWeatherSails.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionReachingSails.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionHull.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionRadio.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionWinch.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionFoils.AddClickListener(_OnBtnOptionClicked);
        m_btnOptionSkins.AddClickListener(_OnBtnOptionClicked);

        // Called without an id, so the panel shows whenever a local player exists.
        _Init();
    }

    private void OnDisable()
    {
        if (m_profilOptionBubble != null)
        {
            m_profilOptionBubble.Hide();
        }

        m_btnOptionLightWeatherSails.IsAutoToggle = false;
        m_btnOptionHeavyWeatherSails.IsAutoToggle = false;
        m_btnOptionReachingSails.IsAutoToggle = false;
        m_btnOptionHull.IsAutoToggle = false;
        m_btnOptionRadio.IsAutoToggle = false;
        m_btnOptionWinch.IsAutoToggle = false;
        m_btnOptionFoils.IsAutoToggle = false;
        m_btnOptionSkins.IsAutoToggle = false;
        // Clearing listeners here keeps OnEnable from adding a second handler on re-enable.
        m_btnOptionLightWeatherSails.RemoveAllClickListeners();
        m_btnOptionHeavyWeatherSails.RemoveAllClickListeners();
        m_btnOptionReachingSails.RemoveAllClickListeners();
        m_btnOptionHull.RemoveAllClickListeners();
        m_btnOptionRadio.RemoveAllClickListeners();
        m_btnOptionWinch.RemoveAllClickListeners();
        m_btnOptionFoils.RemoveAllClickListeners();
        m_btnOptionSkins.RemoveAllClickListeners();
    }

    #endregion

    #region Logic

    /// <summary>
    /// Main setup function. Each Option.
    /// </summary>
    public void Setup(string userId)
    {
        _Init(userId);
    }

    private void _Init(string id = null)
    {
        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;
        m_me = playersManager != null ? playersManager.Me : null;

        // Hidden when there is no local player or when a non-empty id names someone else, such as
        // Setup with another player's id.
        if (m_me == null || (!string.IsNullOrEmpty(id) && id != m_me.Id))
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        if (m_profilOptionBubble != null)
        {
            m_profilOptionBubble.Hide();
        }

        // Data carries the option type so the shared click handler can tell the toggles apart.
        m_btnOptionLightWeatherSails.Data = BoatOptionType.light;
        m_btnOptionHeavyWeatherSails.Data = BoatOptionType.heavy;
        m_btnOptionReachingSails.Data = BoatOptionType.reach;
        m_btnOptionHull.Data = BoatOptionType.hull;
        m_btnOptionRadio.Data = BoatOptionType.radio;
        m_btnOptionWinch.Data = BoatOptionType.winch;
        m_btnOptionFoils.Data = BoatOptionType.foil;
        m_btnOptionSkins.Data = BoatOptionType.skin;

        m_btnOptionLightWeatherSails.IsEnabled = m_me.HasOption(BoatOptionType.light);
        m_btnOptionHeavyWeatherSails.IsEnabled = m_me.HasOption(BoatOptionType.heavy);
        m_btnOptionReachingSails.IsEnabled = m_me.HasOption(BoatOptionType.reach);
        m_btnOptionHull.IsEnabled = m_me.HasOption(BoatOptionType.hull);
        m_btnOptionRadio.IsEnabled = m_me.HasOption(BoatOptionType.radio);
        m_btnOptionWinch.IsEnabled = m_me.HasOption(BoatOptionType.winch);
        m_btnOptionFoils.IsEnabled = m_me.HasOption(BoatOptionType.foil);
        m_btnOptionSkins.IsEnabled = m_me.HasOption(BoatOptionType.skin);

        // Owned options sit in Idle and unowned ones in Phase1.
        m_btnOptionLightWeatherSails.SetPhase(m_btnOptionLightWeatherSails.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionHeavyWeatherSails.SetPhase(m_btnOptionHeavyWeatherSails.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionReachingSails.SetPhase(m_btnOptionReachingSails.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionHull.SetPhase(m_btnOptionHull.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionRadio.SetPhase(m_btnOptionRadio.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionWinch.SetPhase(m_btnOptionWinch.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionFoils.SetPhase(m_btnOptionFoils.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);
        m_btnOptionSkins.SetPhase(m_btnOptionSkins.IsEnabled ? TogglePhase.Idle : TogglePhase.Phase1);

    }
    #endregion

    #region Events
    private void _OnBtnOptionClicked(ButtonScaleOnMouse button)
    {
        if (button == null)
        {
            Debug.LogError("[_OnBtnOptionClicked][_OnBtnOptionClicked] Button passed is null".ColorTo("ff4000ff"));
            return;
        }

        // The coroutine defers the action by one frame.
        StartCoroutine(_OnBtnOptionClickedDelayed(button));
    }

    private IEnumerator _OnBtnOptionClickedDelayed(ButtonScaleOnMouse button)
    {
        if (button == null)
        {
            Debug.LogError("[_OnBtnOptionClicked][_OnBtnOptionClickedDelayed] Button passed is null".ColorTo("ff4000ff"));
            yield break;
        }
        yield return null;

        optionType = (BoatOptionType)button.Data;
        // Owned options and the skin open the bubble; unowned ones, or any option when no bubble
        // is assigned, go to the purchase popup.
        if (m_profilOptionBubble != null && (button.IsEnabled || optionType == BoatOptionType.skin))
        {
            m_profilOptionBubble.Show(optionType, button);
        }
        else
        {
            StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;
            if (stateInGame != null)
            {
                LegInfos legInfos = stateInGame.EnterRaceData.LegInfos;
                ResponseGetBoatState boatState = stateInGame.EnterRaceData.CurrentBoatState;
                // Affordability compares the balance total with the leg's price: a total of 300
                // against a price of 250 gives true, and 200 gives false.
                int optionPrice = legInfos.options.GetOptionPrice(optionType);
                bool hasCreditId = (boatState.balance.Total >= optionPrice);
                // The popup is handed BuyOption and CreditsCallback as its actions, along with the
                // price and the affordability flag.
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyOption", new OptionBuyStruct(false, optionType, BuyOption, CreditsCallback, optionPrice, hasCreditId));
            }
        }
        yield return null;
    }

    private void BuyOption()
    {
        StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;
        if (stateInGame != null)
        {
            RaceLegInfos raceInfos = stateInGame.EnterRaceData.RaceInfos;
            Debug.LogFormat("Buying option {0}".ColorTo("7a92ffff"), optionType.ToString().ColorTo("ffce00ff"));
            // The global blocker stays visible until the success or failure callback hides it.
            Game.Instance.SetGlobalBlockerVisible(true);
            // One handler serves both failure callbacks.
            Game.Instance.GameSparksManager.BuyOption(OnOptionBought, raceInfos.raceId, raceInfos.legNum, optionType, OnOptionBuyFailed, OnOptionBuyFailed);
            // The first flag is true only when the option bought is the radio.
            Game.Instance.AnalyticsManager.InitPushNotifications(optionType == BoatOptionType.radio, true);
        }
    }

    private void OnOptionBought(ResponseBuyOption response)
    {
        Game.Instance.SetGlobalBlockerVisible(false);
        // The response's new balance and the stored optionType are applied together.
        OnCreditsUpdated(response.newBalance, optionType);
    }

    private void OnOptionBuyFailed(ResponseBuyOption response)
    {

        Game game = Game.Instance;
        if (game != null)
        {
            game.SetGlobalBlockerVisible(false);
        }

        string errorMsg = string.Empty;
        // GS errors, as JSON, take precedence over the RC error's message when both are present.
        if (response.HasGSErrors)
        {
            errorMsg = response.GSErrors.JSON;
        }
        else if (response.HasRCError)
        {
            errorMsg = response.RCError.Message;
        }
    }


    private void OnCreditsUpdated(DataBalance newBalance, BoatOptionType newOptions, bool animate = true)
    {
        // Works only in an in-game state; it updates the race entry's boat state first, then the
        // local player.
        StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;
        if (stateInGame != null)
        {
            ResponseGetBoatState datas = stateInGame.EnterRaceData.CurrentBoatState;
            datas.balance = newBalance;

            // Options are bit flags, so OR adds the new one and keeps the rest: light|hull plus
            // radio becomes light|hull|radio.
            datas.boatState.options |= newOptions;

            Game game = Game.Instance;
            PlayersManager playerManager = game != null ? game.PlayersManager : null;
            PlayerMe me = playerManager != null ? playerManager.Me : null;
            if (me != null)
            {
                me.AddOptions(newOptions);
                me.SetBalance(newBalance);
            }

            if (Singleton<RefreshManager>.Instance != null)
            {
                Singleton<RefreshManager>.Instance.Refresh();
            }

            // Reinitialising with the player's own id enables the newly owned toggle.
            _Init(me.Id);
        }
    }

    /// <summary>
    /// A discount request opens the full-pack popup and any other request the credits shop; both
    /// paths log a warning first.
    /// </summary>
    private void OnAddCredits(bool discount = false)
    {
        if (discount)
        {
            Debug.LogWarning("Add credits with discount popup");
        }
        else
        {
            Debug.LogWarning("Add credits popup");
        }

        if (!discount)
        {
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop");
        }
        else
        {
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyFullpack");
        }
    }
    /// <summary>
    /// Forwards the buy popup's flag to OnAddCredits as the discount choice.
    /// </summary>
    void CreditsCallback(bool val)
    {
        OnAddCredits(val);
    }
    #endregion
}
