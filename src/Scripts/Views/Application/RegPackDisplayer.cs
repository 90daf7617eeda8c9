/*
 * Shows the in-race regular card pack gadget as one of three modes: a welcome-pack button, a claim
 * button, or a countdown to the next pack. Boat state refreshes from RefreshManager decide whether
 * the gadget is visible and whether to start the TimeCounter or ask the server for packs. Server
 * callbacks then update the boat state shared through the cached StateInGame and switch containers
 * through UpdateState. Picking a pack in the popup sends the choice, restarts the countdown from
 * the response and opens the earned-cards popup.
 */
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TimeCounter))]
public class RegPackDisplayer : MonoBehaviour
{
    [Header("Pack button")]
    [SerializeField] private Text nextPackTimer;
    [SerializeField] private ButtonScaleOnMouse getButton;
    [SerializeField] private ButtonScaleOnMouse getWelcomeButton;
    [SerializeField] private ButtonScaleOnMouse offButton;
    [SerializeField] private WarningBubble bubble;
    [SerializeField] private GameObject buttonWrapper;

    [Header("Popups")]
    [SerializeField] private OverlayPopupRegPack regPackPopup;

    [Header("Available toggle")]
    [SerializeField] private GameObject AvailableContainer;
    [SerializeField] private GameObject UnavailableContainer;
    [SerializeField] private GameObject WelcomeContainer;

    private DataCardDeck? welcomePack;
    private TimeCounter timeCounter;

    private StateInGame stateInGame;
    /// <summary>
    /// Resolves the current FSM state and caches it. While Game, its FSM or a StateInGame current
    /// state is missing, the value stays null and the lookup is retried on the next access.
    /// </summary>
    private StateInGame _State
    {
        get
        {
            if (stateInGame == null)
            {
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
            }
            return stateInGame;
        }
    }

    private void Awake()
    {
        timeCounter = GetComponent<TimeCounter>();
        // When the countdown ends, the display switches to the claim button.
        timeCounter.OnCounterEnd += OnCounterEnd;

        if (getButton != null)
        {
            getButton.AddClickListener(() => OnRegPackRequest());
        }

        if (getWelcomeButton != null)
        {
            getWelcomeButton.AddClickListener(() => OnWelcomePackRequested());
        }

        if (offButton)
        {
            offButton.AddClickListener(() => bubble.Show(Game.Instance.Localizator.GetLoc("vro.app.information.CardFreeInfo", "Recevez régulierement des cartes gratuites")));
        }

        if (regPackPopup != null)
        {
            regPackPopup.OnRegPackPicked += OnRegPackPicked;
        }
    }

    private void OnEnable()
    {
        // Applies the boat state already known before subscribing, so the gadget is correct on
        // enable without waiting for the next refresh.
        if (_State != null && _State.EnterRaceData.CurrentBoatState != null)
        {
            OnBoatStateRefreshed(_State.EnterRaceData.CurrentBoatState.boatState);
        }

        RefreshManager.OnBoatStateRefreshed += OnBoatStateRefreshed;
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled displayer receives no refreshes.
        // The bubble is hidden so it does not stay on screen.
        RefreshManager.OnBoatStateRefreshed -= OnBoatStateRefreshed;
        if (bubble != null)
        {
            bubble.Hide();
        }
    }

    private void OnBoatStateRefreshed(DataBoatState boatState)
    {
        if (_State == null)
        {
            return;
        }

        // Can't get packs when not racing or with unlimited cards
        // Cancel display
        if (boatState.state <= StateInRace.beenInHarbor || _State.hasUnlimitedCards || boatState.state >= StateInRace.racingStillWaitToFinish)
        {
            buttonWrapper.SetActive(false);
            return;
        }

        // Display this gadget
        buttonWrapper.SetActive(true);

        // If we have a welcome pack display it
        if (boatState.welcomePack.Sum > 0)
        {
            SetWelcomePack(boatState.welcomePack);
        }

        // Are we ready to receive another pack
        if (_State.EnterRaceData.CurrentBoatState.boatState.regPack.NextTimer.IsInit)
        {
            SetTimer(_State.EnterRaceData.CurrentBoatState.boatState.regPack.NextTimer);
        }
        else
        {
            // Time = 0 : pack is available
            OnRegPackRequest(false);
        }
    }

    private void SetWelcomePack(DataCardDeck welcomePack)
    {
        this.welcomePack = welcomePack;
        UpdateState();
    }

    private void OnWelcomePackRequested()
    {
        // The same handler serves both failure callbacks.
        Game.Instance.GameSparksManager.GetWelcomePack(OnWelcomePackReceived,
            _State.EnterRaceData.RaceInfos.raceId, _State.EnterRaceData.RaceInfos.legNum,
            OnWelcomePackFailed, OnWelcomePackFailed);
    }

