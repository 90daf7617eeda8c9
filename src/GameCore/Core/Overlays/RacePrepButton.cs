/*
 * Shows the race preparation button and an early-bird discount banner, driven by each boat state
 * refresh. While enabled it listens to boat state refreshes and localization reloads, and it stops
 * listening on disable. A refresh shows the button only for leg races whose boat state is at or
 * before preparation. It picks the button's text key and colors from whether the boat is waiting,
 * and it opens the modify-race popup once. It also shows the discount banner for legs with an
 * active early bird and hides it when that counter ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Orbox;

public class RacePrepButton : Singleton<RacePrepButton>
{
	[Header("Main")]
    [SerializeField]
    ButtonScaleOnMouse prepButton;
    [SerializeField]
    GameObject prepGameObject;
    [SerializeField]
    Bump prepBump;
    [SerializeField]
    GameObject helpLabel;
    [SerializeField]
    Text prepLabel;
    [SerializeField]
    Image prepBg;
    [SerializeField]
    Image prepIcon;

    [SerializeField]
    Color prepBgColorBefore;
    [SerializeField]
    Color prepBgColorAfter;
    [SerializeField]
    Color prepTextColorBefore;
    [SerializeField]
    Color prepTextColorAfter;

    [Header("EarlyBird")]
    [SerializeField]
    GameObject discountContainer;
    [SerializeField]
    ButtonScaleOnMouse earlyBirdButton;

    /// <summary>
    /// Last localization key chosen by OnBoatStateRefreshed; _OnLocalize reuses it when the
    /// language reloads.
    /// </summary>
    string tagLog;

    TimeCounter earlyBirdTimer;

    public bool IsDiscountActive { get { return discountContainer != null && discountContainer.activeInHierarchy; } }

    private StateInGame stateInGame;

    private StateInGame _State
    {
        get
        {
            // The in-game state is looked up only while none is cached; once found, it is kept
            // even after the FSM changes state.
            if (stateInGame == null)
            {
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
            }

            return stateInGame;
        }
    }

    protected override void OnAwake()
    {

    }

    private void OnEnable()
    {
        RefreshManager.OnBoatStateRefreshed += OnBoatStateRefreshed;
        Localizator.OnLocalizationLoaded += _OnLocalize;
        // The counter component is added on the first enable and reused afterwards.
        earlyBirdTimer = gameObject.GetOrAddComponent<TimeCounter>();

        if (earlyBirdButton != null)
            earlyBirdButton.AddClickListener(ShowDicountCreditPopup);
    }

    /// <summary>
    /// Static, so the modify-race popup opens on the first displayed refresh across all instances,
    /// until the flag is set back to true.
    /// </summary>
    public static bool openOneTime = true;

    public void OnBoatStateRefreshed(DataBoatState boatState)
    {
        if ((Game.Instance == null) || (Game.Instance.FSM == null) || (Game.Instance.FSM.CurrState == null))
            return;

        bool isRaceLeg = Game.Instance.FSM.CurrState.RaceInfos.raceType == RaceType.leg;
        bool display = boatState.state <= StateInRace.preparation && isRaceLeg;
        // Waiting with a full-option boat gives raceCustomBoat, waiting otherwise gives
        // raceModifyBoat, and any other state gives racePrepBoat. The key is set even when the
        // button stays hidden.
        tagLog = boatState.state == StateInRace.waiting ? boatState.IsFullOption() ? "vro.app.information.raceCustomBoat" : "vro.app.information.raceModifyBoat" : "vro.app.information.racePrepBoat";

        prepGameObject.SetActive(display);

        if (display)
        {
            // Waiting uses the after colors and hides the help label; earlier states use the
            // before colors and show it.
            if (boatState.state == StateInRace.waiting)
            {
                prepLabel.text = Game.Instance.Localizator.GetLoc(tagLog, string.Empty);
                helpLabel.SetActive(false);
                prepLabel.color = prepTextColorAfter;
                prepIcon.color = prepTextColorAfter;
                prepBg.color = prepBgColorAfter;
            }
            else
            {
                prepLabel.text = Game.Instance.Localizator.GetLoc(tagLog, string.Empty);
                helpLabel.SetActive(true);
                prepLabel.color = prepTextColorBefore;
                prepIcon.color = prepTextColorBefore;
                prepBg.color = prepBgColorBefore;
            }

            if (openOneTime)
            {
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupModifyRace");
                openOneTime = false;
            }
        }


        if (discountContainer != null)
        {
            //display only in leg (for now)
            if (boatState.IsEarlyBirdActive && isRaceLeg)
            {
                discountContainer.SetActive(true);

                if (earlyBirdTimer != null && boatState.earlyBirdTimer != null)
                {
                    // The counter runs until the boat state's early-bird timer ends, and that end
                    // hides the banner.
                    Timer countToFinish = boatState.earlyBirdTimer;

                    earlyBirdTimer.OnCounterUpdate += (long seconds) => 
                    {
                    };

                    earlyBirdTimer.OnCounterEnd += () =>
                    {
                        discountContainer.SetActive(false);
                    };

                    earlyBirdTimer.Go(countToFinish);
                }
            }
            else
            {
                discountContainer.SetActive(false);
            }
        }
    }

    public void RemoveEarlyBird()
    {
        if (discountContainer != null)
            discountContainer.SetActive(false);
    }

    private void _OnLocalize()
    {
        // Language reloads show the same key in upper case.
        prepLabel.text = Game.Instance.Localizator.GetLoc(tagLog, string.Empty).ToUpper();
    }

    private void ShowDicountCreditPopup()
    {
        Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupBuyFullpack");
    }

    private void OnDisable()
    {
        RefreshManager.OnBoatStateRefreshed -= OnBoatStateRefreshed;
        Localizator.OnLocalizationLoaded -= _OnLocalize;
    }
}
