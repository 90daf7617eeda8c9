/*
 * Shows an end-of-race record popup. Open marks it open, shows the blocker and starts a coroutine
 * that checks the game, the in-game state and the local player, then fills the title and name and
 * starts loading the 3D boat. It then sends record and leaderboard requests and waits for both
 * callbacks. Those callbacks set loaded and error flags; on error the popup closes, otherwise the
 * finish times pick the new-record or regular content. The back-to-port button and
 * ForceRecordReset ask the server to reset the record, and the reply refreshes the boat, clears
 * its trajectory and closes the popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a popups related to race results, containing information from record and leaderboard queries sent to the game server.
/// </summary>
public class PopupEndRaceRecord : Singleton<PopupEndRaceRecord>
{
    #region Inspector fields

    [Header("Labels")]
    [SerializeField] private Text m_labelRaceTitle;
    [SerializeField] private Text m_labelPlayerName;
    [SerializeField] private Text m_labelCurrentAttemptTitle;
    [SerializeField] private Text m_labelCurrentAttemptValue;
    [SerializeField] private Text[] m_labelsPersonalRecordValue;
    [SerializeField] private Text m_labelCurrentRankingValue;


    [Header("Buttons")]
    [SerializeField] private ButtonScaleOnMouse m_buttonBackToPort;
    [SerializeField] private ButtonScaleOnMouse m_buttonClose;


    [Header("Misc references")]
    [SerializeField] private GameObject m_container;
    [SerializeField] private GameObject m_blocker;

    [Header("Contents")]
    [SerializeField] private GameObject m_contentRegular;
    [SerializeField] private GameObject m_contentNewRecord;

    #endregion // Inspector fields


    #region Private variables

    /// <summary>
    /// Set true by Open and cleared only in _OnRecordReset; Close and _Reset leave it unchanged, so
    /// Open without shouldForce returns early until a record reset has run.
    /// </summary>
    bool m_isOpen = false;
    bool m_hasError = false;

    /// <summary>
    /// Both flags are polled by the WaitUntil in _SetupAndShow; each callback sets its flag even on
    /// failure, so the wait ends either way.
    /// </summary>
    bool m_isRecordDataLoaded = false;
    bool m_isLeaderboardDataLoaded = false;

    private Services.GameSparks.ResponseGetRecordEndInfos m_recordData;
    private Services.GameSparks.ResponseGetLeaderboardRank m_leaderboardData;

    private Boat3DDisplay m_boat3D;

    /// <summary>
    /// Looks up the display by the "BoatPrep3D" tag on first access and caches it; if nothing is
    /// found it returns null and searches again next time. _Reset drops the cache.
    /// </summary>
    private Boat3DDisplay _Boat3D
    {
        get
        {
            if (m_boat3D == null)
            {
                GameObject boat3DGameObject = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (boat3DGameObject != null)
                {
                    m_boat3D = boat3DGameObject.GetComponent<Boat3DDisplay>();
                }
            }
            return m_boat3D;
        }
    }

    #endregion // Private variables


    #region Behaviour methods

    /// <summary>
    /// _Reset starts the popup hidden and empty; listeners are removed before being added so a
    /// repeated awake cannot register Close or the reset handler twice.
    /// </summary>
    protected override void OnAwake()
    {
        _Reset();
        m_buttonClose.RemoveAllClickListeners();
        m_buttonBackToPort.RemoveAllClickListeners();
        m_buttonClose.AddClickListener(this.Close);
        m_buttonBackToPort.AddClickListener(_OnButtonBackToPortClicked);
    }

    void OnDestroy()
    {
        m_buttonClose.RemoveAllClickListeners();
        m_buttonBackToPort.RemoveAllClickListeners();
    }

    #endregion // Behaviour metho


    #region Public methods

    /// <summary>
    /// Requests to open the popup, while possibly closing if already open and settings says it is relevant.
    /// </summary>
    /// <param name="shouldForce">Use this to override settings and close if already open</param>
    public void Open(bool shouldForce = false)
    {
        // first check to close if settings requests it
        if (m_isOpen)
        {
            // An open popup ignores the request unless forced; when forced it is reset by Close
            // and then set up again below.
            if (!shouldForce)
            {
                return;
            }
            
            // close the popup but don't do the rest
            Close();
        }

        // setup and open the popup!
        m_isOpen = true;
        m_blocker.SetActive(true);

        // Stops any earlier setup coroutine so a late one cannot overwrite the labels filled by
        // the new one.
        StopAllCoroutines();
        StartCoroutine(_SetupAndShow());
    }


    /// <summary>
    /// Closes the popup if it is currently opened.
    /// </summary>
    public void Close()
    {
        _Reset();
    }


    /// <summary>
    /// Runs the same server record reset as the back-to-port button, without needing a click.
    /// </summary>
    public void ForceRecordReset()
    {
        _OnButtonBackToPortClicked();
    }

    #endregion // Public methods


    #region Private methods

    private IEnumerator _SetupAndShow()
    {
        // check references exist
        Game game = Game.Instance;
        // Each missing dependency below logs an error and closes the popup before anything is
        // shown.
        GameSparksManager gameSparksManager = (game != null ? game.GameSparksManager : null);
        if (gameSparksManager == null)
        {
            Debug.LogError("Could not setup popup because GamesparksManager was not found".ColorTo("ff4000ff"), this);
            Close();
            yield break;
        }

        FSM fsm = (game != null ? game.FSM : null);
        StateInGame stateInGame = (fsm != null ? fsm.CurrState as StateInGame : null);
        if (stateInGame == null)
        {
            Debug.LogError("Could not setup popup because StateInGame was not found".ColorTo("ff4000ff"), this);
            Close();
            yield break;
        }

        PlayersManager playersManager = game.PlayersManager;
        PlayerMe me = (playersManager != null ? playersManager.Me : null);
        if (me == null)
        {
            Debug.LogError("Could not setup popup because PlayerMe was not found".ColorTo("ff4000ff"), this);
            Close();
            yield break;
        }

        // setup
        m_labelRaceTitle.text = stateInGame.RaceInfos.raceName;
        // The localized format falls back to the given pattern when the key is missing; it is used
        // for both the current and best times.
        string durationFormat = Localizator.Get("vro.app.ranking.durationDeltaFormat", "dd'j' HH'h' mm'm' ss's'");

        DataPlayerDetails playerDetails = game.PlayerDetails;
        // Without a display name the label stays as _Reset left it, with no text.
        if (playerDetails != null && !string.IsNullOrEmpty(playerDetails.DisplayName))
        {
            m_labelPlayerName.text = playerDetails.DisplayName.Trim();
        }

        string boat3DName = me.BoatState.boat.BundleGameObjectName;
        string bundleName = me.BoatState.boat.assetBundle;
        BundleManager bundleManager = game.BundleManager;
        if (!string.IsNullOrEmpty(bundleName) && !string.IsNullOrEmpty(boat3DName) && bundleManager != null)
        {
            // The boat loads in its own coroutine in parallel with the data requests;
            // _OnBoatGameObject ignores the result if the popup is no longer open.
            StartCoroutine(bundleManager.LoadGameObjectCoroutine(bundleName, boat3DName, (GameObject go) => { _OnBoatGameObject(go, me.BoatState, boat3DName); }));
        }
        else
        {
            // error
            Debug.LogErrorFormat(this, "Error loading 3D boat as bundleName ({0}) and/or boat3DName ({1}) are not properly set or could not find BundleManager".ColorTo("ff4000ff"), bundleName, boat3DName);
        }

        // wait on data
        m_hasError = false;
        // Flags are cleared before the requests are sent so the wait below only ends on these two
        // responses.
        m_isRecordDataLoaded = m_isLeaderboardDataLoaded = false;
        int raceId = stateInGame.RaceInfos.raceId;
        int legNum = stateInGame.RaceInfos.legNum;
        gameSparksManager.GetEndRecordInfos(_OnRecordInfos, raceId, legNum, false);
        // Only the first argument of the filter (the race id) is taken from the race infos; the
        // other arguments are passed as they stand.
        gameSparksManager.GetLeaderboardRank(_OnGetLeaderboard, new Services.GameSparks.LeaderboardFilter(raceId, 0, Services.GameSparks.LeaderboardPartition.world, "0", null, true), null, null, true);
        // The coroutine has no timeout: it waits until both callbacks have reported.
        yield return new WaitUntil(() => (m_isRecordDataLoaded && m_isLeaderboardDataLoaded));

        if (m_hasError)
        {
            // close because there is a problem
            Close();
            yield break;
        }

        // setup popup
        m_labelCurrentAttemptTitle.text = string.Format(Localizator.Get("vro.app.information.RecordPopupEndAttemptCurrentTimeTitle", "Attempt #{0} completed in"), m_recordData.record.attemptCounter);

        // A missing or zero last finish time counts as no time for this attempt.
        bool hasLastFinishTime = (m_recordData.record.LastFinishTimeS.HasValue && m_recordData.record.LastFinishTimeS.Value > 0);
        long lastFinishTimeS = (hasLastFinishTime ? m_recordData.record.LastFinishTimeS.Value : 0L);
        long bestFinishTimeS = m_leaderboardData.me.FinishTimeS;
        Debug.LogFormat("lastFinishTime (from record infos) : {0}s.".ColorTo("7a92ffff"), lastFinishTimeS.ToString().ColorTo("ffce00ff"));
        Debug.LogFormat("bestFinishTimeS (from leaderboard rank) : {0}s.".ColorTo("7a92ffff"), bestFinishTimeS.ToString().ColorTo("ffce00ff"));

        bool isNewRecord = false;
        // Equal times also count as a new record. Example: last 3600 and best 3700 gives a new
        // record showing 3600; last 4000 and best 3600 gives regular content showing 3600.
        if (hasLastFinishTime && bestFinishTimeS >= lastFinishTimeS)
        {
            bestFinishTimeS = lastFinishTimeS;
            isNewRecord = true;
        }
        else if (bestFinishTimeS <= 0)
        {
            bestFinishTimeS = lastFinishTimeS;
            isNewRecord = true;
        }

        if (isNewRecord)
        {
            m_contentRegular.SetActive(false);
            m_contentNewRecord.SetActive(true);
        }
        else
        {
            m_contentRegular.SetActive(true);
            m_contentNewRecord.SetActive(false);
        }
        
        // Shows "-" when there is no last finish time.
        m_labelCurrentAttemptValue.text = (hasLastFinishTime ? TimeUtils.DurationToReadable(lastFinishTimeS, durationFormat, true) : "-");
        string bestFinishTimeStr = TimeUtils.DurationToReadable(bestFinishTimeS, durationFormat, true);

        // Every personal-record label gets the same best-time string.
        int numPersonalRecordValueLabels = m_labelsPersonalRecordValue.Length;
        for (int i = 0; i < numPersonalRecordValueLabels; ++i)
        {
            m_labelsPersonalRecordValue[i].text = bestFinishTimeStr;
        }

        // The rank comes from the record response, not the leaderboard response; the localized
        // empty-ranking text is passed in as the empty value.
        m_labelCurrentRankingValue.text = VRStringUtils.FormatRank(m_recordData.rank, game.Localizator, null, null, game.Localizator.GetLoc("vro.app.ranking.myRankingEmptyGeneric", string.Empty), true);

        // finalize (show panel)
        m_container.SetActive(true);
    }

    private void _OnBoatGameObject(GameObject loadedBoat, DataBoatState state, string boatName = null)
    {
        // reference check
        if (!m_isOpen || this == null || _Boat3D == null)
        {
            return;
        }

        if (loadedBoat != null)
        {
            _Boat3D.SetModel(loadedBoat, float.NaN, true, true);
        }

        // set skin
        BoatSkin skinBoat = new BoatSkin();
        // The skin is applied even when the loaded model is null, but only if FromDefault succeeds
        // for the boat's skin id.
        if (skinBoat.FromDefault(state.boat.skin_id))
        {
            _Boat3D.SetTexture(skinBoat.TextureSD);
        }
    }

    /// <summary>
    /// Brings the popup back to its hidden start state: coroutines stopped, blocker and panel
    /// hidden, labels emptied, regular content shown, data dropped.
    /// </summary>
    private void _Reset()
    {
        StopAllCoroutines();

        m_blocker.SetActive(false);
        m_container.SetActive(false);

        // reset data
        m_labelCurrentAttemptTitle.text = m_labelRaceTitle.text = m_labelPlayerName.text = m_labelCurrentRankingValue.text = m_labelCurrentAttemptValue.text = null;

        int numOfRecordValueToDisplay = m_labelsPersonalRecordValue.Length;
        for (int i = 0; i < numOfRecordValueToDisplay; ++i)
        {
            m_labelsPersonalRecordValue[i].text = null;
        }
        
        // reset content
        m_contentRegular.SetActive(true);
        m_contentNewRecord.SetActive(false);

        // reset 3D boat
        if (m_boat3D != null)
        {
            // Removes the model from the display before dropping the cached reference, so the next
            // open finds the display again by its tag.
            m_boat3D.SetModel(null, float.NaN, false, true);
            m_boat3D = null;
        }

        m_leaderboardData = null;
        m_recordData = null;
        m_hasError = false;
    }

    /// <summary>
    /// An invalid response or one without a record sets the error flag, which makes _SetupAndShow
    /// close the popup after the wait.
    /// </summary>
    private void _OnRecordInfos(Services.GameSparks.ResponseGetRecordEndInfos response)
    {
        if (response == null || !response.IsValid || response.record == null)
        {
            m_hasError = true;
            m_recordData = null;
            m_isRecordDataLoaded = true;
            return;
        }

        m_recordData = response;
        m_isRecordDataLoaded = true;
    }

    /// <summary>
    /// An invalid leaderboard response marks the error the same way, which makes the popup close
    /// instead of showing.
    /// </summary>
    private void _OnGetLeaderboard(Services.GameSparks.ResponseGetLeaderboardRank response)
    {
        if (response == null || !response.IsValid)
        {
            m_hasError = true;
            m_leaderboardData = null;
            m_isLeaderboardDataLoaded = true;
            return;
        }

        m_leaderboardData = response;
        m_isLeaderboardDataLoaded = true;
    }

    private void _OnButtonBackToPortClicked()
    {
        Game game = Game.Instance;
        FSM fsm = (game != null ? game.FSM : null);
        StateInGame stateInGame = (fsm != null ? fsm.CurrState as StateInGame : null);
        if (stateInGame == null)
        {
            Debug.LogError("Could not go back to port as StateInGame was not found".ColorTo("ff4000ff"), this);
            return;
        }

        GameSparksManager gameSparksManager = (game != null ? game.GameSparksManager : null);
        if (gameSparksManager == null)
        {
            Debug.LogError("Could not go back to port as GameSparksManager could not be found".ColorTo("ff4000ff"));
            return;
        }

        // The global blocker stays up while the reset request is pending and is hidden at the
        // start of _OnRecordReset.
        game.SetGlobalBlockerVisible(true);

        // reset record
        int raceId = stateInGame.RaceInfos.raceId;
        int legNum = stateInGame.RaceInfos.legNum;
        gameSparksManager.ResetRecord(_OnRecordReset, raceId, legNum);
    }

    private void _OnRecordReset(Services.GameSparks.ResponseResetRecord response)
    {
        // reference check
        Game game = Game.Instance;
        if (game == null)
        {
            Debug.LogError("Could not reset record as Game was not found".ColorTo("ff4000ff"), this);
            return;
        }

        game.SetGlobalBlockerVisible(false);

        // On an invalid response or boat state, the blocker is already hidden and the popup stays
        // open with nothing changed.
        if (response == null || !response.IsValid || response.boatState == null || !response.boatState.IsValid)
        {
            return;
        }

        FSM fsm = (game != null ? game.FSM : null);
        StateInGame stateInGame = (fsm != null ? fsm.CurrState as StateInGame : null);
        if (stateInGame == null)
        {
            Debug.LogError("Could not reset record as StateInGame was not found".ColorTo("ff4000ff"), this);
            return;
        }

        PlayersManager playersManager = (game != null ? game.PlayersManager : null);
        PlayerMe me = (playersManager != null ? playersManager.Me : null);
        if (me == null)
        {
            Debug.LogError("Could not reset record as PlayerMe could not be found".ColorTo("ff4000ff"), this);
            return;
        }

        RefreshManager refreshManager = Singleton<RefreshManager>.Instance;
        if (refreshManager == null)
        {
            Debug.LogError("Could not reset record as RefreshManager could not be found".ColorTo("ff4000ff"), this);
            return;
        }

        RecordButtons recordButtons = Singleton<RecordButtons>.Instance;
        if (recordButtons == null)
        {
            Debug.LogError("Could not reset record as RecordButtons could not be found".ColorTo("ff4000ff"), this);
            return;
        }

        // all references were found, continue

        me.trajectoryPoints = null;

        // set new boat state (first visible state)
        refreshManager.RefreshBoatState("PopupEndRaceRecord._OnRecordReset(1)", response.boatState, true);

        stateInGame.ForceBoatTrajectoryClear(me);

        // Record buttons are told about the reset only once every reference has been found.
        recordButtons.OnRecordReset();

        // close the popup
        m_isOpen = false;
        Close();
    }

    #endregion // Private methods
}
