/*
 * Drives one lobby tile for a race leg: it fills the title, image, rank, sponsor logo,
 * player-count sticker and the two bottom status labels from a RaceLegInfos, and wires the tile's
 * buttons. RefreshRace is the entry point; it stores the infos, loads images through coroutines,
 * and calls _SetBottomLabels, which picks the texts, panel colour and m_infoTarget from race type,
 * leg status and the player's state. _CheckProblemSecondary and _CheckArrivalSecondary fill the
 * secondary label for the racing and arrived cases. Click handlers later read the stored
 * m_raceInfos and m_infoTarget to launch the race or open a rankings or info popup. If RefreshRace
 * is called while the object is inactive, the refresh is deferred until OnEnable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A Unity component placed on each race tile; every serialized reference below is optional only
/// where the code tests it for null.
/// </summary>
public class RaceLauncherButton : MonoBehaviour
{
    [SerializeField]
    private Text m_RaceTitle;
    /// <summary>
    /// Cap on the displayed title length, ellipsis included; longer leg names are cut in
    /// RefreshRace.
    /// </summary>
    [SerializeField]
    [Range(0, 100)]
    private int m_RaceTitleMaxNumChars = 28;
    [SerializeField]
    private Text m_PlayerNumTitle;
    [SerializeField]
    private ButtonScaleOnMouse m_InfoButton;
    [SerializeField]
    private Text m_vsrRank;
    [SerializeField]
    private Text m_mainLabel;
    [SerializeField]
    private Text m_secondaryLabel;
    [SerializeField]
    private GameObject m_secondaryLabelContainer;

    [SerializeField]
    private ButtonScaleOnMouse m_button;
    [SerializeField]
    private Image m_Image;
    [SerializeField]
    private Image m_raceTop;
    [SerializeField]
    private Image m_raceBottom;
    [SerializeField]
    private Image m_problemIcon;
    [SerializeField]
    private Image m_brandingImage;

    [SerializeField]
    private GameObject m_sponsorGo;
    [SerializeField]
    private Image m_sponsorImage;

    /// <summary>
    /// Last infos passed to RefreshRace; every click handler reads this copy rather than taking a
    /// parameter.
    /// </summary>
    private RaceLegInfos m_raceInfos;
    /// <summary>
    /// Set when RefreshRace runs on an inactive object, so OnEnable replays the refresh with
    /// m_raceInfos.
    /// </summary>
    private bool shouldRefresh;

    /// <summary>
    /// Sprite the image had in Awake, put back when a download yields no texture and when the tile
    /// is disabled.
    /// </summary>
    private Sprite originalSprite;

    /// <summary>
    /// Invoked with m_raceInfos when the tile is clicked to enter a race; kept across refreshes
    /// that pass no callback.
    /// </summary>
    private Action<RaceLegInfos> m_raceLaunchCallback;

    /// <summary>
    /// Chosen by _SetBottomLabels for each refresh and read by _OnRaceInfoClicked to decide between
    /// launching the race and opening rankings.
    /// </summary>
    private InfoTarget m_infoTarget;

    // Pour sauvegarder l'état d'affichage de chaque problème dans la course
    // Pour éviter de redéclencher ce popup à chaque refresh
    public static Dictionary<string, ProblemDisplayedStatus> ProblemDisplayedStatuses = new Dictionary<string, ProblemDisplayedStatus>();

    [SerializeField]
    private Text[] m_bottomLabels;
    [SerializeField]
    private Text[] m_topLabels;

    /// <summary>
    /// Panel colours chosen by _SetBottomLabels and the two check helpers: default for neutral
    /// states, problem while aground or on the wrong sail, action when the player has something to
    /// do, finished once the leg is over for them.
    /// </summary>
    public Color defaultPanelColor = new Color(47 / 255f, 69 / 255f, 90 / 255f, 100 / 255f);
    public Color legColorProblem = new Color(228 / 255f, 0 / 255f, 0 / 255f, 255 / 255f);
    public Color legColorAction = new Color(0 / 255f, 185 / 255f, 0 / 255f, 255 / 255f);
    public Color legColorFinished = new Color(120 / 255f, 120 / 255f, 120 / 255f, 255 / 255f);
    public Color legColorTopPanel = new Color(47 / 255f, 69 / 255f, 90 / 255f, 100 / 255f);

    /// <summary>
    /// Where the info button leads. None, set at the start of each label pass, makes a click do
    /// nothing when no branch picks a target.
    /// </summary>
    public enum InfoTarget
    {
        None = 0,
        Race,
        Rankings,
    }

    // Sticker with player infos
    [SerializeField]
    private ButtonScaleOnMouse m_buttonInfos;
    /// <summary>
    /// Player-count details fetched during RefreshRace; null when no PlayerManager exists or it has
    /// no details for this race and leg, which also disables the sticker button.
    /// </summary>
    private RaceLegInfosDetails? m_infosDetailsNullable;

    /// <summary>
    /// True only for a leg with positive race id and leg number that has not ended and where the
    /// player's state is ordered before arrived; this relies on the StateInRace enum order.
    /// </summary>
    public bool CanShowTutorial
    {
        get
        {
            if (m_raceInfos.raceId <= 0 || m_raceInfos.legNum <= 0) return false;
            if (m_raceInfos.status == LegStatus.ended) return false;
            if (m_raceInfos.state >= StateInRace.arrived) return false;
            return true;
        }
    }

    public bool ButtonEnabled
    {
        // Reads only the main button; the setter also drives the info button so both stay in step.
        get { return m_button != null ? m_button.IsEnabled : false; }
        set
        {
            if (m_button != null) m_button.IsEnabled = value;
            if (m_InfoButton != null) m_InfoButton.IsEnabled = value;
        }
    }

    /// <summary>
    /// Caches the starting sprite before any download can replace it, so later restores go back to
    /// the prefab's sprite.
    /// </summary>
    private void Awake()
    {
        // Removing before adding keeps exactly one listener even though OnEnable repeats the same
        // pair right after Awake.
        m_buttonInfos.RemoveAllClickListeners();
        m_buttonInfos.AddClickListener(_OnBtnInfosClicked);

        if (m_Image != null)
        {
            originalSprite = m_Image.sprite;
        }
    }

    private void OnEnable()
    {
        // OnDisable removes this listener, so it must be re-added on every enable; the removal
        // guards against a duplicate on the first enable after Awake.
        m_buttonInfos.RemoveAllClickListeners();
        m_buttonInfos.AddClickListener(_OnBtnInfosClicked);
        // Replays a refresh that arrived while the object was inactive, using the stored infos and
        // the callback already kept.
        if (shouldRefresh) RefreshRace(m_raceInfos);
    }

    /// <summary>
    /// Stores the infos and, when active, rebuilds every visual part of the tile. A null callback
    /// keeps the previous one, which is how the deferred refresh from OnEnable reuses it.
    /// </summary>
    public void RefreshRace(RaceLegInfos raceInfos, Action<RaceLegInfos> raceLaunchCallback = null)
    {
        if (raceLaunchCallback != null)
        {
            m_raceLaunchCallback = raceLaunchCallback;
        }

        m_raceInfos = raceInfos;

        // Unity cannot start coroutines on an inactive GameObject, and the image loads below use
        // StartCoroutine, so the work waits for OnEnable.
        if (!this.gameObject.activeInHierarchy)
        {
            shouldRefresh = true;
            return;
        }

        if (m_RaceTitle != null)
        {
            // Example with the default cap of 28: a 30-character name keeps its first 25
            // characters plus "...", giving 28; names of 28 or fewer are shown whole.
            if (raceInfos.legName != null && raceInfos.legName.Length > m_RaceTitleMaxNumChars)
            {
                m_RaceTitle.text = string.Format("{0}...", raceInfos.legName.Substring(0, m_RaceTitleMaxNumChars - 3));
            }
            else
            {
                m_RaceTitle.text = raceInfos.legName;
            }
        }

        if (m_Image != null)
        {
            // The stored value is the LastUpdateTS saved by the previous refresh of this race; a
            // missing or unparsable value counts as 0.
            string lastUpdate = PlayerPrefs.GetString(m_raceInfos.LastUpdateTSPlayerPrefKey, null);
            long ts;
            if (string.IsNullOrEmpty(lastUpdate) || !long.TryParse(lastUpdate, out ts))
            {
                ts = 0;
            }
            bool shouldForceDl = ts < m_raceInfos.LastUpdateTS;

            // The query parameter carries the previously stored string, not the new timestamp, so
            // the URL only changes after the stored value has been overwritten by an earlier
            // refresh.
            StartCoroutine(ImageUtils.LoadImage(string.Format("{0}?t={1}", raceInfos.RaceImageUrl, lastUpdate), (texture) =>
            {
                ImageUtils.SetTextureToImage(texture, m_Image, false, false, 100, true, false);
                // A null texture makes OnImageRetrieved put back the original sprite.
                OnImageRetrieved(texture);
            }, true, true, false, shouldForceDl));

            // Written right away, before the download completes, so the next refresh compares
            // against this leg's current timestamp.
            PlayerPrefs.SetString(m_raceInfos.LastUpdateTSPlayerPrefKey, m_raceInfos.LastUpdateTS.ToString());
            PlayerPrefs.Save();
        }

        if (m_InfoButton != null)
        {
            // Listeners are cleared before adding because RefreshRace can run many times on the
            // same tile.
            m_InfoButton.RemoveAllClickListeners();
            m_InfoButton.AddClickListener(_OnRaceInfoClicked);
        }

        if (m_button != null)
        {
            m_button.RemoveAllClickListeners();
            m_button.AddClickListener(_OnRaceLaunchClicked);
        }

        if (m_vsrRank != null)
        {
            m_vsrRank.text = raceInfos.vsrRank > 0 ? raceInfos.vsrRank.ToString() : "-";
        }

        // The top panel colour is reset on every refresh; only the bottom panel varies with state.
        m_raceTop.color = legColorTopPanel;

        // Runs before the sponsor load so its centred alignment is in place when the sponsor
        // callback later switches both labels to left.
        _SetBottomLabels(raceInfos);

        // The sponsor area stays hidden unless a branded race's logo actually downloads.
        m_sponsorGo.SetActive(false);
        if (raceInfos.raceBranding)
        {
            m_sponsorImage.enabled = false;
            string sponsorZoneLobbyUrl = raceInfos.GetRaceSponsorImageUrl(Enum.GetName(typeof(SponsorUrlType), SponsorUrlType._zoneLobby));
            if (!string.IsNullOrEmpty(sponsorZoneLobbyUrl))
            {
                StartCoroutine(ImageUtils.LoadImage(sponsorZoneLobbyUrl, (texture) =>
                {
                    if (texture != null)
                    {
                        m_sponsorImage.enabled = true;
                        // Shown only once a texture exists; a failed load leaves the sponsor
                        // hidden and the labels centred.
                        ImageUtils.SetTextureToImage(texture, m_sponsorImage, false, false, 100, true, false);

                        
                        m_sponsorImage.preserveAspect = true;
                       
                        // Labels move left to make room for the logo next to them.
                        m_mainLabel.alignment = TextAnchor.MiddleLeft;
                        m_secondaryLabel.alignment = TextAnchor.MiddleLeft;

                        
                        m_sponsorGo.SetActive(true);
                        // Rebuilds the row's horizontal layout now that the sponsor object is
                        // active.
                        m_sponsorGo.transform.parent.GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();
                    }
                }, true, true, false, false));
            }
        }

        // Lays out the row for the hidden-sponsor state at once; assumes the sponsor object's
        // parent has a HorizontalLayoutGroup.
        m_sponsorGo.transform.parent.GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();

        // Sticker with player infos
        Game game = Game.Instance;
        // Any missing link in Game, PlayerManager or details leaves m_infosDetailsNullable null
        // and disables the sticker button.
        PlayerManager playerManager = game != null ? game.PlayerManager : null;
        m_infosDetailsNullable = playerManager != null ? playerManager.GetRaceLegInfoDetails(raceInfos.raceId, raceInfos.legNum) : null;
        m_buttonInfos.IsEnabled = m_infosDetailsNullable != null;

        // Sticker with player infos
        if (m_infosDetailsNullable != null && m_infosDetailsNullable.Value.TotalNumSkippers > 0)
        {
            Localizator localizator = game != null ? game.Localizator : null;
            // Uses the localized skipper-count template when a Localizator exists, otherwise the
            // same English fallback, with the count formatted by VRStringUtils.FloatToString.
            m_PlayerNumTitle.text = localizator != null ? string.Format(localizator.GetLoc("vro.app.general.skippersNb", "{0} skippers"), VRStringUtils.FloatToString(m_infosDetailsNullable.Value.TotalNumSkippers, 0u, 1u, false, true, false)) : string.Format("{0} skippers", VRStringUtils.FloatToString(m_infosDetailsNullable.Value.TotalNumSkippers, 0u, 1u, false, true, false));
            // When either text carries an AlphaUIElementBackAndForth, its Init is called after the
            // texts are set.
            if (m_PlayerNumTitle.GetComponent<AlphaUIElementBackAndForth>())
            {
                m_PlayerNumTitle.GetComponent<AlphaUIElementBackAndForth>().Init();
            }
            if (m_RaceTitle.GetComponent<AlphaUIElementBackAndForth>())
            {
                m_RaceTitle.GetComponent<AlphaUIElementBackAndForth>().Init();
            }
        }
    }

    /// <summary>
    /// Fills the main and secondary bottom labels, the bottom panel colour, the problem icon and
    /// m_infoTarget. Branches go race type, then leg status, then player state; each finished
    /// branch returns, and a state no branch handles leaves the target at None.
    /// </summary>
    private void _SetBottomLabels(RaceLegInfos raceInfos)
    {
        // Reset first so a branch that sets nothing leaves blank labels rather than the previous
        // refresh's text.
        m_mainLabel.text = null;
        m_secondaryLabel.text = null;
        m_secondaryLabelContainer.SetActive(false);
        m_infoTarget = InfoTarget.None;

        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;
        // Without a Localizator the labels stay blank and the info click does nothing; the icon,
        // alignment and colour resets below are skipped too.
        if (localizator == null)
        {
            return;
        }

        long startDateTS = raceInfos.StartDateTS;
        // Both come from the same clock source, so remainingTime below is start minus server now.
        long nowTS = TimeUtils.UnixTimeStampNowServer;

        m_problemIcon.gameObject.SetActive(false);

        // Centred by default; the problem helper and the sponsor callback may switch to left.
        m_mainLabel.alignment = TextAnchor.MiddleCenter;
        m_secondaryLabel.alignment = TextAnchor.MiddleCenter;

        m_raceBottom.color = defaultPanelColor;

        ReducedModeManager manager = game != null ? game.ReducedModeManager : null;
        // Reduced mode hides the secondary label and keeps the default panel colour in most
        // branches below.
        bool isReducedMode = manager != null ? manager.CurrentMode == ReducedModeManager.Mode.Reduced : false;

        if (raceInfos.raceType == RaceType.classic)
        {
            // CLASSIC
            if (raceInfos.status == LegStatus.ended)
            {
                // ENDED
                m_mainLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoFinished", "Race over");
                // Relies on StateInRace order: none and subscribed mean the player never raced,
                // anything before arrived means they did not finish, the rest is arrived or
                // disqualified.
                if (raceInfos.state <= StateInRace.subscribed)
                {
                    // DID NOT PARTICIPATE

                    if (isReducedMode)
                    {
                        m_secondaryLabelContainer.SetActive(false);
                    }
                    else
                    {
                        m_raceBottom.color = legColorFinished;
                        m_secondaryLabelContainer.SetActive(true);
                    }

                    m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceDidNotParticipate", "You didn't participate");
                    // Finished legs point the info button at rankings rather than launching.
                    m_infoTarget = InfoTarget.Rankings;
                    return;
                }
                else if (raceInfos.state < StateInRace.arrived)
                {
                    // DID NOT FINISH

                    if (isReducedMode)
                    {
                        m_secondaryLabelContainer.SetActive(false);
                    }
                    else
                    {
                        m_raceBottom.color = legColorFinished;
                        m_secondaryLabelContainer.SetActive(true);
                    }

                    m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDidNotFinished", "You didn't cross the finish line");
                    m_infoTarget = InfoTarget.Rankings;
                    return;
                }
                else
                {
                    // ARRIVED
                    if (raceInfos.state == StateInRace.arrived && _CheckArrivalSecondary(raceInfos, localizator, isReducedMode))
                    {
                        return;
                    }
                    else if (raceInfos.state == StateInRace.dsq)
                    {
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorFinished;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDisqualified", "Disqualified");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                }
            }
            else
            {
                // Positive while the start is ahead; negative once it has passed.
                long remainingTime = startDateTS - nowTS;

                if (raceInfos.status == LegStatus.registering)
                {
                    // REGISTERING
                    bool imminentStart = remainingTime <= 60;
                    if (imminentStart)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoImminentStart", "Imminent Start");
                    }
                    else
                    {
                        m_mainLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceInfoStartDate", "Start in {0}"), VRStringUtils.FormatDurationNoSeconds(remainingTime, localizator, false));
                    }

                    if (raceInfos.state == StateInRace.none)
                    {
                        // NOT SUBSCRIBED
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoNotSubscribed", "Subscribe!");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.subscribed)
                    {
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.racePrepBoat", "Prepare your boat");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.waiting)
                    {
                        // Waiting keeps the default panel colour, unlike none and subscribed,
                        // which use the action colour.
                        m_secondaryLabelContainer.SetActive(!isReducedMode);
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoSubscribed", "You are in the port");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                }
                else if (raceInfos.status == LegStatus.started)
                {
                    if (raceInfos.state == StateInRace.none)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoRunning", "Race currently running");
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoNotSubscribed", "Subscribe!");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.subscribed)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoRunning", "Race currently running");

                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.racePrepBoat", "Prepare your boat");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.waiting)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoRunning", "Race currently running");

                        m_secondaryLabelContainer.SetActive(!isReducedMode);
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoSubscribed", "You are in the port");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.racing)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoRacing", "In race");

                        // A true result means the helper already filled the secondary label for a
                        // problem not yet shown.
                        if (_CheckProblemSecondary(raceInfos, localizator, isReducedMode))
                        {
                            m_infoTarget = InfoTarget.Race;
                            return;
                        }
                        else
                        {
                            m_secondaryLabelContainer.SetActive(!isReducedMode);
                            // A non-positive rank means no ranking yet, so the port message is
                            // shown instead.
                            if (raceInfos.rank > 0)
                            {
                                m_secondaryLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceInfoRankingCurrent", "Ranking : {0}"), VRStringUtils.FormatRank(raceInfos.rank, localizator, null, null, null, false));
                            }
                            else
                            {
                                m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoSubscribed", "You are in the port");
                            }
                            m_infoTarget = InfoTarget.Rankings;
                            return;
                        }
                    }
                    else if (raceInfos.state == StateInRace.arrived)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoArrived", "You finished");

                        // When the helper returns false the main label keeps "You finished" and
                        // the target stays Rankings as the helper set it.
                        if (_CheckArrivalSecondary(raceInfos, localizator, isReducedMode))
                        {
                            // Info an fonction du retour de _CheckArrivalSecondary
                            return;
                        }
                    }
                    else if (raceInfos.state == StateInRace.dsq)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoFinished", "Race over");

                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorFinished;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDisqualified", "Disqualified");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                }
                else
                {
                    // ANIMATING/READY TO PLAY/...
                    m_infoTarget = InfoTarget.Race;
                    return;
                }
            }
        }
        else if (raceInfos.raceType == RaceType.record)
        {
            if (raceInfos.status == LegStatus.ended)
            {
                m_mainLabel.text = localizator.GetLoc("vro.app.information.RecordEventFinished", "Event over");

                // A pending payment is checked before the player's state, so it wins even for a
                // player who did not finish.
                if (raceInfos.hasPendingPayment)
                {
                    if (isReducedMode)
                    {
                        m_raceBottom.color = defaultPanelColor;
                        m_secondaryLabelContainer.SetActive(false);
                    }
                    else
                    {
                        m_raceBottom.color = legColorAction;
                        m_secondaryLabelContainer.SetActive(true);
                    }
                    m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceInfoArrivalRewards", "Get you rewards");
                    m_infoTarget = InfoTarget.Race;
                    return;
                }
                else if (raceInfos.state <= StateInRace.subscribed)
                {
                    // DID NOT PARTICIPATE
                    if (isReducedMode)
                    {
                        m_secondaryLabelContainer.SetActive(false);
                    }
                    else
                    {
                        m_raceBottom.color = legColorFinished;
                        m_secondaryLabelContainer.SetActive(true);
                    }
                    m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceDidNotParticipate", "You didn't participate");
                    m_infoTarget = InfoTarget.Rankings;
                    return;
                }
                else if (raceInfos.state < StateInRace.arrived && ((raceInfos.record == null) || (raceInfos.record.attemptCounter <= 0)))
                {
                    // DID NOT FINISH
                    if (isReducedMode)
                    {
                        m_secondaryLabelContainer.SetActive(false);
                    }
                    else
                    {
                        m_raceBottom.color = legColorFinished;
                        m_secondaryLabelContainer.SetActive(true);
                    }
                    m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDidNotFinished", "You didn't cross the finish line");
                    m_infoTarget = InfoTarget.Rankings;
                    return;
                }
                else
                {
                    // Reached by an arrival, by any attempt count above zero, or by disqualified
                    // with no attempts; the ranking case is tested first, so a disqualified player
                    // with attempts gets the ranking display.
                    if (raceInfos.state == StateInRace.arrived || ((raceInfos.record != null) && (raceInfos.record.attemptCounter > 0)))
                    {
                        m_infoTarget = InfoTarget.Rankings;
                        if (isReducedMode)
                        {
                            m_raceBottom.color = defaultPanelColor;
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorFinished;
                            if (raceInfos.rank > 0)
                            {
                                // Inside the non-reduced branch this always activates the
                                // container.
                                m_secondaryLabelContainer.SetActive(!isReducedMode);
                                m_secondaryLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceInfoRankingFinal", "Final ranking : {0}"), VRStringUtils.FormatRank(raceInfos.rank, localizator, null, null, null, false));
                            }
                            else
                            {
                                m_secondaryLabelContainer.SetActive(false);
                            }
                        }
                    }
                    else if (raceInfos.state == StateInRace.dsq)
                    {
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorFinished;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDisqualified", "Disqualified");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                }
            }
            else
            {
                long remainingTime = startDateTS - nowTS;
                if (raceInfos.status == LegStatus.registering)
                {
                    // REGISTER REQUIRED BUT NOT...
                    m_infoTarget = InfoTarget.Race;

                    bool imminentStart = remainingTime <= 60;
                    if (imminentStart)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoImminentStart", "Imminent Start");
                    }
                    else
                    {
                        m_mainLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceInfoStartDate", "Start in {0}"), VRStringUtils.FormatDurationNoSeconds(remainingTime, localizator, false));
                    }

                    if (raceInfos.state == StateInRace.none)
                    {
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoNotSubscribed", "Subscribe!");
                        return;
                    }
                    else if (raceInfos.state == StateInRace.subscribed)
                    {
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.racePrepBoat", "Prepare your boat");
                        return;
                    }
                    else if (raceInfos.state == StateInRace.waiting)
                    {
                        // Unlike the classic waiting case, a record in registering uses the action
                        // colour here.
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoSubscribed", "You are in the port");
                        return;
                    }
                }
                else if (raceInfos.status == LegStatus.started)
                {
                    // RUNNING
                    if (raceInfos.state == StateInRace.none)
                    {
                        // Shown without a secondary label and with the action colour even in
                        // reduced mode.
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceRecordInfoNotSubscribed", "Try the record!");
                        m_secondaryLabelContainer.SetActive(false);
                        m_raceBottom.color = legColorAction;
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.waiting && ((raceInfos.record == null) || (raceInfos.record.attemptCounter <= 0)))
                    {
                        // SUBSCRIBED BUT NOT RACING
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceRecordInfoSubscribedNotStarted", "Start your record attempt!");

                        m_secondaryLabelContainer.SetActive(false);
                        m_raceBottom.color = legColorAction;
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.subscribed)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceRecordInfoNotSubscribed", "Try the record!");
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorAction;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.racePrepBoat", "Prepare your boat");
                        m_infoTarget = InfoTarget.Race;
                        return;
                    }
                    else if (raceInfos.state == StateInRace.racing)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceInfoRacing", "In race");

                        if (_CheckProblemSecondary(raceInfos, localizator, isReducedMode))
                        {
                            m_infoTarget = InfoTarget.Race;
                            return;
                        }
                        else
                        {
                            m_secondaryLabelContainer.SetActive(!isReducedMode);

                            // The secondary label shows the last ranking gate: with a gate number
                            // above zero, "name : rank"; with only a name, just the name; with no
                            // name, it is hidden.
                            if (raceInfos.record != null && !string.IsNullOrEmpty(raceInfos.record.lastRankingGateName))
                            {
                                if (raceInfos.record.lastRankingGate > 0)
                                {
                                    m_secondaryLabel.text = string.Format("{0} : {1}", raceInfos.record.lastRankingGateName, VRStringUtils.FormatRank(raceInfos.rank, localizator, null, null, null, false));
                                }
                                else
                                {
                                    m_secondaryLabel.text = raceInfos.record.lastRankingGateName;
                                }
                            }
                            else
                            {
                                m_secondaryLabelContainer.SetActive(false);
                            }

                            m_infoTarget = InfoTarget.Race;
                            return;
                        }
                    }
                    else if (raceInfos.state == StateInRace.arrived || (raceInfos.state == StateInRace.waiting && ((raceInfos.record != null) && (raceInfos.record.attemptCounter > 0))))
                    {
                        // ARRIVED RECORD
                        if (isReducedMode || (raceInfos.rank <= 0))
                        {
                            m_secondaryLabelContainer.SetActive(false);
                            m_mainLabel.text = localizator.GetLoc("vro.app.information.raceRecordInfoFinishedOnce", "Try a new attempt!");
                            m_infoTarget = InfoTarget.Race;
                            return;
                        }
                        else
                        {
                            if (isReducedMode)
                            {
                                m_secondaryLabelContainer.SetActive(false);
                            }
                            else
                            {
                                m_raceBottom.color = legColorAction;
                                m_secondaryLabelContainer.SetActive(true);
                            }

                            // The best ranking takes the main label and the new-attempt prompt
                            // moves to the secondary label.
                            m_mainLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceRecordInfoRankingCurrent", "Best ranking : {0}"), VRStringUtils.FormatRank(raceInfos.rank, localizator, null, null, null, false));
                            m_secondaryLabelContainer.SetActive(!isReducedMode);
                            m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceRecordInfoFinishedOnce", "Try a new attempt!");
                            m_infoTarget = InfoTarget.Race;
                            return;
                        }
                    }
                    else if (raceInfos.state == StateInRace.dsq)
                    {
                        m_mainLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoFinished", "Race over");
                        if (isReducedMode)
                        {
                            m_secondaryLabelContainer.SetActive(false);
                        }
                        else
                        {
                            m_raceBottom.color = legColorFinished;
                            m_secondaryLabelContainer.SetActive(true);
                        }
                        m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceByLegInfoDisqualified", "Disqualified");
                        m_infoTarget = InfoTarget.Race;
                    }
                    // States not matched above in a started record leave the target at None.
                    return;
                }
                else
                {
                    // ANIMATING/READY TO PLAY/...
                    m_infoTarget = InfoTarget.Race;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when it has written a problem message into the secondary label, so the caller
    /// stops. Aground is checked before bad sail, and a problem already marked displayed in the
    /// shared dictionary is skipped. The PlayerManager flags for a shown problem, or for both
    /// problems when none is shown, are cleared.
    /// </summary>
    private bool _CheckProblemSecondary(RaceLegInfos raceInfos, Localizator localizator, bool isReducedMode)
    {
        if (raceInfos.state != StateInRace.racing)
        {
            return false;
        }

        // Key format is "raceId_legNum", for example race 12 leg 3 gives "12_3".
        string problemKey = string.Format("{0}_{1}", raceInfos.raceId, raceInfos.legNum);
        ProblemDisplayedStatus problemDisplayed = new ProblemDisplayedStatus() { AgroundDisplayed = false, BadSailDisplayed = false };
        // On a miss TryGetValue sets problemDisplayed to the type's default, replacing the
        // initializer. On a hit the entry is removed, so a stored status applies to one check
        // only.
        if (ProblemDisplayedStatuses.TryGetValue(problemKey, out problemDisplayed))
        {
            ProblemDisplayedStatuses.Remove(problemKey);
        }

        Game game = Game.Instance;
        PlayerManager playerManager = game != null ? game.PlayerManager : null;

        // Example: stored AgroundDisplayed true and problem aground skips this branch; as the
        // problem is not badSail either, both flags are cleared and false is returned.
        if (!problemDisplayed.AgroundDisplayed && raceInfos.problem == RaceProblem.aground)
        {
            if (isReducedMode)
            {
                m_raceBottom.color = defaultPanelColor;
                m_secondaryLabelContainer.SetActive(false);
                m_problemIcon.gameObject.SetActive(false);
            }
            else
            {
                m_raceBottom.color = legColorProblem;
                m_secondaryLabelContainer.SetActive(true);
                m_problemIcon.gameObject.SetActive(true);
            }

            // Left alignment leaves room for the problem icon shown beside the label.
            m_secondaryLabel.alignment = TextAnchor.MiddleLeft;
            m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceInfoProblemAground", "You are aground!");
            if (playerManager != null)
            {
                playerManager.RemoveAllProblemFlags(RaceProblem.aground);
            }
            // Returns true in reduced mode too, although the label is hidden, so the caller does
            // not overwrite it.
            return true;
        }
        else if (!problemDisplayed.BadSailDisplayed && raceInfos.problem == RaceProblem.badSail)
        {
            if (isReducedMode)
            {
                m_raceBottom.color = defaultPanelColor;
                m_secondaryLabelContainer.SetActive(false);
                m_problemIcon.gameObject.SetActive(false);
            }
            else
            {
                m_raceBottom.color = legColorProblem;
                m_secondaryLabelContainer.SetActive(true);
                m_problemIcon.gameObject.SetActive(true);
            }

            m_secondaryLabel.alignment = TextAnchor.MiddleLeft;
            m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceInfoProblemBadSail", "You are using the wrong sail!");
            if (playerManager != null)
            {
                playerManager.RemoveAllProblemFlags(RaceProblem.badSail);
            }
            return true;
        }

        // Clear both flags, even if not displayed
        if (playerManager != null)
        {
            playerManager.RemoveAllProblemFlags(RaceProblem.aground, RaceProblem.badSail);
        }
        return false;
    }

    /// <summary>
    /// Handles the secondary label for an arrived player only. A pending payment takes priority and
    /// targets the race. Otherwise the target becomes Rankings and the final rank is shown when
    /// positive. It returns false only when there is no rank to show, letting the caller fall
    /// through.
    /// </summary>
    private bool _CheckArrivalSecondary(RaceLegInfos raceInfos, Localizator localizator, bool isReducedMode)
    {
        if (raceInfos.state != StateInRace.arrived)
        {
            return false;
        }

        // Rewards to collect point the info button at the race, not at rankings.
        if (raceInfos.hasPendingPayment)
        {
            if (isReducedMode)
            {
                m_raceBottom.color = defaultPanelColor;
                m_secondaryLabelContainer.SetActive(false);
            }
            else
            {
                m_raceBottom.color = legColorAction;
                m_secondaryLabelContainer.SetActive(true);
            }
            m_secondaryLabel.text = localizator.GetLoc("vro.app.information.raceInfoArrivalRewards", "Get you rewards");
            m_infoTarget = InfoTarget.Race;
            return true;
        }

        m_infoTarget = InfoTarget.Rankings;
        if (isReducedMode)
        {
            m_raceBottom.color = defaultPanelColor;
            m_secondaryLabelContainer.SetActive(false);
            // Reduced mode counts as handled even though nothing is shown.
            return true;
        }

        m_raceBottom.color = legColorFinished;
        if (raceInfos.rank > 0)
        {
            m_secondaryLabelContainer.SetActive(true);
            m_secondaryLabelContainer.SetActive(!isReducedMode);
            m_secondaryLabel.text = string.Format(localizator.GetLoc("vro.app.information.raceInfoRankingFinal", "Final ranking : {0}"), VRStringUtils.FormatRank(raceInfos.rank, localizator, null, null, null, false));
            return true;
        }

        // Arrived with no positive rank: the label is hidden, the finished colour stays, and the
        // caller decides what follows.
        m_secondaryLabelContainer.SetActive(false);
        return false;
    }

    /// <summary>
    /// The parameter defaults to null so OnDisable can call it to restore the original sprite; a
    /// real texture leaves the image as set by the loader.
    /// </summary>
    private void OnImageRetrieved(Texture2D sourceTex = null)
    {
        if (sourceTex == null)
        {
            m_Image.sprite = originalSprite;
        }
    }

    private void _OnRaceInfoClicked()
    {
        // Guards against a tile that was never refreshed or holds an invalid race id.
        if (m_raceInfos.raceId <= 0)
        {
            Debug.LogWarningFormat(this, "[_OnRaceInfoClicked] Race id {0} is invalid".ColorTo("ffce00ff"), m_raceInfos.raceId);
            return;
        }

        // With InfoTarget.None, neither branch runs and the click is ignored.
        if (m_infoTarget == InfoTarget.Race)
        {
            _OnRaceLaunchClicked();
        }
        else if(m_infoTarget == InfoTarget.Rankings)
        {
            _OnRankingClicked();
        }
    }

    /// <summary>
    /// Launches the race through the stored callback, except for an ended leg the player never
    /// joined, which goes to rankings.
    /// </summary>
    private void _OnRaceLaunchClicked()
    {
        // The comparison with 0 is on the StateInRace enum value, so it matches only states whose
        // underlying value is 0 or below.
        if (m_raceInfos.status == LegStatus.ended && m_raceInfos.state <= 0)
        {
            _OnRankingClicked();
            return;
        }

        // Without a callback from any earlier RefreshRace, only a warning is logged.
        if (m_raceLaunchCallback != null)
        {
            Debug.LogFormat("[_OnRaceLaunchClicked] Entering race {0}/{1}".ColorTo("7a92ffff"), m_raceInfos.raceId.ToString().ColorTo("08ea00ff"), m_raceInfos.legNum.ToString().ColorTo("08ea00ff"));
            m_raceLaunchCallback.Invoke(m_raceInfos);
        }
        else
        {
            Debug.LogWarning("[_OnRaceLaunchClicked] No race launch callback set".ColorTo("ffce00ff"), this);
        }
    }

    /// <summary>
    /// Opens the rankings popup for the stored race; in reduced mode the ReducedModeManager info
    /// popup is shown instead.
    /// </summary>
    private void _OnRankingClicked()
    {
        Game game = Game.Instance;
        ReducedModeManager manager = game != null ? game.ReducedModeManager : null;
        if (manager != null && manager.CurrentMode == ReducedModeManager.Mode.Reduced)
        {
            manager.ShowInfoPopup();
            return;
        }

        if (m_raceInfos.raceId > 0)
        {
            string popupTag = "PopupRanking";
            // Record races open the popup tagged "PopupRankingRecords", others "PopupRanking".
            if (m_raceInfos.raceType == RaceType.record)
            {
                popupTag += "Records";
            }
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(popupTag, m_raceInfos, 0f, false);
        }
    }

    /// <summary>
    /// Opens the race info popup with the details captured at the last refresh; does nothing
    /// without a popup manager or details.
    /// </summary>
    private void _OnBtnInfosClicked()
    {
        LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;

        if (popupManager == null) return;

        if (m_infosDetailsNullable != null)
        {
            popupManager.OpenPopupByTag("PopupRaceInfos", m_infosDetailsNullable.Value, 0f, false);
        }
    }

    /// <summary>
    /// Puts back the original sprite and drops the sticker listener; OnEnable adds the listener
    /// again.
    /// </summary>
    private void OnDisable()
    {
        OnImageRetrieved();
        m_buttonInfos.RemoveAllClickListeners();
    }
}
