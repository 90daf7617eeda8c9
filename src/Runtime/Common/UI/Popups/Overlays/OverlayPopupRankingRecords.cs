/*
 * Drives a popup that shows ranking records for one race leg. On setup it waits for the followee
 * list and, for registered players, their user infos. It then wires the record filter, the
 * navigation toggles and a current/final slider to the leg passed as data. _OnFilterChange is
 * registered as the filter's change callback and is also called at the end of setup. It clears
 * rows and labels, lets _CheckAccess choose which panel to show, and, when allowed, requests a
 * leaderboard whose response _OnGetLeaderboard turns into rows before calling _OnRefreshDone,
 * which sets the flag that _Setup's last wait needs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Overlay popup logic class for the ranking records display, PLEASE DO NOT CHANGE RENAME STUFF
/// </summary>
public class OverlayPopupRankingRecords : OverlayPopupBase
{
	 /// <summary>
	 /// Navigation toggles are set up with the same filter instance as m_filter, so both read one
	 /// shared filter state.
	 /// </summary>
	 [Header("Navigation")]
    [SerializeField] private RecordToggles m_toggles = new RecordToggles();

    //--------------------------------------------------------------------------

    [Header("Filters")]
    [SerializeField] private RecordFilter m_filter = new RecordFilter();

    //--------------------------------------------------------------------------

    [SerializeField] private ToggleSlider m_slider    = null;
    /// <summary>
    /// Slides the whole ranking block between m_centerPosition and m_sidePosition when a row is
    /// selected or deselected.
    /// </summary>
    [SerializeField] private MoveUIElementTo m_moveAnim    = null; // Toggle my ranking at side/center
    /// <summary>
    /// Forced to value 1 on every filter change, so each new ranking starts from the same scroll
    /// position.
    /// </summary>
    [SerializeField] private ScrollBehavior m_scroll        = null;

    [Header("Panels")]
    [SerializeField] private GameObject m_panelRegistered   = null; // Activate when the user see his empty ranking
    [SerializeField] private GameObject m_panelUnregistered = null; // Activate when the user see hs empty registered/Unregistered ranking
    [SerializeField] private GameObject m_panelWaiting      = null; // Activate when the is no ranking OR when ranking canot be display

    [Header("Rows")]
    [SerializeField] private Transform m_contentRoot    = null;
    /// <summary>
    /// The player's own row, filled from RankingHelper.myProcessedRanking and hidden when that line
    /// is null or IsNull.
    /// </summary>
    [SerializeField] private RankingRow m_myRow         = null;
    /// <summary>
    /// Shows a fallback message in place of m_myRow when the player's own ranking is unavailable.
    /// </summary>
    [SerializeField] private Text m_myRowEmpty          = null;

    [Header("Labels")]
    [SerializeField] private Text m_waitingLabel                = null;
    [SerializeField] private Text m_raceLabel                   = null;
    [SerializeField] private Text m_rankingTitle                = null;
    [SerializeField] private Text m_unitsLabel                  = null;
    /// <summary>
    /// The parent object of this label is shown or hidden as a group, together with the title label
    /// below.
    /// </summary>
    [SerializeField] private Text m_attemptCurrentOrLastTimeLabel   = null;
    [SerializeField] private Text m_attemptCurrentOrLastTitleLabel  = null;

    [Header("Misc references")]
    [SerializeField] private OverlayPopupSocial m_popupSocial                   = null;
    [SerializeField] private PlayerInfosPopupManager m_playerInfosPopupPrefab   = null;
    [SerializeField] private Image m_flagImage                                  = null;

    /// <summary>
    /// Race leg received as setup data; most methods read it without a null check, so they assume
    /// _Setup has already run.
    /// </summary>
    private RaceLegInfos m_raceInfos                    = null;
    /// <summary>
    /// Created once in Awake and reused for every row click; several methods close it, and the
    /// button lock coroutine polls its IsProcessing flag.
    /// </summary>
    private PlayerInfosPopupManager m_playerInfosPopup  = null;
    /// <summary>
    /// Row currently drawn as clicked; cleared visually when the panel slides back to center.
    /// </summary>
    private RankingRow m_selectedRankingRow             = null;

    /// <summary>
    /// Set only by _OnRefreshDone while the popup is open; _Setup's final WaitUntil blocks on it,
    /// and _Reset clears it.
    /// </summary>
    private bool m_isSetup = false;

    /// <summary>
    /// Side offset of 145 on x, used when a row is selected so the player info popup has room.
    /// </summary>
    private readonly Vector2 m_sidePosition      = new Vector2(145, 0);
    private readonly Vector2 m_centerPosition    = new Vector2(0, 0);
    /// <summary>
    /// Start point 900 units above center, used by _ResetMode as the starting point of the show
    /// animation.
    /// </summary>
    private readonly Vector2 m_showStartPosition = new Vector2(0, 900); 

    /// <summary>
    /// Holds the result of the last ProcessRanking call in processedRanking and myProcessedRanking,
    /// read straight after each leaderboard response.
    /// </summary>
    private RankingHelper m_rankingHelper        = new RankingHelper();

	private void Awake()
    {
        // Built under this popup's transform once, then reopened with new arguments on each row
        // click instead of being recreated.
        m_playerInfosPopup  = PlayerInfosPopupManager.Init(m_playerInfosPopupPrefab, transform, false); // Initialized once, updated each time
    }

    public override void Hide(bool shouldForce)
    {
        // Stopping the lock coroutine before re-enabling buttons ensures it cannot disable them
        // again after the popup has closed.
        StopCoroutine("_WaitForPlayerInfosPopup");
        _SetButtonsEnabled(true);

        if (m_playerInfosPopup != null)
            m_playerInfosPopup.Close();

        // _ResetMode prepares the show animation first; deselecting with shouldAnimate false then
        // plays side to center and snaps straight to the end.
        _ResetMode();
        _DeselectCurrentUser(false);

        // Important, when the player comes back after opennning his profile
        var rankingDisplay = RankingDisplay.Instance;
        if (rankingDisplay != null)
            rankingDisplay.Refresh();

        base.Hide(shouldForce);
    }

    /// <summary>
    /// Order matters: followees must be loaded before _CheckAccess reads HasCachedFollowees, and
    /// user infos before it checks IsLocalSet for region, town, country or club.
    /// </summary>
    protected override IEnumerator _Setup(object data = null)
    {
        // Wait loading friends list
        m_popupSocial.ForceGetFriendsList();

        // Wait for the HTTP query to end
        yield return new WaitUntil(()  => { return m_popupSocial.AreFolloweesRetrieved; });

        // Base setup runs only after the friends list wait, so the popup's own setup starts with
        // followees already available.
        yield return base._Setup(data);

        // The cast throws if data is not a RaceLegInfos.
        m_raceInfos = (RaceLegInfos)data;
        // _OnFilterChange becomes the filter's change callback here, and the same race infos and
        // social popup are passed on to it.
        m_filter.Setup(_OnFilterChange, m_raceInfos, m_popupSocial);
        m_toggles.Setup(m_raceInfos, m_filter);

        // Slider for ranking range
        m_slider.OnFirstChoice     += _SliderChoiceCurrent;
        // Handlers are added on every setup and removed in _Reset, so a reused popup does not
        // stack duplicate subscriptions.
        m_slider.OnSecondChoice    += _SliderChoiceFinal;
        m_slider.IsEnabled        = true;

        _SetFlag();
        _SetRaceTitle();

        // If the user is really registered, wait his infos are ready
        var game = Game.Instance;
        // Unregistered players skip this wait because no user infos are requested for them.
        if (game != null && GameSparksManager.IsPlayerRegistered)
        {
            var playerManager = game.PlayerManager;
            if (playerManager != null)
            {
                // Captured by the lambda below; the callback flips this local, and the WaitUntil
                // polls it each frame.
                bool areUserInfosLoaded = playerManager.UserInfos.IsLoaded;
                if (!areUserInfosLoaded)
                {
                    var gameSparksManager = game.GameSparksManager;
                    if (gameSparksManager != null)
                        gameSparksManager.GetUserInfos((response) =>
                        {
                            areUserInfosLoaded = true;
                        });

                    yield return new WaitUntil(() => { return areUserInfosLoaded; });
                }
            }
        }

        // If the leg is past started, or the player's state is finished or still waiting to start,
        // there is no current attempt to show, so the slider is forced to the final choice and
        // locked there. Otherwise the ranking is loaded directly for the current filter.
        if (m_raceInfos.status > LegStatus.started || m_raceInfos.state >= StateInRace.racingFinish || m_raceInfos.state <= StateInRace.racingWaitingStart)
        {
            m_slider.ForceSecondChoice();
            m_slider.IsEnabled = false;
        }
        else
        {
            // Direct first load for the current filter state; later loads come through the filter
            // callback.
            _OnFilterChange(m_filter);
        }

        // Returns only once a refresh has ended through _OnRefreshDone, whether with data, no
        // access or a failed response.
        yield return new WaitUntil(()  => { return m_isSetup; });
    }

    private void _SetFlag()
    {
        if (m_flagImage == null)
            return;

        m_flagImage.enabled = false;

        // Without a country the flag stays disabled, since it was disabled just above.
        if (!string.IsNullOrEmpty(Game.Instance.PlayerDetails.country))
        {
            // The path is the base URL, a size segment of 32 and the upper-cased country code, so
            // country "fr" gives base + "/32/FR.png".
            var url = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + 32 + "/" + Game.Instance.PlayerDetails.country.ToUpper() + ".png";

            StartCoroutine(ImageUtils.LoadImage(url, delegate (Texture2D texture)
            {
                // On a failed load the override sprite is cleared and the image stays disabled.
                if (texture == null)
                {
                    m_flagImage.overrideSprite = null;
                    return;
                }

                ImageUtils.SetTextureToImage(texture, m_flagImage, false);
                m_flagImage.preserveAspect = true;

                m_flagImage.color      = Color.white;
                m_flagImage.enabled    = true;
            }
            ));
        }
    }

	/// <summary>
	/// Undoes what _Setup and the refreshes did: the ready flag, filter and toggle state, slider
	/// subscriptions, panels, rows, all labels including the race title, and the flag.
	/// </summary>
	protected override void _Reset()
    {
        m_isSetup = false;

        m_filter.Reset();
        m_toggles.Reset();

        // Must mirror the += in _Setup exactly, otherwise handlers would pile up across openings.
        m_slider.OnFirstChoice     -= _SliderChoiceCurrent;
        m_slider.OnSecondChoice    -= _SliderChoiceFinal;

        m_panelWaiting.SetActive(false);
        m_panelUnregistered.SetActive(false);
        m_panelRegistered.SetActive(false);

        _ClearRows();
        _ClearLabels(false);

        if (m_flagImage != null)
        {
            m_flagImage.sprite = null;
            m_flagImage.enabled = false;
        }

        base._Reset();
    }

    /// <summary>
    /// Slider first choice maps to the Current record ranking.
    /// </summary>
    private void _SliderChoiceCurrent()
    {
        // Buttons getter request some components, need to be synchronized here even if this is a bit redudant
        m_filter.CurrentStatus = RecordFilter.Status.Current;
    }

    /// <summary>
    /// Slider second choice maps to the Final record ranking.
    /// </summary>
    private void _SliderChoiceFinal()
    {
        // Buttons getter request some components, need to be synchronized here even if this is a bit redudant
        m_filter.CurrentStatus = RecordFilter.Status.Final;
    }

    /// <summary>
    /// Runs each ranking refresh: clears old content, sets titles and attempt labels, then either
    /// ends the refresh at once or issues one leaderboard request answered in _OnGetLeaderboard.
    /// </summary>
    private void _OnFilterChange(RecordFilter recordFilter)
    {
        m_toggles.UpdateDisplay();
        // True keeps the race title, which is set only once in _Setup and would otherwise be lost
        // on every filter change.
        _ClearLabels(true);
        _ClearRows();
        _DeselectCurrentUser();
        m_scroll.ForceValue(1);

        _SetRankingTitle();
        _SetAttempLabels();

        // When access is refused, _CheckAccess has already chosen the panel and text, so only the
        // ready flag is left to set.
        if (!_CheckAccess())
        {
            _OnRefreshDone();
            return;
        }

        var game = Game.Instance;
        var gameSparksManager = game != null ? game.GameSparksManager : null;

        if (gameSparksManager == null)
        {
            _OnRefreshDone();
            return;
        }

        // Reaching this with Current implies a record with a gate above zero, since _CheckAccess
        // refuses Current otherwise; the request then targets that last ranking gate.
        if (recordFilter.CurrentStatus == RecordFilter.Status.Current && m_raceInfos.record != null)
        {
            gameSparksManager.GetLeaderboardCurrentRecord(_OnGetLeaderboard,
                                                m_raceInfos.raceId,
                                                m_raceInfos.record.lastRankingGate);
            return;
        }
        else if (recordFilter.CurrentStatus == RecordFilter.Status.Final)
        {
            // Final rankings use the filter's FinalFilter; the remaining arguments are fixed here.
            gameSparksManager.GetLeaderboardRank(_OnGetLeaderboard, recordFilter.FinalFilter, null, null, true);
            return;
        }
    }

    /// <summary>
    /// Handles both current and final responses. Invalid or null responses end the refresh with the
    /// panels left as _CheckAccess set them.
    /// </summary>
    private void _OnGetLeaderboard(Services.GameSparks.ResponseGetLeaderboardRank response)
    {
        if (response == null || !response.IsValid)
        {
            _OnRefreshDone();
            return;
        }

        // The third argument tells the helper whether this is a current attempt ranking; its
        // output feeds both the row list and the player's own row.
        m_rankingHelper.ProcessRanking(response, m_raceInfos, m_filter.CurrentStatus == RecordFilter.Status.Current, true);

        if (m_contentRoot != null)
        {
            _UpdateRowsList(m_rankingHelper.processedRanking, m_contentRoot);

            if (m_unitsLabel != null)
            {
                // Units label follows the mode: Final shows total time, Current with a record
                // shows time to gate, anything else leaves it empty.
                if (m_filter.CurrentStatus == RecordFilter.Status.Final)
                {
                    m_unitsLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingRecordsTimeTotal", "Total time"));
                }
                else if (m_raceInfos.record != null)
                {
                    m_unitsLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingRecordsTimeCurrent", "Time to gate");
                }
                else
                {
                    m_unitsLabel.text = string.Empty;
                }
            }
        }

        _UpdateMyRow(m_rankingHelper.myProcessedRanking);

        // An empty result also shows the waiting panel with a no-ranking message, even though
        // _CheckAccess had granted access.
        if (response.res == null || response.res.Count == 0)
        {
            m_panelWaiting.SetActive(true);
            m_waitingLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.noRankingRecord", "No boat crossed the finish line yet");
        }

        _OnRefreshDone();
    }

    /// <summary>
    /// Decides which of the three panels is visible and returns true only when a leaderboard should
    /// be requested. All panels are hidden first, so each call starts from a clean state.
    /// </summary>
    private bool _CheckAccess()
    {
        m_panelWaiting.SetActive(false);
        m_panelRegistered.SetActive(false);
        m_panelUnregistered.SetActive(false);

        bool isAccessPossible   = true;
        bool canSeeTheSection   = true;
        string labelString      = string.Empty;

        var startStamp = m_raceInfos.StartDateTS;
        long remaingTimeS;
        // isPast tells whether the leg start time has been reached; the remaining seconds output
        // is not used below.
        bool isPast = TimeUtils.IsPast(startStamp, out remaingTimeS);

        // No race on play
        if (m_raceInfos.status == LegStatus.future)
        {
            // Future leg: before the start it shows the opening date and time; once the start time
            // has passed but the status is still future, it shows an imminent start message.
            if (!isPast)
            {
                var formatDate = TimeUtils.TimeStampToDateTimeString(startStamp, "d");
                var formatTime = TimeUtils.TimeStampToDateTimeString(startStamp, "t");
                labelString = string.Format(Localizator.Get("vro.app.ranking.rankingRecordNotStarted", "Event not started\n\nOpen on {0} at {1}"), formatDate, formatTime);
            }
            else
            {
                labelString = Localizator.Get("vro.app.information.raceInfoImminentStart", "Imminent start");
            }

            m_waitingLabel.text = labelString;
            m_panelWaiting.SetActive(true);
            return false;
        }

        // Race started
        if (!isPast)
        {
            var formatDate = TimeUtils.TimeStampToDateTimeString(startStamp, "d");
            var formatTime = TimeUtils.TimeStampToDateTimeString(startStamp, "t");
            labelString = string.Format(Localizator.Get("vro.app.ranking.rankingRecordNotStarted", "Event not started\n\nOpen on {0} at {1}"), formatDate, formatTime);
            isAccessPossible = false;
        }
        else if (m_filter.CurrentStatus == RecordFilter.Status.Current) // No current record for the player
        {
            // Current mode needs a reached ranking gate; the not-available message shows only
            // while racing, and other states get an empty label.
            if (m_raceInfos.record == null || m_raceInfos.record.lastRankingGate <= 0)
            {
                labelString = m_raceInfos.state == StateInRace.racing ? Localizator.Get("vro.app.ranking.rankingRecordCurrentNotAvailableYet",
                                                                            "Your ranking in the current attempt is not available yet.\nIt will be once you'll reach the first gate.") : "";
                isAccessPossible = false;
            }
        }
        else if (m_filter.CurrentStatus == RecordFilter.Status.Final) // Unregistered, friends
        {
            // Unregistered players may see world and friends; any other partition keeps access
            // possible but flips canSeeTheSection, which shows the unregistered panel.
            if (!GameSparksManager.IsPlayerRegistered)
            {
                if (m_filter.CurrentPartition != Services.GameSparks.LeaderboardPartition.world && m_filter.CurrentPartition != Services.GameSparks.LeaderboardPartition.friends)
                    canSeeTheSection = false;
            }

            else if (m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.region || m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.town || m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.country || m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.club)
            {
                // Local partitions require the matching profile field; the message key is built
                // from the partition name, for example the key for country ends in countryNotSet.
                if (!Game.Instance.PlayerManager.UserInfos.IsLocalSet(m_filter.CurrentPartition))
                {
                    labelString = Localizator.Get("vro.app.ranking." + m_filter.CurrentPartition.ToString() + "NotSet", "Please fill your profile to see this ranking");
                    isAccessPossible = false;
                }
            }
            else if (m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.friends)
            {
                // Friends access is refused only when there are no followees in the players
                // manager and none cached by the social popup.
                if (Game.Instance.PlayersManager.AllFollowees == null || Game.Instance.PlayersManager.AllFollowees.Count <= 0)
                {
                    if (!m_popupSocial.HasCachedFollowees)
                    {
                        labelString = Localizator.Get("vro.app.ranking." + m_filter.CurrentPartition.ToString() + "NotSet", "Please add friends to see this ranking");
                        isAccessPossible = false;
                    }
                }
            }
        }
        else return false;  // Security only

        // Panels are exclusive: no access shows waiting, access with a hidden section shows
        // unregistered, and both true shows registered.
        m_waitingLabel.text = labelString;
        m_panelWaiting.SetActive(!isAccessPossible);
        m_panelUnregistered.SetActive(isAccessPossible && !canSeeTheSection);
        m_panelRegistered.SetActive(isAccessPossible && canSeeTheSection);

        return isAccessPossible && canSeeTheSection;
    }

    /// <summary>
    /// Ignoring refreshes that finish after the popup closed keeps m_isSetup false for the next
    /// setup.
    /// </summary>
    private void _OnRefreshDone()
    {
        if (IsOpen)
        {
            m_isSetup = true;
        }
    }

    /// <summary>
    /// Rows are hidden, not destroyed, so clones made by _UpdateRowsList stay in the pool for
    /// reuse; the player row is emptied and its listeners removed.
    /// </summary>
    private void _ClearRows()
    {
        if (m_myRow != null) // Clear the playe row
        {
            m_myRow.ClearTexts();
            m_myRow.ClearListeners();
            m_myRow.ClearFlag(true);
        }
        if (m_myRowEmpty != null)
        {
            m_myRowEmpty.text = null;
        }

        if (m_contentRoot == null)
            return;

        // The true argument includes inactive rows, so rows hidden by an earlier refresh are found
        // too.
        var rows = m_contentRoot.GetComponentsInChildren<RankingRow>(true);
        var rowsCount = rows != null ? rows.Length : 0;
        for (int rowIndex = 0; rowIndex < rowsCount; ++rowIndex)
        {
            RankingRow row = null;
            if ((row = rows[rowIndex]) == null) continue;
            row.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the player's own line or a fallback text. In the in-game state with the Final filter,
    /// the displayed rank is also pushed to the RankingDisplay.
    /// </summary>
    private void _UpdateMyRow(RankingLine myRank)
    {
        if (m_myRow != null)
        {
            if (myRank == null || myRank.IsNull)
            {
                m_myRowEmpty.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.myRankingEmptyGeneric", "Your ranking is unavailable");
                // With no own ranking the attempt time group is hidden too.
                m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(false);
                m_myRow.gameObject.SetActive(false);
                return;
            }

            m_myRowEmpty.text = string.Empty;
            m_myRow.gameObject.SetActive(true);

            m_myRow.UpdateRow(myRank, _OnUserRankSelected);

            if (Game.Instance.FSM.CurrState is StateInGame && m_filter.CurrentStatus == RecordFilter.Status.Final)
            {
                var rankingDisplay = RankingDisplay.Instance;
                if (rankingDisplay != null)
                    rankingDisplay.SetRank(myRank.rankDisplayed);
            }
        }
    }

    /// <summary>
    /// Needs at least one RankingRow under rectRoot to clone from. Example: three rows and five
    /// users gives two clones of rows[0], then rows 0 to 4 are filled. Two users with three rows
    /// fills rows 0 and 1 and hides row 2. An empty list hides the whole root, and a null list
    /// hides every row.
    /// </summary>
    private void _UpdateRowsList(List<RankingLine> users, Transform rectRoot)
    {
        var rows = rectRoot.GetComponentsInChildren<RankingRow>(true);

        int usersCount = 0;
        if (users != null)
        {
            if ((usersCount = users.Count) == 0)
            {
                rectRoot.gameObject.SetActive(false);
                return;
            }

            rectRoot.gameObject.SetActive(true);

            while (rows.Length < users.Count)
            {
                var clone = Object.Instantiate(rows[0].gameObject);
                clone.transform.SetParent(rows[0].transform.parent, false);
                // Re-queried after each clone so the loop condition sees the new count.
                rows = rectRoot.GetComponentsInChildren<RankingRow>(true);
            }
        }

        var rowsCount = rows.Length;
        for (int rowIndex = 0; rowIndex < rowsCount; ++rowIndex)
        {
            RankingLine rankUser = null;

            if (users != null && usersCount > rowIndex)
            {
                rankUser = users[rowIndex];

                rows[rowIndex].gameObject.SetActive(true);

                rows[rowIndex].UpdateRow(rankUser, _OnUserRankSelected);
            }
            else
            {
                rows[rowIndex].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sliding to the side leaves the selection untouched. Sliding back to center also unhighlights
    /// the selected row and closes the player popup. shouldAnimate false jumps to the end of the
    /// move.
    /// </summary>
    private void _ToggleMode(bool isSide, bool shouldAnimate = true)
    {
        if (m_moveAnim != null)
        {
            if (isSide)
            {
                m_moveAnim.PlayFromTo(m_centerPosition, m_sidePosition);

                if (!shouldAnimate)
                     m_moveAnim.AdvanceToFinish();
            }
            else
            {
                if (m_selectedRankingRow != null)
                    m_selectedRankingRow.SetClicked(false);

                if (m_playerInfosPopup != null)
                    m_playerInfosPopup.Close();

                m_moveAnim.PlayFromTo(m_sidePosition, m_centerPosition);

                if (!shouldAnimate)
                    m_moveAnim.AdvanceToFinish();
            }  
        }
    }

    private void _ResetMode()
    {
        if (m_moveAnim != null)
        {
            // Puts the move animation back at its show start of (0, 900) toward center, ready for
            // the next opening.
            m_moveAnim.Setup(m_showStartPosition, m_centerPosition);
        }
    }

    /// <summary>
    /// Row click handler passed to every UpdateRow call. It slides to the side, moves the highlight
    /// to this row and opens the player popup for userId.
    /// </summary>
    private void _OnUserRankSelected(RankingRow rankingRow, string userId)
    {
        if (rankingRow != null)
        {
            _ToggleMode(true);

            if (m_selectedRankingRow != null && m_selectedRankingRow != rankingRow)
            {
                m_selectedRankingRow.SetClicked(false);
            }

            rankingRow.SetClicked(true);
            m_selectedRankingRow = rankingRow;

            if (m_playerInfosPopup != null)
            {
                // Show generic personnal profile (default)
                var rank = 0;
                if (m_filter.CurrentStatus == RecordFilter.Status.Final && m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.world)
                {
                    // Show only ranking stats depending the filter, forcing server to load indepedently the ranking for this user for this tab
                    rank = rankingRow.CurrentRankDisplayed.rankDisplayed;
                }

                m_playerInfosPopup.OpenOrShow(null, new PlayerCardArg(userId, m_raceInfos.raceId, (int)PlayerProfileType.DEFAULT, null, rank));
                
                // Coroutines started by name can be stopped by name; restarting here means at most
                // one lock coroutine runs per click.
                StopCoroutine("_WaitForPlayerInfosPopup");
                StartCoroutine("_WaitForPlayerInfosPopup");
            }
        }
    }

    /// <summary>
    /// Closes the player popup before sliding back to center.
    /// </summary>
    private void _DeselectCurrentUser(bool shouldAnimate = true)
    {
        if (m_playerInfosPopup != null)
            m_playerInfosPopup.Close();

        _ToggleMode(false, shouldAnimate);
    }

    // This enable/disable the see user button to enforce only one see user selected at a time, strict security
    IEnumerator _WaitForPlayerInfosPopup()
    {
        // While the player popup is processing, every see-user button is disabled so a second
        // profile cannot be requested in the meantime.
        _SetButtonsEnabled(false);
        yield return new WaitUntil(() => { return m_playerInfosPopup == null || !m_playerInfosPopup.IsProcessing; });
        _SetButtonsEnabled(true);
    }

    private void _SetButtonsEnabled(bool value)
    {
        // Includes inactive rows so pooled rows are also re-enabled; rows without a SeeUserButton
        // are skipped.
        var rows = (m_contentRoot != null) ? m_contentRoot.GetComponentsInChildren<RankingRow>(true) : null;
        var rowsCount = rows != null ? rows.Length : 0;
        for (int rowIndex = 0; rowIndex < rowsCount; ++rowIndex)
        {
            RankingRow row = null;
            if ((row = rows[rowIndex]) == null) continue;
            ButtonScaleOnMouse button = null;
            if ((button = row.SeeUserButton) == null) continue;
            button.IsEnabled = value;
        }
    }

    /// <summary>
    /// Current mode writes the title only when the record has a reached gate with a name, so
    /// otherwise the title keeps the empty text set by _ClearLabels.
    /// </summary>
    private void _SetRankingTitle()
    {
        if (m_rankingTitle == null)
            return;

        if (m_filter.CurrentStatus == RecordFilter.Status.Current)
        {
            if (m_raceInfos.record == null || m_raceInfos.record.lastRankingGate <= 0 || string.IsNullOrEmpty(m_raceInfos.record.lastRankingGateName))
                return;

            m_rankingTitle.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_record_current", "Last ranking gate reached : {0}"),
                string.Format("{0}{1}{2}", "<color=#355262>", m_raceInfos.record.lastRankingGateName, "</Color>"));

            return;
        }

        else
        {
            // The localization key is built from the partition name, and the upper-cased partition
            // name is the fallback text; a custom title from the filter then replaces it.
            m_rankingTitle.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_general_menu_" + m_filter.CurrentPartition.ToString(), m_filter.CurrentPartition.ToString().ToUpper());

            if (!string.IsNullOrEmpty(m_filter.CurrentCustomTitle)) 
            {
                m_rankingTitle.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_general_menu_" + m_filter.CurrentCustomTitle, m_filter.CurrentCustomTitle);
            }

            // For world, the formatted total skipper count is appended in a colored span.
            if (m_filter.CurrentPartition == Services.GameSparks.LeaderboardPartition.world)
            {
                m_rankingTitle.text += " - <color=#355262>" + string.Format(Game.Instance.Localizator.GetLoc("vro.app.general.skippers", "{0} skippers"),
                                                                                                        VRStringUtils.FormatInt(m_raceInfos.nbTotalSkippers)) + "</color>";
            }
        }
    }

    private void _SetRaceTitle()
    {
        if (m_raceLabel == null)
            return;

        // Uses the race name, or the leg name when the race name is empty.
        m_raceLabel.text = string.IsNullOrEmpty(m_raceInfos.raceName) ? m_raceInfos.legName : m_raceInfos.raceName;
    }

    /// <summary>
    /// Final shows the last finish duration and Current shows the duration at the last ranking
    /// gate; either one being null hides the whole attempt group. Without a record the labels are
    /// left as they were.
    /// </summary>
    private void _SetAttempLabels()
    {
        if (m_raceInfos.record == null)
            return;

        if (m_filter.CurrentStatus == RecordFilter.Status.Final)
        {
            if (m_raceInfos.record.LastFinishTimeS == null)
            {
                m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(false);
                return;
            }

            m_attemptCurrentOrLastTitleLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_record_attempt_last", "Last attempt :");
            m_attemptCurrentOrLastTimeLabel.text = TimeUtils.DurationToReadable(m_raceInfos.record.LastFinishTimeS.Value, Game.Instance.Localizator.GetLoc("vro.app.ranking.durationDeltaFormat", "dd'j' HH'h' mm'm' ss's'"));
            m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            if (m_raceInfos.record.LastRankingGateTimeS == null)
            {
                m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(false);
                return;
            }

            m_attemptCurrentOrLastTitleLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_record_attempt_current", "Current attempt :");
            m_attemptCurrentOrLastTimeLabel.text = TimeUtils.DurationToReadable(m_raceInfos.record.LastRankingGateTimeS.Value, Game.Instance.Localizator.GetLoc("vro.app.ranking.durationDeltaFormat", "dd'j' HH'h' mm'm' ss's'"));
            m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(true);
        }

       
    }

    /// <summary>
    /// Assumes all label references are assigned, since none are null-checked here. False also
    /// clears the race title, which only _Reset asks for.
    /// </summary>
    private void _ClearLabels(bool shouldKeepRaceTitle = false)
    {
        m_rankingTitle.text = null;
        m_unitsLabel.text = null;
        m_attemptCurrentOrLastTimeLabel.text = null;
        m_attemptCurrentOrLastTimeLabel.transform.parent.gameObject.SetActive(false);
        m_attemptCurrentOrLastTitleLabel.text = null;

        if (!shouldKeepRaceTitle)
            m_raceLabel.text = null;
    }
}