    private void OnWelcomePackReceived(ResponseGetWelcomePack response)
    {
        if (response.IsValid)
        {
            Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupEarnedCards", _State.EnterRaceData.CurrentBoatState.boatState.welcomePack);

            if (_State != null && _State.EnterRaceData.CurrentBoatState != null)
            {
                // The cached welcomePack is added to the deck before it is cleared below; clearing
                // it first would lose the cards being added.
                _State.EnterRaceData.CurrentBoatState.boatState.cardDeck.Add(welcomePack.Value);
            }

            welcomePack = null;
            UpdateState();
        }
    }

    private void OnWelcomePackFailed(ResponseGetWelcomePack response)
    {
        Debug.LogWarning("Welcome pack can't be retrieved: " + response.ErrorMessageClean);
        // On failure the welcome pack is also dropped locally, so its button disappears instead of
        // offering a retry.
        welcomePack = null;
        UpdateState();
    }

    /// <summary>
    /// Assigning targetText makes the timer write into nextPackTimer. The text is blanked first,
    /// and TimeCounter.Go runs the countdown, which raises OnCounterEnd when it finishes. A timer
    /// that has already finished skips counting.
    /// </summary>
    private void SetTimer(Timer nextTimer)
    {
        if (!nextTimer.IsFinished)
        {
            nextTimer.targetText = nextPackTimer;
            UpdateState(false);
            nextPackTimer.text = string.Empty; // Not shown as long as there taht "button"
            timeCounter.Go(nextTimer);
        }
        else
        {
            // Pack is aleady available
            UpdateState(true);
        }
    }

    private void OnCounterEnd()
    {
        UpdateState(true);
    }

    /// <summary>
    /// A held welcome pack with a positive Sum takes priority: only WelcomeContainer shows,
    /// whatever packAvailable is. Otherwise packAvailable picks Available or Unavailable and
    /// enables getButton to match. A call without an argument, as in the welcome flow, falls back
    /// to the unavailable mode.
    /// </summary>
    private void UpdateState(bool packAvailable = false)
    {
        if(welcomePack != null && welcomePack.Value.Sum > 0)
        {
            WelcomeContainer.SetActive(true);
            AvailableContainer.SetActive(false);
            UnavailableContainer.SetActive(false);

            // Hide bubble when we display pack
            if (bubble.IsShown)
                bubble.Hide();
        }
        else
        {
            WelcomeContainer.SetActive(false);
            if (packAvailable)
            {
                getButton.IsEnabled = true;
                nextPackTimer.text = string.Empty; // Not shown as long as theres that "button"
            }
            else
            {
                getButton.IsEnabled = false;
            }

            AvailableContainer.SetActive(packAvailable);
            UnavailableContainer.SetActive(!packAvailable);

            // Hide bubble when we display pack
            if (packAvailable && bubble.IsShown)
                bubble.Hide();
        }
    }

    /// <summary>
    /// A boat state refresh passes false, so a newly available pack only shows the button. A click
    /// passes true, which also opens the popup.
    /// </summary>
    private void OnRegPackRequest(bool openPopup = true)
    {
        Game.Instance.GameSparksManager.GetRegPacks((response) => OnRegPackRetrieved(response, openPopup),
            _State.EnterRaceData.RaceInfos.raceId, _State.EnterRaceData.RaceInfos.legNum);
    }

    private void OnRegPackRetrieved(ResponseGetRegPacks response, bool openPopup)
    {
        if (response == null)
        {
            return;
        }

        // A pack is claimable only when no wait remains and the response actually holds cards. For
        // example, NextRegPackTime 0 with an empty packCards goes to the timer branch.
        if (response.NextRegPackTime <= 0 && response.packCards.Sum > 0)
        {
            UpdateState(true);
            if (regPackPopup != null && openPopup)
            {
                regPackPopup.Open(response);
            }
        }
        else
        {
            SetTimer(response.RegTimer);
            // Stores the server timer on the shared boat state, so the next refresh's IsInit check
            // sees it.
            _State.EnterRaceData.CurrentBoatState.boatState.regPack.NextTimer = response.RegTimer;
        }
    }

    /// <summary>
    /// Raised by the popup with the chosen pack id.
    /// </summary>
    private void OnRegPackPicked(int packId)
    {
        Game.Instance.GameSparksManager.ChooseRegPacks((response) => OnRegPackChosen(response, packId),
            _State.EnterRaceData.RaceInfos.raceId, _State.EnterRaceData.RaceInfos.legNum, packId);
    }

    private void OnRegPackChosen(ResponseChooseRegPack response, int packId)
    {
        if (regPackPopup != null)
        {
            regPackPopup.Close();
        }

        SetTimer(response.RegTimer);
        if (_State != null && _State.EnterRaceData.CurrentBoatState != null)
        {
            Game.Instance.AnalyticsManager.GetRegularPack(packId, _State.EnterRaceData.CurrentBoatState.boatState.regPack.NextTimer.SecondsSinceEnd);
            // Replaces the whole deck with the server's list rather than adding to it.
            _State.EnterRaceData.CurrentBoatState.boatState.cardDeck = response.cards;
            _State.EnterRaceData.CurrentBoatState.boatState.regPack.NextTimer = response.RegTimer;
        }

        if (response.givenCards.Sum > 0)
        {
            Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupEarnedCards", response.givenCards);
        }
    }
}
