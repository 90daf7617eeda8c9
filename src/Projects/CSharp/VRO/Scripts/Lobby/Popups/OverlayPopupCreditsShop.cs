/*
 * Runs a shop overlay with three tabs: credit packs, subscriptions, and in-race card packs. Each
 * tab fills its panel the first time it opens and afterwards only switches panels. _Setup picks
 * the first tab from an int passed in, and the tab openers run _SetupStoresShop or _SetupCardShop
 * as coroutines started by name, so _StopCoroutines can halt them before each new open, on Hide
 * and on destroy. The store path requests packs and subscriptions, hands them to the credits shop
 * manager and then fills the popup manager. The card path loads the boat's deck and pack offers
 * and handles card purchases. A global blocker is shown while setup runs and hidden when a setup
 * completes and on Hide.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupCreditsShop : OverlayPopupBase
{
    [Header("Panels")]
    [SerializeField] private GameObject m_creditsPanel;
    [SerializeField] private GameObject m_cardsPanel;
    [SerializeField] private GameObject m_subscriptionsPanel;
    [Header("Credits")]
    [SerializeField] private ToggleScaleWithLabel creditsToggle;
    [SerializeField] private CreditsShopManager m_creditsShopManager = null;
    [SerializeField] private OverlayPopupCreditShopManager m_overlayPopupManager = null;
    /// <summary>
    /// Stays null until the pack request answers; a null answer is replaced by a placeholder marked
    /// invalid, so waiters can tell "no answer yet" from "failed".
    /// </summary>
    Services.GameSparks.ResponseGetPacks m_packsData = null;
    Services.GameSparks.ResponseGetSubscriptions m_subscriptionsData = null;
    [SerializeField] private CreditAmountDisplay m_creditsAmountPermanent = null;
    [SerializeField] private CreditAmountDisplay m_creditsAmountRaceOnly = null;
    [SerializeField] private GameObject m_creditsPlusImageContainer = null;
    [SerializeField] private MoveUIElementTo m_anim = null;
    [SerializeField] private ScrollRect m_scrollRect = null;

    [Header("Player's cards")]
    [SerializeField] private ToggleScaleWithLabel cardsToggle;
    [SerializeField] private RectTransform displayersRoot;

    [Header("Card Shop")]
    [SerializeField] private RectTransform shopRoot;
    [SerializeField] private GameObject fullPackPanel;
    
    /// <summary>
    /// Filled once in Awake, including inactive children, and reused by every card setup and
    /// purchase.
    /// </summary>
    protected CardDisplayer[] cardDiplayers;
    CardPackDisplayer[] packDisplayers;
    private RaceLegInfos racelegInfos;
    /// <summary>
    /// Set in _Setup only when the state is StateInGame, otherwise null; the purchase handlers read
    /// its balance and deck.
    /// </summary>
    Services.GameSparks.ResponseGetBoatState currentBoatState;
    
    [SerializeField] private GameObject m_innerBlocker;

    [Header("Subscriptions")]
    [SerializeField] private ToggleScaleWithLabel m_subscriptionToggle = null;
    [SerializeField] private GameObject m_restorationContainer = null;
    [SerializeField] private ButtonScaleOnMouse m_restorationButton = null;
    [SerializeField] private Text m_subsLegalLabel = null;

    /// <summary>
    /// The two setup flags become true only at the end of a completed setup. The tab openers skip
    /// setup while a flag is true and wait on it otherwise; Hide and TryReopenCardTab clear them to
    /// force a refill.
    /// </summary>
    private bool m_isStoreShopSetup = false;
    private bool m_isCardShopSetup = false;

    public Action OnPlayerCardsUpdated;
    
    /// <summary>
    /// Holds the first instance that ran Awake; later copies remove their own component, and
    /// OnDestroy clears it only when it still points here.
    /// </summary>
    public static OverlayPopupCreditsShop Instance { get; private set; }


    public bool IsCreditShopManagerInit
    {
        get
        {
            return m_creditsShopManager.IsInit;
        }
    }


    /// <summary>
    /// Race context for the store request: race id, leg number and whether full-pack offers should
    /// be shown. Defaults are id 0, leg 1, full pack shown.
    /// </summary>
    public class RaceData
    {
        public int Id = 0;
        public int LegNum = 1;
        public bool ShouldDisplayFullPack = true;

        public RaceData()
        {
            Id = 0;
            LegNum = 1;
            ShouldDisplayFullPack = true;
        }
        public RaceData(int raceId, int legNum=1, bool shouldDisplayFullpack=true)
        {
            Id = raceId;
            LegNum = legNum;
            ShouldDisplayFullPack = shouldDisplayFullpack;
        }

        public RaceData Copy()
        {
            return new RaceData(Id, LegNum, ShouldDisplayFullPack);
        }
    }

    /// <summary>
    /// Reads the enter-race data from the in-game or pre-race state, or uses a new EnterRaceData in
    /// any other state. The object initializer runs after the constructor, so the returned
    /// ShouldDisplayFullPack is false in every case, whatever the early-bird flag passed in.
    /// </summary>
    RaceData _RaceData
    {
        get
        {
            EnterRaceData enterRaceData = new EnterRaceData();

            if (Game.Instance.FSM.CurrState is StateInGame)
            {
                enterRaceData = (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData;
            }
            else if (Game.Instance.FSM.CurrState is StatePreRace)
            {
                enterRaceData = (Game.Instance.FSM.CurrState as StatePreRace).EnterRaceData;
            }

            // Each link is null-checked, so a missing boat state gives false instead of throwing.
            bool isEarlyBirdActive = enterRaceData.CurrentBoatState != null
                && enterRaceData.CurrentBoatState.boatState != null
                && enterRaceData.CurrentBoatState.boatState.IsEarlyBirdActive;

            return new RaceData(enterRaceData.RaceId, enterRaceData.LegNum, isEarlyBirdActive) { ShouldDisplayFullPack = false };
        }
    }


    void Awake()
    {
        if (Instance != null)
        {
            if (Instance != this)
            {
                // Destroys only this component, not its GameObject, and returns before collecting
                // displayers for the duplicate.
                DestroyImmediate(this);
                return;
            }
        }
        else
        {
            Instance = this;
        }

        // Passing true also collects displayers under inactive panels. When no root is assigned,
        // the search falls back to this object's own hierarchy.
        cardDiplayers = (displayersRoot != null ? displayersRoot : transform).GetComponentsInChildren<CardDisplayer>(true);
        packDisplayers = (shopRoot != null ? shopRoot : transform).GetComponentsInChildren<CardPackDisplayer>(true);
    }

    void OnEnable()
    {
        m_scrollRect.horizontalNormalizedPosition = 0;
    }


    void OnDestroy()
    {
        // Stops pending setups and hides the blocker, so a popup destroyed mid-setup does not
        // leave the screen blocked.
        _StopCoroutines();

        if (Game.Instance != null)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
        }

        if (Instance == this)
        {
            Instance = null;
        }
    }



    /// <summary>
    /// Waits for the game and its backend manager, then fires the pack and subscription requests
    /// together and waits for both callbacks. Packs are asked for the given race and leg, or for 0
    /// and 1 when raceData is null. If either answer is invalid it ends early and leaves the shop
    /// manager uninitialised; the caller checks IsInit.
    /// </summary>
    public IEnumerator InitCreditShopManager(RaceData raceData=null)
    {
        yield return new WaitUntil(() => Game.Instance != null && Game.Instance.GameSparksManager != null);

        Game.Instance.GameSparksManager
            .GetPacks(
                (obj) =>
                {
                    m_packsData = obj;

                    // A null answer becomes an invalid placeholder, so the wait below still ends
                    // and the IsValid check sends it down the early exit.
                    if (m_packsData == null)
                    {
                        m_packsData = new Services.GameSparks.ResponseGetPacks();
                        m_packsData.IsValid = false;
                    }
                }
                , raceData != null ? raceData.Id : 0
                , raceData != null ? raceData.LegNum : 1
            );


        Game.Instance.GameSparksManager
            .GetSubscriptions(
                (obj) =>
                {
                    m_subscriptionsData = obj;

                    if (m_subscriptionsData == null)
                    {
                        m_subscriptionsData = new Services.GameSparks.ResponseGetSubscriptions();
                        m_subscriptionsData.IsValid = false;
                    }
                }
                , null
                , null
            );


        // Keeps waiting until both callbacks have assigned a value, null answers included.
        yield return new WaitUntil(() => m_packsData != null && m_subscriptionsData != null);
        if (!m_packsData.IsValid || !m_subscriptionsData.IsValid)
        {
            yield break;
        }

        Debug.LogFormat("[InitCreditShopManager] Credit shop manager & purchaser setup ({0} credits packs & {1} subscriptions)".ColorTo("7a92ffff"), m_packsData.Packs.Length, m_subscriptionsData.Subscriptions.Length);
        // Packs and subscriptions are joined into one array, packs first. The same manager then
        // serves both the credits tab and the subscriptions tab.
        m_creditsShopManager.Setup(ArrayTools.Concat<Pack>(new Pack[][] { m_packsData.Packs, m_subscriptionsData.Subscriptions }), raceData, null);
        yield return new WaitUntil(() => m_creditsShopManager.IsInit);
    }

    /// <summary>
    /// Stops setups, hides all three panels and clears both setup flags, so the next open rebuilds
    /// the content. It then clears both managers and refreshes the record buttons when that
    /// singleton exists, before the base hide.
    /// </summary>
    public override void Hide(bool shouldForce)
    {
        _StopCoroutines();

        m_cardsPanel.SetActive(false);
        m_creditsPanel.SetActive(false);
        m_subscriptionsPanel.SetActive(false);
        m_scrollRect.horizontalNormalizedPosition = 0;
        m_isCardShopSetup = false;
        m_isStoreShopSetup = false;

        Game.Instance.SetGlobalBlockerVisible(false);

        m_creditsShopManager.Clear();
        m_overlayPopupManager.Clear();

        RecordButtons recordButtons = Singleton<RecordButtons>.Instance;
        if (recordButtons != null)
        {
            recordButtons.RefreshFullpackButtons();
        }

        base.Hide(shouldForce);
    }

    public void UpdateCreditsAmounts(DataBalance balance)
    {
        UpdateCreditsAmounts(balance.free, balance.player);
    }

    /// <summary>
    /// Negative balances are shown as 0, e.g. -5 race-only credits display 0.
    /// </summary>
    public void UpdateCreditsAmounts(int raceOnlyCredits, int permanentCredits)
    {
        m_creditsAmountRaceOnly.Amount = raceOnlyCredits < 0 ? 0 : raceOnlyCredits;
        m_creditsAmountPermanent.Amount = permanentCredits < 0 ? 0 : permanentCredits;
    }

    public void AddCreditsPermanent(int addAmount)
    {
        // Adds without clamping, unlike UpdateCreditsAmounts.
        m_creditsAmountPermanent.Amount += addAmount;
    }

    /// <summary>
    /// When the race-only display is hidden or at 0 or below, it is shown with the plus image and
    /// set to the added amount instead of summed. E.g. hidden at 0 plus 50 shows 50; visible at 20
    /// plus 50 shows 70.
    /// </summary>
    public void AddCreditsRaceOnly(int addAmount)
    {
        if (!m_creditsAmountRaceOnly.gameObject.activeSelf || m_creditsAmountRaceOnly.Amount <= 0)
        {
            m_creditsAmountRaceOnly.gameObject.SetActive(true);
            m_creditsPlusImageContainer.SetActive(true);
            m_creditsAmountRaceOnly.Setup(addAmount, false, true);
        }
        else
        {
            m_creditsAmountRaceOnly.Amount += addAmount;
        }
    }


    public void OpenCreditsTab()
    {
        _StopCoroutines();
        // Started by name so that _StopCoroutines, which stops by name, can cancel it.
        StartCoroutine("_DoOpenCreditsTab");
    }


    /// <summary>
    /// Rebuilds the card tab only while the popup is open and its card panel is showing. Clearing
    /// the flag makes _DoOpenCardTab run setup again instead of just switching panels.
    /// </summary>
    public void TryReopenCardTab()
    {
        if (!IsOpen)
        {
            return;
        }

        if (m_cardsPanel == null || !m_cardsPanel.activeSelf)
        {
            return;
        }

        m_isCardShopSetup = false;
        OpenCardTab();
    }

    public void OpenCardTab()
    {
        _StopCoroutines();
        StartCoroutine("_DoOpenCardTab");
    }


    public void OpenSubscriptionsTab()
    {
        _StopCoroutines();
        StartCoroutine("_DoOpenSubscriptionsTab");
    }


    /// <summary>
    /// When the store shop is already set up it only swaps panels. Otherwise it shows the blocker,
    /// runs the store setup and waits for its flag before showing the credits panel.
    /// </summary>
    IEnumerator _DoOpenCreditsTab()
    {
        StartCoroutine(_PlayDelayedSound());

        if (m_isStoreShopSetup)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
            m_cardsPanel.SetActive(false);
            m_creditsPanel.SetActive(true);
            m_subscriptionsPanel.SetActive(false);
            yield break;
        }

        Game.Instance.SetGlobalBlockerVisible(true);
        // The setup is also started by name so it can be stopped; the flag wait that follows
        // decides when the panels switch.
        yield return StartCoroutine("_SetupStoresShop");
        yield return new WaitUntil(() => m_isStoreShopSetup);

        m_cardsPanel.SetActive(false);
        m_creditsPanel.SetActive(true);
        m_subscriptionsPanel.SetActive(false);
    }
    /// <summary>
    /// Same flow as the credits tab but ends on the subscriptions panel. Both tabs share the store
    /// setup, so after either one has opened the other switches instantly.
    /// </summary>
    IEnumerator _DoOpenSubscriptionsTab()
    {
        StartCoroutine(_PlayDelayedSound());

        if (m_isStoreShopSetup)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
            m_cardsPanel.SetActive(false);
            m_creditsPanel.SetActive(false);
            m_subscriptionsPanel.SetActive(true);
            yield break;
        }

        Game.Instance.SetGlobalBlockerVisible(true);
        yield return StartCoroutine("_SetupStoresShop");
        yield return new WaitUntil(() => m_isStoreShopSetup);

        m_cardsPanel.SetActive(false);
        m_creditsPanel.SetActive(false);
        m_subscriptionsPanel.SetActive(true);
    }

    /// <summary>
    /// Card-tab version of the same flow, using the card setup flag; it also returns the scroll
    /// view to its left edge.
    /// </summary>
    IEnumerator _DoOpenCardTab()
    {
        StartCoroutine(_PlayDelayedSound());

        if (m_isCardShopSetup)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
            m_cardsPanel.SetActive(true);
            m_creditsPanel.SetActive(false);
            m_subscriptionsPanel.SetActive(false);
            m_scrollRect.horizontalNormalizedPosition = 0;
            yield break;
        }

        Game.Instance.SetGlobalBlockerVisible(true);
        yield return StartCoroutine("_SetupCardShop");
        yield return new WaitUntil(() => m_isCardShopSetup);

        m_cardsPanel.SetActive(true);
        m_creditsPanel.SetActive(false);
        m_subscriptionsPanel.SetActive(false);
        m_scrollRect.horizontalNormalizedPosition = 0;
    }



    /// <summary>
    /// Sets the subscription legal text (localized, with an English fallback) and hides the
    /// restoration UI before the base setup. It then reads the race context, sets the card toggle
    /// and both credit amounts, and opens the requested tab.
    /// </summary>
    protected override IEnumerator _Setup(object data)
    {
        if (Game.Instance == null || Game.Instance.Localizator == null)
        {
            m_subsLegalLabel.text = "Your subscription will automatically renew for the same price and package length until you cancel it from your device account settings. By subscribing, you authorize us to charge your card now and upon each renewal.";
        }
        else
        {
            m_subsLegalLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store.SubscriptionsLegalLabel", "Your subscription will automatically renew for the same price and package length until you cancel it from your device account settings. By subscribing, you authorize us to charge your card now and upon each renewal.");
        }

        // Listeners are removed first, so repeated opens do not stack click handlers.
        m_restorationButton.RemoveAllClickListeners();
        m_restorationContainer.SetActive(false);

        yield return base._Setup(data);


        var game = Game.Instance;
        var playersManager = game != null ? game.PlayersManager : null;
        var me = playersManager != null ? playersManager.Me : null;

        // Only StateInGame counts here: in pre-race or lobby states the card toggle is hidden and
        // race-only credits show 0.
        var stateInGame = game.FSM.CurrState as StateInGame;
        if (stateInGame != null && stateInGame.EnterRaceData != null)
        {
            currentBoatState = stateInGame.EnterRaceData.CurrentBoatState;
            
            if (cardsToggle != null)
            {
                // The cards tab is offered only while the player's race state is strictly between
                // none and arrived and the leg status is still before preStart.
                cardsToggle.gameObject.SetActive(me != null 
                    && (int)me.State > (int)StateInRace.none 
                    && (int)me.State < (int)StateInRace.arrived
                    && (int)stateInGame.EnterRaceData.RaceInfos.status < (int)LegStatus.preStart);
            }

            EnterRaceData enterRaceData = new EnterRaceData();

            if (Game.Instance.FSM.CurrState is StateInGame)
            {
                enterRaceData = (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData;
            }
            else if (Game.Instance.FSM.CurrState is StatePreRace)
            {
                enterRaceData = (Game.Instance.FSM.CurrState as StatePreRace).EnterRaceData;
            }
            // Inside this branch the state is StateInGame, so enterRaceData is the same race data
            // as above; negative free credits are shown as 0.
            m_creditsAmountRaceOnly.Setup(enterRaceData.CurrentBoatState.balance.free <= 0 ? 0 : enterRaceData.CurrentBoatState.balance.free, false, false);
        }
        else
        {
            currentBoatState = null;

            if (cardsToggle != null)
            {
                cardsToggle.gameObject.SetActive(false);
            }
            m_creditsAmountRaceOnly.Setup(0, false, false);
        }
        m_creditsAmountPermanent.Setup(game.PermanentCredits <= 0 ? 0 : game.PermanentCredits, true, false);

        if (m_subscriptionToggle != null)
        {
            m_subscriptionToggle.gameObject.SetActive(true);
        }

        // Chooses the tab: 0 is credits, 1 is cards, anything else is subscriptions. A request for
        // cards or subscriptions whose toggle is hidden falls back to 0, and non-int data gives 0.
        // E.g. 1 outside a race gives 0, and 3 passes both checks and opens subscriptions.
        int tabIndex = 0;
        if (data is int requestedTab)
        {
            tabIndex = requestedTab;
            if (tabIndex == 1) // card panel
            {
                if (cardsToggle == null || !cardsToggle.gameObject.activeSelf)
                {
                    tabIndex = 0;
                }
            }
            else if (tabIndex == 2) // subs panel
            {
                if (m_subscriptionToggle == null || !m_subscriptionToggle.gameObject.activeSelf)
                {
                    tabIndex = 0;
                }
            }
        }

        if (tabIndex == 1) // card panel
        {
            yield return StartCoroutine("_SetupCardShop");
            yield return new WaitUntil(() => m_isCardShopSetup);

            cardsToggle.SetPhase(TogglePhase.Phase1);

            m_cardsPanel.SetActive(true);
            m_creditsPanel.SetActive(false);
            m_subscriptionsPanel.SetActive(false);
            m_scrollRect.horizontalNormalizedPosition = 0;


        }
        else
        {
            yield return StartCoroutine("_SetupStoresShop");
            yield return new WaitUntil(() => m_isStoreShopSetup);

            if (tabIndex == 0) // credit panel
            {
                creditsToggle.SetPhase(TogglePhase.Phase1);

                m_cardsPanel.SetActive(false);
                m_creditsPanel.SetActive(true);
                m_subscriptionsPanel.SetActive(false);
            }
            else
            {
                m_subscriptionToggle.SetPhase(TogglePhase.Phase1);

                m_cardsPanel.SetActive(false);
                m_creditsPanel.SetActive(false);
                m_subscriptionsPanel.SetActive(true);
            }
        }

        // Queued after the panel is shown; it plays 0.75 s later.
        StartCoroutine(_PlayDelayedSound());
    }

    IEnumerator _PlayDelayedSound()
    {
        // Started as an IEnumerator, not by name, so _StopCoroutines does not cancel it.
        yield return new WaitForSeconds(0.75f);
        if (SoundsManager.Instance != null)
        {
            SoundsManager.Instance.TryPlaySound(SoundAction.shuffleTiles);
        }
    }


    /// <summary>
    /// Clears the store flag, then loads products for the current race and fills the shop display.
    /// It closes the popup when there is no game, the manager is uninitialised or invalid, or the
    /// fill is invalid. The flag is set true only on the full path, and only that path hides the
    /// blocker.
    /// </summary>
    IEnumerator _SetupStoresShop()
    {
        m_isStoreShopSetup = false;

        var game = Game.Instance;
        if (game == null)
        {
            Close();
            yield break;
        }

        // Cleared so that InitCreditShopManager waits for fresh answers instead of seeing the
        // previous open's data.
        m_packsData = null;
        m_subscriptionsData = null;

        RaceData raceData = _RaceData;

        Debug.Log("[_SetupStoresShop] Retreiving pack/subscription products".ColorTo("7a92ffff"));
        yield return InitCreditShopManager(raceData);

        if (!m_creditsShopManager.IsInit || !m_creditsShopManager.IsValid)
        {
            Close();
            yield break;
        }


        Debug.Log("[_SetupStoresShop] Filling credit shop displayer".ColorTo("7a92ffff"));
        // With the race data from _RaceData this argument is always false.
        m_overlayPopupManager.Fill(raceData != null && raceData.ShouldDisplayFullPack);
        yield return new WaitUntil(() => m_overlayPopupManager.IsFilled);

        if (!m_overlayPopupManager.IsValid)
        {
            Close();
            yield break;
        }


        Debug.Log("[_SetupStoresShop] Setting credits amount display".ColorTo("7a92ffff"));
        // Race-only credits and the plus image are shown only for a positive race id, so outside a
        // race (id 0) they stay hidden.
        bool shouldDisplayPermanentCredits = raceData != null && raceData.Id > 0;
        m_creditsAmountRaceOnly.gameObject.SetActive(shouldDisplayPermanentCredits);
        m_creditsPlusImageContainer.SetActive(shouldDisplayPermanentCredits);

        // Zeroes both amounts and leaves without setting the flag, so a waiting tab opener keeps
        // waiting.
        if (m_packsData == null)
        {
            m_creditsAmountRaceOnly.Setup(0, false, false);
            m_creditsAmountPermanent.Setup(0, true, false);

            yield break;
        }


        // Waits one frame before the shop is marked ready.
        yield return null;

        Debug.Log("[_SetupStoresShop] Credits shop is now setup".ColorTo("7a92ffff"));
        m_isStoreShopSetup = true;
        Game.Instance.SetGlobalBlockerVisible(false);
    }

    /// <summary>
    /// Shows the pack shop and hides the full-pack panel, then works only when the state is
    /// StateInGame. There it loads the boat's deck into every card displayer, requests pack offers
    /// for the race and leg, and swaps to the full-pack panel when cards are unlimited. The flag is
    /// set after one frame, without waiting for the pack answer, which fills the displayers later.
    /// </summary>
    IEnumerator _SetupCardShop()
    {
        m_isCardShopSetup = false;

        fullPackPanel.SetActive(false);
        shopRoot.gameObject.SetActive(true);
        if (Game.Instance.FSM.CurrState is StateInGame)
        {
            var currentState = (StateInGame)Game.Instance.FSM.CurrState;
            var inGameDeck = new DataCardDeck();
            inGameDeck = currentState.EnterRaceData.CurrentBoatState.boatState.cardDeck;

            foreach (var cd in cardDiplayers)
            {
                // Assigning null before adding keeps exactly one handler per displayer across
                // repeated setups.
                cd.OnCardInfoRequested = null;
                cd.OnCardInfoRequested += (BoatCardType cardType) => OnCardInfoRequested(cardType);
                cd.Initialize(inGameDeck);
            }

            // Stored for later refresh and buy requests, which run outside this coroutine.
            racelegInfos = currentState.EnterRaceData.RaceInfos;
            Game.Instance.GameSparksManager.GetCardsPack(
                OnCardsPackRetrieved
                , racelegInfos.raceId
                , racelegInfos.legNum
                , OnCardsPackFailed
                , OnCardsPackFailed
            );

            if (currentState.hasUnlimitedCards)
            {
                fullPackPanel.SetActive(true);
                shopRoot.gameObject.SetActive(false);
            }
        }

        yield return null;

        m_isCardShopSetup = true;
        Game.Instance.SetGlobalBlockerVisible(false);
    }

    /// <summary>
    /// Opens the card details popup with the card type and the current deck. Any exception, e.g. an
    /// InvalidCastException when the state is not StateInGame, is caught and logged as a warning.
    /// </summary>
    protected void OnCardInfoRequested(BoatCardType cardType)
    {
        try
        {
            var currentState = (StateInGame)Game.Instance.FSM.CurrState;
            var inGameDeck = new DataCardDeck();
            inGameDeck = currentState.EnterRaceData.CurrentBoatState.boatState.cardDeck;

            LobbyPopupManager.Instance.OpenPopupByTag("PopupCardDetails", new System.Collections.Generic.KeyValuePair<BoatCardType, DataCardDeck>(cardType, inGameDeck));
        }
        catch (Exception exception)
        {
            Debug.LogWarning("Can't find card details popup: " + exception.Message);
        }
    }

    /// <summary>
    /// Matches pack displayers to offers by index; displayers beyond the offer count get an empty
    /// pack, e.g. 4 displayers and 3 offers leave the fourth empty. A null or invalid response
    /// changes nothing. Handlers are removed before being added, so each refresh keeps a single
    /// subscription. Offers with code NONE also receive the solo-card timer.
    /// </summary>
    private void OnCardsPackRetrieved(Services.GameSparks.ResponseGetCardsPack response)
    {
        if (response == null || !response.IsValid)
        {
            return;
        }

        for (int i = 0; i < packDisplayers.Length; i++)
        {
            if (i < response.packs.Count)
            {
                packDisplayers[i].OnCardPackWanted -= OnCardPackWanted;
                packDisplayers[i].OnCardPackWanted += OnCardPackWanted;

                packDisplayers[i].OnCardPackRefresh -= OnCardPackRefresh;
                packDisplayers[i].OnCardPackRefresh += OnCardPackRefresh;

                if (response.packs[i].code == BoatCardType.NONE)
                {
                    packDisplayers[i].Initialize(response.packs[i], response.soloCardTimer);
                }
                else
                {
                    packDisplayers[i].Initialize(response.packs[i]);
                }
            }
            else
            {
                packDisplayers[i].Initialize(new DataCardPack());
            }
        }

    }

    /// <summary>
    /// Asks for offers again using the race and leg stored by _SetupCardShop. Only the second
    /// failure callback is given, so only that failure path shows the error popup.
    /// </summary>
    private void OnCardPackRefresh()
    {
        Game.Instance.GameSparksManager.GetCardsPack(
            OnCardsPackRetrieved
            , racelegInfos.raceId
            , racelegInfos.legNum
            , null
            , OnCardsPackFailed
        );
    }

    void OnCardsPackFailed(Services.GameSparks.ResponseGetCardsPack response)
    {
        LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
            new PopupInfoParams(PopupInfoOptionButtons.OKOnly,
                "vro.app.general.ERROR",
                "ERROR",
                null,
                response.ErrorMessageClean,
                true
            ));
    }

    /// <summary>
    /// When the boat's total balance covers the price, it asks for confirmation and, on yes, buys
    /// with WantedCode. Text keys use the solo card type when the pack code is NONE, and the
    /// question uses the single-card wording when nb is 1. Otherwise it simulates a click on the
    /// credits toggle to send the player to the credits tab, e.g. a total of 100 against a price of
    /// 120.
    /// </summary>
    private void OnCardPackWanted(DataCardPack packWanted)
    {
        if (currentBoatState.balance.Total >= packWanted.credits)
        {
            LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
                 new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel,
                     "vro.app.store.CardBuyTitle",
                     "Buy",
                     packWanted.code == BoatCardType.NONE ? "vro.app.store.Card" + packWanted.soloCardType.ToString() : "vro.app.store.Card" + packWanted.code.ToString(),
                    packWanted.code == BoatCardType.NONE ? packWanted.soloCardType.ToString() : packWanted.code.ToString(),
                    false,
                    packWanted.nb == 1 ? string.Empty : String.Empty
                    , string.Format(packWanted.nb == 1 ? Game.Instance.Localizator.GetLoc("vro.app.store.CardBuyAskSingle", "Buy this card for {0} credits ?") : Game.Instance.Localizator.GetLoc("vro.app.store.CardBuyAskPack", "Buy this pack for {0} credits ?"), packWanted.credits),
                    (bool yes) =>
                    {
                        if (yes)
                        {
                            Game.Instance.GameSparksManager.BuyCardsPack(
                                (Services.GameSparks.ResponseBuyCardsPack response) => { OnCardsPackBought(response, packWanted); }
                                , racelegInfos.raceId
                                , racelegInfos.legNum
                                , packWanted.WantedCode
                                , OnCardsPackBuyingFail
                                , OnCardsPackBuyingFail
                            );
                        }
                    }
                ));
        }
        else
        {
            if (creditsToggle != null)
            {
                creditsToggle.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            }
        }
    }

    /// <summary>
    /// Applies the server's balance and remaining deck locally and redraws the amounts, here with
    /// the last Setup argument true, and every card displayer. When cards were given it shows them,
    /// raises OnPlayerCardsUpdated and, for a solo pack, asks for fresh offers. The purchase is
    /// reported to analytics in every case.
    /// </summary>
    private void OnCardsPackBought(Services.GameSparks.ResponseBuyCardsPack response, DataCardPack packBought)
    {
        currentBoatState.balance = response.balance;
        m_creditsAmountRaceOnly.Setup(currentBoatState.balance.free <= 0 ? 0 : currentBoatState.balance.free, false, true);
        m_creditsAmountPermanent.Setup(currentBoatState.balance.player <= 0 ? 0 : currentBoatState.balance.player, true, true);

        currentBoatState.boatState.cardDeck = response.remainingCards;
        foreach (var cd in cardDiplayers)
        {
            cd.Initialize(currentBoatState.boatState.cardDeck);
        }

        if (response.givenCards.Sum > 0)
        {
            LobbyPopupManager.Instance.TryOpenPopupByTag("PopupEarnedCards", response.givenCards);

            if (OnPlayerCardsUpdated != null)
            {
                OnPlayerCardsUpdated();
            }

            if (packBought.code == BoatCardType.NONE)
            {
                OnCardPackRefresh();
            }
        }

        Game.Instance.AnalyticsManager.PurchaseCardPack(packBought);
    }

    private void OnCardsPackBuyingFail(Services.GameSparks.ResponseBuyCardsPack response)
    {
        LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
            new PopupInfoParams(PopupInfoOptionButtons.OKOnly,
                "vro.app.general.ERROR",
                "ERROR",
                null,
                response.ErrorMessageClean,
                true
            ));
    }


    /// <summary>
    /// Clears pack data, zeroes both amounts and hides the race-only display with its plus image,
    /// so a reopened popup starts empty until setup runs.
    /// </summary>
    protected override void _Reset()
    {
        base._Reset();

        m_packsData = null;
        m_creditsAmountRaceOnly.Setup(0, false, false);
        m_creditsAmountPermanent.Setup(0, true, false);
        m_creditsAmountRaceOnly.gameObject.SetActive(false);
        m_creditsPlusImageContainer.SetActive(false);
        m_scrollRect.horizontalNormalizedPosition = 0;
    }


    /// <summary>
    /// Stops only the coroutines started with these exact names. The names must stay in line with
    /// the StartCoroutine strings and method names, and the delayed sound is not affected.
    /// </summary>
    void _StopCoroutines()
    {
        StopCoroutine("_DoOpenCardTab");
        StopCoroutine("_DoOpenCreditsTab");
        StopCoroutine("_DoOpenSubscriptionsTab");
        StopCoroutine("_SetupCardShop");
        StopCoroutine("_SetupStoresShop");
    }
}
