/*
 * Drives a sail-selection panel: it lists the player's sails with their speeds for the current
 * wind, shows the current and best owned sail, offers a better unowned sail or auto sail, and
 * sends a buy-option flow when a locked sail is clicked. On enable it reads the player's wind
 * speed, true wind angle and owned sails from Game, highlights the fastest owned sail and
 * subscribes to SailControlManager updates, which repaint the buttons through _OnUpdate. Clicks on
 * any sail button go to one handler that either sets the sail, asks before leaving auto sail, or
 * opens the buy popup. The optionType field carries the chosen option from that popup through
 * BuyOption to OnOptionBought and OnCreditsUpdated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Services;
using Services.GameSparks;


/// <summary>
/// Singleton panel controller; the UI references below are assigned in the inspector and most
/// methods use them without null checks, except list entries and a few optional fields.
/// </summary>
public class SailsListControlManager2: Singleton<SailsListControlManager2>
{
    [SerializeField] private ButtonSail m_myCurrentSail;
    [SerializeField] private Image	m_myCurrentSailIcon;
    [SerializeField] private ButtonSail m_myBestAvailableSail;
    [SerializeField] private Image		m_myBestAvailableSailIcon;
    [SerializeField] private Text		    m_myBestAvailableSailTextHeader;
    [SerializeField] private Text		    m_myBestAvailableSailTextSpeed;
    [SerializeField] private Color		m_myBestAvailableSailTextBetterColor;
    [SerializeField] private Color		m_myBestAvailableSailTextSameColor;
    [SerializeField] private GameObject		m_myBestAvailableSailObjectButton;
    [SerializeField] private GameObject		m_myBestAvailableSailObjectCheck;

    [SerializeField] private ToggleScaleWithIcon m_RecomandedBuyButton;
    [SerializeField] private Text     m_RecomandedBuyText;
    [SerializeField] private Text   m_RecomandedBuySailNameText;
    [SerializeField] private Text    m_RecomandedBuySpeedBoost;

    [SerializeField] private ToggleScaleWithIcon m_btnAutoSail;
    [SerializeField] private Text m_autoSailText;
    [SerializeField] private Image m_imgAutoSail;
    [SerializeField] private Text m_imgBtnSailText;
    [SerializeField] private Text m_labelRemainingTime;

    /// <summary>
    /// Button list indexed in parallel with m_hoverLighting: OnEnable reads m_hoverLighting[i] for
    /// every i in m_buttons, so it must hold at least as many entries.
    /// </summary>
    [SerializeField] private List<ButtonSail> m_buttons;
    [SerializeField] private List<GameObject> m_hoverLighting;

    
    /// <summary>
    /// Cached in OnEnable and used by the click and update handlers, so those handlers rely on
    /// OnEnable having found a manager.
    /// </summary>
    private SailControlManager m_controlManager;

    [SerializeField] public OverlayPopupSails2 m_popupSails;
    [SerializeField] private bool              m_shouldCloseAutomatically = false;
    /// <summary>
    /// Set by _OnBtnSailClicked for a locked sail and read later by BuyOption and OnOptionBought;
    /// for a sail id not matched there it keeps whatever value it held before.
    /// </summary>
    private BoatOptionType optionType;

    [SerializeField, Range(0.0f, 10.0f)] private float m_closeTimeAfterSailSelectionSecs = 1.0f;

    /// <summary>
    /// Listeners are added once per object lifetime, not per enable, so both the list buttons and
    /// the best-available button send every click to _OnBtnSailClicked; null list slots are
    /// skipped.
    /// </summary>
    protected override void OnAwake()
    {
        // Auto-обнаружение/инициализация слушателей кнопок
        for (int i = 0, n = m_buttons.Count; i < n; ++i)
        {
            ButtonSail ctl = m_buttons[i];
            if (ctl == null)
                continue;

            ctl.AddClickListener(_OnBtnSailClicked);
        }

        if (m_myBestAvailableSail != null)
            m_myBestAvailableSail.AddClickListener(_OnBtnSailClicked);
    }

    /// <summary>
    /// Without a SailControlManager the popup is closed and nothing else is set up, including the
    /// update listener.
    /// </summary>
    private void OnEnable()
    {
        m_controlManager = SailControlManager.Instance;
        if (m_controlManager == null)
        {
            if (m_popupSails != null)
                m_popupSails.Close();

            return;
        }

        m_controlManager.AddUpdateListener(_OnUpdate);

        // Clears all highlights so only the one chosen below stays lit.
        for (int i = 0, n = m_buttons.Count; i < n; ++i)
        {
            m_hoverLighting[i].SetActive(false);
        }

        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;
        PlayerMe player = game != null ? playersManager.Me : null;
        // With no local player every button is disabled and the panel stays without speeds or
        // selection.
        if (player == null)
        {
            for (int i = 0, n = m_buttons.Count; i < n; ++i)
            {
                ButtonSail ctl = m_buttons[i];
                if (ctl == null)
                    continue;

                ctl.IsEnabled = false;
            }

            return;
        }

        // Оттанцовываемся от текущего состояния
        List<Constants.SailsId> ownedSails = player.OwnedSails;
        VPPDataManager vppManager = game != null ? game.VPPDataManager : null;
        float windSpeed = player.WindSpeedKmh;
        float angle = player.Twa;
        PlayerPreferences playerPrefs = game.Preferences;
        if (playerPrefs == null)
            return;

        bool metric = playerPrefs.IsUsingMetric;
        Localizator localizator = game != null ? game.Localizator : null;
        float bestSpeed = 0.0f;
        int bestId = 0;
        // Finds the fastest owned sail: the comparison is strict, so the first of equal speeds
        // wins. Example: speeds 5 (not owned), 7, 7 give bestId 1. If no owned sail beats 0,
        // bestId stays 0 and the first entry is highlighted anyway.
        for (int i = 0, n = m_buttons.Count; i < n; ++i)
        {
            ButtonSail ctl = m_buttons[i];
            if (ctl == null)
                continue;

            ctl.IsEnabled = ownedSails.Contains(ctl.SailsId);

            float speed = ctl.RefreshSailSpeedDisplay(localizator, vppManager, windSpeed, angle, metric);
            if (speed <= bestSpeed || !ctl.IsEnabled)
                continue;

            bestSpeed = speed;
            bestId = i;
        }

        if (m_hoverLighting.Count > 0)
            m_hoverLighting[bestId].SetActive(true);

        // Fills the current/best/recommended panels, the auto-sail block and the selection state
        // in that order; all three read from SailControlManager.
        NewSailSelected(m_controlManager.SailIdNoAuto);
        SetAutoSail();
        _OnUpdate();
    }

    /// <summary>
    /// Only the update listener is removed; the auto-sail counter handlers added in SetAutoSail
    /// stay subscribed and instead check isActiveAndEnabled themselves.
    /// </summary>
    private void OnDisable()
    {
        if (m_controlManager != null)
            m_controlManager.RemoveUpdateListener(_OnUpdate);

        if (CoroutineManagerPopupRecommandedSail.Instance)
        {
            CoroutineManagerPopupRecommandedSail.Instance.InvokePopupRecommandSail(false);
        }
    }

    public void Refresh()
    {
        this._OnUpdate();
    }

    /// <summary>
    /// Any pending delayed Close from an earlier selection is cancelled first, so a quick second
    /// click keeps the popup open. Clicking the sail already in use does nothing.
    /// </summary>
    private void _OnBtnSailClicked(Constants.SailsId sailId, bool isAvailable)
    {
        if (m_popupSails != null)
            m_popupSails.CancelInvoke("Close");

        if (SailControlManager.Instance == null || sailId == SailControlManager.Instance.SailIdNoAuto)
            return;

        // A locked sail maps to the option that unlocks it: light sails to light, heavy sails and
        // the staysail to heavy, Code0 to reach. The buy popup gets the option price from the leg
        // info and whether the current balance total covers it.
        if (!isAvailable)
        {
            if (sailId == Constants.SailsId.LightGnk || sailId == Constants.SailsId.LightJib)
            {
                optionType = BoatOptionType.light;
            }
            if (sailId == Constants.SailsId.HeavyGnk || sailId == Constants.SailsId.Staysail)
            {
                optionType = BoatOptionType.heavy;
            }
            if (sailId == Constants.SailsId.Code0)
            {
                optionType = BoatOptionType.reach;
            }

            // The buy popup is only opened while the game state machine is in StateInGame;
            // otherwise the click is dropped.
            StateInGame inGame = Game.Instance.FSM.CurrState as StateInGame ;
            if (inGame != null)
            {
                LegInfos legInfos = inGame.EnterRaceData.LegInfos;
                ResponseGetBoatState boatState = inGame.EnterRaceData.CurrentBoatState;
                int optionPrice = legInfos.options.GetOptionPrice(optionType);
                bool hasEnoughMoney = boatState.balance.Total >= optionPrice;
                LobbyPopupManager.Instance.OpenPopupByTag("PopupBuyOption",
                    new OptionBuyStruct(false, optionType , BuyOption, CreditsCallback, optionPrice,hasEnoughMoney,false));
            }
            return;
        }

        // With auto sail on, the sail is changed only after the player confirms; the cancel branch
        // leaves everything as it was.
        if (m_controlManager.IsAutoSailActivated)
        {
            LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric", 
                                                       new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel, "vro.app.general.Warning", "Caution",
                                                                           "vro.app.options.SailWarningStopAutoSail",
                                                                           "By selecting a specific sail, the auto sail option will be deactivated",
                                                                           true, "vro.app.options.SailWarningStopAutoSailMore", "<b>Would you like to continue?</b>",
                                                                           yes =>
                                                                           {
                                                                               if (yes)
                                                                               {
                                                                                   m_controlManager.SailId = sailId;

                                                                                   if (m_shouldCloseAutomatically && m_popupSails != null)
                                                                                       m_popupSails.Invoke("Close", m_closeTimeAfterSailSelectionSecs);
                                                                               }
                                                                               // else : user keeps current state (canceled sail selection), no need to do anything
                                                                           })
            );
            return;
        }

        // Direct path: set the sail, hide the recommended-sail popup and clear badSail problem
        // flags for the player.
        m_controlManager.SailId = sailId;

        if (CoroutineManagerPopupRecommandedSail.Instance)
        {
            CoroutineManagerPopupRecommandedSail.Instance.InvokePopupRecommandSail(false);
        }

        // Remove bad sail problems (if any)
        Game game = Game.Instance;
        PlayerManager playerManager = game != null ? game.PlayerManager : null;
        if (playerManager != null)
            playerManager.RemoveAllProblemFlags(RaceProblem.badSail);

        // Closing is delayed by m_closeTimeAfterSailSelectionSecs so the selection is visible
        // first; the CancelInvoke at the top of this method can stop it.
        if (m_shouldCloseAutomatically && m_popupSails != null)
            m_popupSails.Invoke("Close", m_closeTimeAfterSailSelectionSecs);
    }

    private void _OnUpdate()
    {
        this._OnUpdate(null);
    }

    /// <summary>
    /// The BoatAction argument is not read; it only lets this method match the update listener
    /// signature.
    /// </summary>
    private void _OnUpdate(BoatAction boatAction)
    {
        Constants.SailsId currentSailId = m_controlManager.SailIdNoAuto;

        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? playersManager = game.PlayersManager : null;
        PlayerMe player = game != null ? playersManager.Me : null;
        if (player == null)
            return;
        VPPDataManager vppManager = game != null ? game.VPPDataManager : null;
        float windSpeed = player.WindSpeedKmh;
        float angle = player.Twa;
        PlayerPreferences playerPrefs = game.Preferences;
        bool metric = playerPrefs != null ? playerPrefs.IsUsingMetric : false;
        Localizator localizator = game != null ? game.Localizator : null;
        List<Constants.SailsId> ownedSails = player.OwnedSails;

        // First pass updates ownership and speed text on every button.
        for (int i = 0, n = m_buttons.Count; i < n; ++i)
        {
            ButtonSail ctl = m_buttons[i];
            if (ctl == null)
                continue;

            ctl.IsEnabled = ownedSails.Contains(ctl.SailsId);
            ctl.RefreshSailSpeedDisplay(localizator, vppManager, windSpeed, angle, metric);
        }

        // Second pass marks only the button whose id equals the current non-auto sail; disabled
        // buttons are skipped and keep their previous IsSelected value.
        for (int i = 0; i < this.m_buttons.Count; ++i)
        {
            ButtonSail ctl = m_buttons[i];
            if (ctl == null || !ctl.IsEnabled)
                continue;

            ctl.IsSelected = ctl.SailsId == currentSailId;
        }
    }

    /// <summary>
    /// Shows the global blocker before the GameSparks request; OnOptionBought and OnOptionBuyFailed
    /// both hide it again.
    /// </summary>
    private void BuyOption()
    {
        StateInGame inGame = Game.Instance.FSM.CurrState as StateInGame;
        if (inGame != null)
        {
            RaceLegInfos legInfo = inGame.EnterRaceData.RaceInfos;
            Debug.LogFormat("Buying option {0}".ColorTo("7a92ffff"), optionType.ToString().ColorTo("ffce00ff"));

            Game.Instance.SetGlobalBlockerVisible(true);
            Game.Instance.GameSparksManager.BuyOption(OnOptionBought, legInfo.raceId, legInfo.legNum, optionType, OnOptionBuyFailed, OnOptionBuyFailed);

            // Message speciale pour la radio !
            if (optionType == BoatOptionType.radio)
            {
                LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
                                                           new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.Warning", "Warning",
                                                                               "vro.app.information.RadioWarningMobile",
                                                                               "The radio option is now active, please check that your notification setting is enabled for this app",
                                                                               false, null, null)
                );
            }
        }
    }

    /// <summary>
    /// After a purchase the best sail is re-picked with GetBestSail(true). With auto sail active
    /// the enum value is shifted by 10 before SetSail; otherwise the plain id is used with
    /// different flags.
    /// </summary>
    private void OnOptionBought(ResponseBuyOption response)
    {
        Game.Instance.SetGlobalBlockerVisible(false);

        Constants.SailsId sail = SailControlManager.Instance.GetBestSail(true);
        if (SailControlManager.Instance.IsAutoSailActivated)
            SailControlManager.Instance.SetSail("SailsListControlManager2.OnOptionBought(1)", (Constants.SailsId)((int)sail + 10), false, true);
        else
            SailControlManager.Instance.SetSail("SailsListControlManager2.OnOptionBought(2)", sail, true, true);
        OnCreditsUpdated(response.newBalance,optionType);
    }

    /// <summary>
    /// Hides the blocker and builds an error text from either the GameSparks errors JSON or the RC
    /// error message, GameSparks errors taking precedence.
    /// </summary>
    private void OnOptionBuyFailed(ResponseBuyOption response)
    {
        Game game = Game.Instance;
        if (game != null)
            game.SetGlobalBlockerVisible(false);

        string errors = string.Empty;
        if (response.HasGSErrors)
        {
            errors = response.GSErrors.JSON;
        }
        else if (response.HasRCError) 
        {
            errors = response.RCError.Message;
        }
    }

    /// <summary>
    /// The bought option is OR-ed into the boat state's options flags, so earlier options stay set;
    /// the player object and RefreshManager are then updated from the same balance and option.
    /// </summary>
    private void OnCreditsUpdated(DataBalance newBalance, BoatOptionType newOptions, bool animate = true)
    {
        StateInGame inGame = Game.Instance.FSM.CurrState as StateInGame;
        if (inGame != null)
        {
            ResponseGetBoatState boatState = inGame.EnterRaceData.CurrentBoatState;
            boatState.balance = newBalance;
            boatState.boatState.options |= newOptions;
  
            Game game = Game.Instance;
            PlayersManager playersManager = game != null ? game.PlayersManager : null;
            PlayerMe player = playersManager != null ? playersManager.Me : null;
            if (player != null)
            {
                player.AddOptions(newOptions);
                player.SetBalance(newBalance);
            }
            if (RefreshManager.Instance != null)
                RefreshManager.Instance.Refresh();
        }
    }

    // Click credit button -> shop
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
            LobbyPopupManager.Instance.OpenPopupByTag("CreditsShop");
        }
        else
        {
            LobbyPopupManager.Instance.OpenPopupByTag("PopupBuyFullpack");
        }
    }

    /// <summary>
    /// Passed to the buy-option popup as its credits callback; the bool is forwarded as the
    /// discount flag.
    /// </summary>
    private void CreditsCallback(bool val)
    {
        OnAddCredits(val);
    }

    /// <summary>
    /// Shows the recommended-sail popup immediately.
    /// </summary>
    public void PopupBuyUnownedSail()
    {
        CoroutineManagerPopupRecommandedSail.Instance.DisplayRecommandedPopupSailNow();
    }

    /// <summary>
    /// Rebuilds the three summary blocks for the given sail: current sail, best owned sail, and a
    /// better sail to buy.
    /// </summary>
    public void NewSailSelected(Constants.SailsId _newSailId)
    {
        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? playersManager = game.PlayersManager : null;
        PlayerMe player = game != null ? playersManager.Me : null;
        VPPDataManager vppManager = game != null ? game.VPPDataManager : null;
        float windSpeed = player.WindSpeedKmh;
        float angle = player.Twa;
        PlayerPreferences playerPrefs = game.Preferences;
        if (playerPrefs == null)
            return;

        bool metric = playerPrefs.IsUsingMetric;
        Localizator localizator = game != null ? game.Localizator : null;


        // The current-sail icon is requested with true and the best-sail icon with false; the flag
        // only changes which sprite GetSailSprite returns.
        m_myCurrentSailIcon.sprite = SailControlManager.Instance.GetSailSprite(_newSailId, true);
        m_myCurrentSail.ChangeSailId(_newSailId);
        m_myCurrentSail.RefreshSailSpeedDisplay(localizator, vppManager, windSpeed, angle, metric);
        

        m_myBestAvailableSail.ChangeSailId(SailControlManager.Instance.GetBestSail());
        m_myBestAvailableSail.RefreshSailSpeedDisplay(localizator, vppManager, windSpeed, angle, metric);
        m_myBestAvailableSailIcon.sprite = SailControlManager.Instance.GetSailSprite(SailControlManager.Instance.GetBestSail(), false);
        // When best and current ids differ, the header invites equipping the best sail in the
        // better color, the best button is enabled and the check mark hidden; when equal, the
        // opposite.
        m_myBestAvailableSailTextHeader.text = m_myBestAvailableSail.SailsId != m_myCurrentSail.SailsId ? (localizator ? localizator.GetLoc("vro.app.options.SailEquipBest", "Equip best sail") : "Equip best sail") : (localizator ? localizator.GetLoc("vro.app.options.SailEquipIsBest", "Best sail equiped") : "Best sail equiped");
        m_myBestAvailableSailTextHeader.color = m_myBestAvailableSail.SailsId != m_myCurrentSail.SailsId ? m_myBestAvailableSailTextBetterColor : m_myBestAvailableSailTextSameColor;
        m_myBestAvailableSailTextSpeed.color = m_myBestAvailableSail.SailsId != m_myCurrentSail.SailsId ? m_myBestAvailableSailTextBetterColor : m_myBestAvailableSailTextSameColor;
        m_myBestAvailableSail.enabled = m_myBestAvailableSail.SailsId != m_myCurrentSail.SailsId;
        m_myBestAvailableSailObjectButton.SetActive(m_myBestAvailableSail.SailsId != m_myCurrentSail.SailsId);
        m_myBestAvailableSailObjectCheck.SetActive(m_myBestAvailableSail.SailsId == m_myCurrentSail.SailsId);

        // A recommendation is shown only when GetBestSail(false) returns a different sail than
        // GetBestSail().
        Constants.SailsId sail = SailControlManager.Instance.GetBestSail();
        Constants.SailsId sailUnowned = SailControlManager.Instance.GetBestSail(false);
        if (sail != sailUnowned)
        {
            m_RecomandedBuyButton.IsEnabled = true;
            m_RecomandedBuyText.text = (localizator ? localizator.GetLoc("vro.app.options.SailBuyMore", "Buy a pro sail") : "Buy a pro sail");
            m_RecomandedBuySpeedBoost.enabled = true;
            m_RecomandedBuySailNameText.enabled = true;
            string knts = localizator == null ?
                                               (metric ? "Km/h" : "Kts") :
                                               (metric ? localizator.GetLoc("vro.app.general.Kmh", "Km/h") : localizator.GetLoc("vro.app.general.Nds", "Kts"));
            // The boost compares the player's current non-auto sail, not _newSailId, with the
            // recommended sail. Example: 8.0 and 9.5 knots give +1.5 Kts, or 1.5 × 1.852 = 2.778
            // Km/h when metric.
            float speed = vppManager.GetVPPSpeedKnots((int)player.SailIdNoAuto, windSpeed,angle,false);
            float speedUnowned = vppManager.GetVPPSpeedKnots((int)sailUnowned, windSpeed,angle,false);
            m_RecomandedBuySpeedBoost.text = _UtilColorTextRichText(m_RecomandedBuySpeedBoost.color, "<b>+" + (metric ? VRStringUtils.FloatToString(Mathf.Abs(speedUnowned - speed) * 1.852f) : VRStringUtils.FloatToString(Mathf.Abs(speedUnowned - speed))) +"</b>") + "<color=#C1D4EBFF> " + knts + "</color>";
            m_RecomandedBuySailNameText.text = Game.Instance.Localizator.GetLoc("vro.app.general.SailName" + sailUnowned.ToString(), sailUnowned.ToString());
        }
        else
        {
            m_RecomandedBuyButton.IsEnabled = false;
            m_RecomandedBuyText.text = (localizator ? localizator.GetLoc("vro.app.options.SailBuyOwned", "You own the pro sail") : "You own the pro sail");
            m_RecomandedBuySpeedBoost.enabled = false;
            m_RecomandedBuySailNameText.enabled = false;
        }
    }

    /// <summary>
    /// Wraps text in a Unity rich-text color tag; ToHtmlStringRGB drops alpha, so the tag color is
    /// always opaque.
    /// </summary>
    private string _UtilColorTextRichText(Color _value, string _text)
    {
        _text = "<color=#" + ColorUtility.ToHtmlStringRGB(_value) + ">" + _text + "</color>";
        return _text;
    }

    /// <summary>
    /// Called on every enable, so each handler is removed before being added to avoid stacking
    /// duplicate subscriptions on the counter.
    /// </summary>
    public void SetAutoSail()
    {
        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;

        SailControlManager sailControlManager = SailControlManager.Instance;
        if (sailControlManager != null)
        {
            sailControlManager.AutoSailCounter.OnCounterUpdate -= _SetTimeLabelValue;
            sailControlManager.AutoSailCounter.OnCounterUpdate += _SetTimeLabelValue;
            sailControlManager.AutoSailCounter.OnCounterEnd -= _EndAutoSail;
            sailControlManager.AutoSailCounter.OnCounterEnd += _EndAutoSail;
            _SetTimeLabelValue(sailControlManager.AutoSailCounter.CounterInSeconds);
        }

        // Sail ids at or above Auto mean auto sail is on: the timer is shown and the button offers
        // adding more time instead of activating.
        if (SailControlManager.Instance.SailId >= Constants.SailsId.Auto)
        {
            m_labelRemainingTime.enabled = true;
            m_btnAutoSail.SetPhase(TogglePhase.Phase1);
            m_imgAutoSail.color = new Color(0.0f,150.0f/255.0f, 255.0f/255.0f);
            m_imgBtnSailText.text = localizator ? localizator.GetLoc("vro.app.options.AddShort", "Add") : "Add";
            m_autoSailText.text = localizator ? localizator.GetLoc("vro.app.options.AutoSailAddButton", "Add more Auto Sail") : "Add more Auto Sail";
        }
        else
        {
            m_labelRemainingTime.enabled = false;
            m_btnAutoSail.SetPhase(TogglePhase.Idle);
            m_imgAutoSail.color = Color.white;
            m_imgBtnSailText.text = localizator ? localizator.GetLoc("vro.app.options.SailButtonActivate", "Activate") : "Activate";
            m_autoSailText.text = localizator ? localizator.GetLoc("vro.app.options.AutoSailActivateButton", "Activate Auto Sail") : "Activate Auto Sail";
        }
    }

    /// <summary>
    /// The label is cleared first so it stays empty when the panel is inactive or no localizator
    /// exists.
    /// </summary>
    private void _SetTimeLabelValue(long remainingTimeSecs = 0)
    {
        m_labelRemainingTime.text = null;

        if (!isActiveAndEnabled)
            return;

        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;
        if (localizator == null)
            return;

        m_labelRemainingTime.text = VRStringUtils.FormatDurationNoSeconds(remainingTimeSecs, localizator);
    }

    /// <summary>
    /// When the auto-sail counter ends, the summary panels are rebuilt from the non-auto sail, but
    /// only while the panel is active.
    /// </summary>
    private void _EndAutoSail()
    {
        if (!isActiveAndEnabled)
            return;

        NewSailSelected(m_controlManager.SailIdNoAuto);
    }
}
