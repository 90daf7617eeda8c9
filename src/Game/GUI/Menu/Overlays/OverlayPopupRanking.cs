/*
 * Drives a leaderboard overlay for a race or leg. The _Setup coroutine first waits for the social
 * popup's followee list. It then resets a seven-flag SetupStatus and starts several asynchronous
 * loads: country flag, country label, team emblem, user infos, followed players and the
 * leaderboard. Each load sets its flag when done, and the coroutine finishes only when all flags
 * are set. Partition buttons, the leg/race slider and page buttons change the shared currentFilter
 * and call LeaderboardRequest. That method refreshes the filter values and title, checks access,
 * and sends the response either to the paged handler or to the rank handler. Clicking a row slides
 * the panel aside and opens a player card; Hide restores the start position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Overrides the base popup's _Setup coroutine and runs base._Setup partway through, after the
/// setup flags and the in-position flag have been reset.
/// </summary>
public class OverlayPopupRanking : OverlayPopupBase
{
    [Header("Main labels")]
    [SerializeField] private Text raceLabel;
    [SerializeField] private Text rankingTitle;

    [Header("Main list")]
    [SerializeField] private Transform topRoot;

    [Header("Pagination")]
    [SerializeField] private GameObject paginator;
    [SerializeField] private ButtonScaleOnMouse previousPageBtn;
    [SerializeField] private Text pageNumberLabel;
    [SerializeField] private ButtonScaleOnMouse nextPageBtn;
    [SerializeField] private ScrollRect mainScroll;

    /// <summary>
    /// Page size for paged leaderboards. It sets the request entry count, the offset (page 3 gives
    /// offset 400) and the page number of a rank (rank 450 is on page 3).
    /// </summary>
    private const int resultsPerPage = 200;

    [Header("Around me data")]
    [SerializeField] private Transform aroundMeRoot;
    [SerializeField] private ButtonScaleOnMouse focusMeBtn;
    [SerializeField] private Text myRowEmpty;

    [Header("Champion data")]
    [SerializeField] private RankingRow championRow;
    [SerializeField] private GameObject championContent;
    [SerializeField] private Text championRowEmpty;

    [SerializeField] private PlayerInfosPopupManager playerInfosPopupPrefab;
    private PlayerInfosPopupManager playerInfosPopup;

    [SerializeField] private OverlayPopupSocial m_popupSocial;

    [SerializeField] private MoveUIElementTo m_moveAnim;

    /// <summary>
    /// Panel anchor positions. The side position is used while a player card is open, the center
    /// position otherwise, and the start position 900 units above is where _ResetMode starts the
    /// show animation.
    /// </summary>
    private readonly Vector2 m_sidePosition = new Vector2(145, 0);
    private readonly Vector2 m_centerPosition = new Vector2(0f, 0f);
    private readonly Vector2 m_showStartPosition = new Vector2(0f, 900f);

    [Header("Partition specifics")]
    [SerializeField] private PartitionSelector[] partitionSelectors;
    [SerializeField] private Image countryImage;
    [SerializeField] private Image emblemImage;
    [SerializeField] private Text unitsLabel;

    [Header("Leg / Race")]
    [SerializeField] private GameObject racelegGameObject;
    [SerializeField] private ToggleSlider legRaceSlider;

    [Header("Registered specifics")]
    [SerializeField] private GameObject registeredContent;
    [SerializeField] private GameObject unregisteredContent;
    [SerializeField] private GameObject waitingContent;
    [SerializeField] private Text waitingText;

    [Header("Search")]
    [SerializeField] private GameObject searchButton;
    [SerializeField] private SocialButtonSearchField searchInput;
    [SerializeField] private ChatButtonSelectUser[] searchResults;

    private RankingHelper rankingHelper;

    private RankingLine myRanking;

    private bool countryImageSet;

    /// <summary>
    /// Remembers whether the current emblem URL has already been applied to the image, so that
    /// reopening the popup with an unchanged team badge does not download it again.
    /// </summary>
    protected class EmblemSetup
    {
        private bool m_isSet = false;
        private string m_url;

        public string Url
        {
            get { return m_url; }
            set
            {
                // Assigning the same URL keeps the applied state. Only a different URL, including
                // a change to or from null, forces a reload on the next setup.
                if (m_url == value)
                    return;
                m_url = value;
                m_isSet = false;
            }
        }

        public bool ShouldSet
        {
            get { return !m_isSet; }
        }

        public void OnSet()
        {
            m_isSet = true;
        }
    }

    /// <summary>
    /// Kept across openings, which is what lets the emblem load be skipped when the badge is
    /// unchanged.
    /// </summary>
    private EmblemSetup m_emblemSetup = new EmblemSetup();

    private string m_currUserId = null;

    private RankingRow currentlySelectedRankingRow;

    [SerializeField] private LeaderboardFilter currentFilter;
    private LeaderboardPartition defaultPartition;

    private RaceLegInfos currentRaceInfos = new RaceLegInfos();

    /// <summary>
    /// The mover's finish event sets rankingPopupInPosition. _Setup clears it, and row clicks are
    /// ignored until the show animation has completed.
    /// </summary>
    private MoveUIElementTo mover;
    private bool rankingPopupInPosition = false;

    /// <summary>
    /// Tracks the seven asynchronous parts of _Setup. The field is reset with Make at every setup,
    /// and each callback sets its own flag through OnSetup on the field itself.
    /// </summary>
    protected struct SetupStatus
    {
        public bool CountryLabel;
        public bool CountryImage;
        public bool EmblemImage;
        public bool Social;
        public bool LeaderboardRequest;
        public bool LeaderboardRank;
        public bool UserInfos;

        public static SetupStatus Make()
        {
            SetupStatus status = new SetupStatus();
            status.CountryImage = false;
            status.EmblemImage = false;
            status.CountryLabel = false;
            status.Social = false;
            status.LeaderboardRequest = false;
            status.LeaderboardRank = false;
            status.UserInfos = false;
            return status;
        }

        public bool IsLoaded
        {
            // True only when all seven flags are set. _Setup waits on this, so any part that never
            // reports keeps the coroutine waiting.
            get { return (CountryImage && EmblemImage && CountryLabel && Social && LeaderboardRequest) && LeaderboardRank && UserInfos; }
        }

        public enum Type
        {
            CountryLabel,
            CountryImage,
            EmblemImage,
            Social,
            LeaderboardRequest,
            LeaderboardRank,
            UserInfos
        }

        /// <summary>
        /// Sets the flag for the given part and returns whether everything is loaded. Setting a
        /// flag twice has no further effect, and callers here ignore the return value.
        /// </summary>
        public bool OnSetup(Type type)
        {
            switch (type)
            {
                case Type.CountryLabel:
                    CountryLabel = true;
                    break;
                case Type.CountryImage:
                    CountryImage = true;
                    break;
                case Type.EmblemImage:
                    EmblemImage = true;
                    break;
                case Type.Social:
                    Social = true;
                    break;
                case Type.LeaderboardRequest:
                    LeaderboardRequest = true;
                    break;
                case Type.LeaderboardRank:
                    LeaderboardRank = true;
                    break;
                case Type.UserInfos:
                    UserInfos = true;
                    break;
            }

            return IsLoaded;
        }
    }

    /// <summary>
    /// Replaced with a fresh all-false status at the start of each _Setup, before any load is
    /// started.
    /// </summary>
    private SetupStatus m_setupStatus;

    /// <summary>
    /// Minimum number of realtime seconds between two followed-players requests. Until it has
    /// passed, the previous friendList is reused.
    /// </summary>
    private const float socialRequestDelay = 60f;
    private float lastSocialRequestTime;

    private ResponseGetLeaderboard currentLeaderBoard;

    private List<string> friendList = new List<string>();

    private bool CanSocialRequest
    {
        get
        {
            // Zero means no request has been made yet. For example, after a request at 100 s a new
            // one is allowed only once realtimeSinceStartup is past 160 s.
            return lastSocialRequestTime == 0 || Time.realtimeSinceStartup > lastSocialRequestTime + socialRequestDelay;
        }
    }

    /// <summary>
    /// Rank span of the current main page, taken from the paged response. The around-me handler
    /// uses it to scroll to the player's row, and it keeps its last value when a response carries
    /// none.
    /// </summary>
    private Vector2? mainRange = null;

    /// <summary>
    /// Wires all UI listeners once. The lambdas capture fields, so later changes to currentFilter
    /// and currentRaceInfos are seen when the handlers fire.
    /// </summary>
    private void Awake()
    {
        if (partitionSelectors != null && partitionSelectors.Length > 0)
        {
            foreach (PartitionSelector selector in partitionSelectors)
            {
                if (selector.selectorButton != null)
                {
                    // Auto-toggle is turned off so that the buttons' phase and enabled state are
                    // set only by the toggle loop in LeaderboardRequest.
                    selector.selectorButton.IsAutoToggle = false;
                    // Each lambda captures its own loop variable, so each button requests its own
                    // partition.
                    selector.selectorButton.AddClickListener(() => OnPartitionChanged(selector.selectorPartition));
                }
            }
        }

        if (legRaceSlider != null)
        {
            // The first slider choice limits the ranking to the current leg; the second shows the
            // whole race, which is legNum 0 in the filter.
            legRaceSlider.OnFirstChoice += () => OnFilterChanged(true);
            legRaceSlider.OnSecondChoice += () => OnFilterChanged(false);
        }

        // Page buttons move the page id by one; OnPageIdSet clamps it at page 1.
        if (previousPageBtn != null)
            previousPageBtn.AddClickListener(() => OnPageChanged(-1));

        if (nextPageBtn != null)
            nextPageBtn.AddClickListener(() => OnPageChanged(1));

        // The base container must carry a MoveUIElementTo component. Its finish event marks the
        // popup as in position, which enables row selection.
        mover = m_container.GetComponent<MoveUIElementTo>();
        mover.AddOnFinishedEventListener(OnRankingShown);

        rankingHelper = new RankingHelper();

        if (searchInput != null)
        {
            searchInput.OnClickEventString += OnSearchUser;
        }

        playerInfosPopup = PlayerInfosPopupManager.Init(playerInfosPopupPrefab, transform);

    }

    protected override void Start()
    {
        // Closes the popup whenever the scene controller starts loading a scene.
        Game.Instance.SceneController.SignalOnSceneLoading += OnSceneLoading;
        base.Start();
    }

    void OnSceneLoading(string scene)
    {
        Close();
    }

    private void OnRankingShown()
    {
        rankingPopupInPosition = true;
    }

    /// <summary>
    /// Order matters here: followees are loaded first, then the flags are reset, then base setup
    /// runs, then each part is started. The coroutine ends only when every part has reported.
    /// </summary>
    protected override IEnumerator _Setup(object data = null)
    {
        m_popupSocial.ForceGetFriendsList();
        // Blocks the setup until the social popup has its followee list, which CanAccess later
        // relies on for the friends partition.
        yield return new WaitUntil(() => m_popupSocial.AreFolloweesRetrieved);

        m_setupStatus = SetupStatus.Make();
        rankingPopupInPosition = false;

        yield return base._Setup(data);

        // When a user id was recorded, it is compared with the platform user id, falling back to
        // the player details id. A different id clears the flag image state and marks user infos
        // as not loaded so that both are fetched again.
        if (m_currUserId != null)
        {
            Game game = Game.Instance;
            string currUserId = GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId) ? GS.GSPlatform.UserId : null;
            if (currUserId == null)
            {
                DataPlayerDetails playerDetails = game != null ? game.PlayerDetails : null;
                currUserId = playerDetails != null && !string.IsNullOrEmpty(playerDetails.Id) ? playerDetails.Id : null;
            }

            if (currUserId != null)
            {
                if (m_currUserId != currUserId)
                {
                    countryImageSet = false;

                    PlayerManager playerManager = game != null ? game.PlayerManager : null;
                    if (playerManager != null)
                    {
                        playerManager.UserInfos.IsLoaded = false;
                    }

                    m_currUserId = currUserId;
                }
            }
        }
        else
        {
            // With no recorded user, user infos and the flag image are always reloaded.
            Game game = Game.Instance;
            PlayerManager playerManager = game != null ? game.PlayerManager : null;
            if (playerManager != null)
            {
                playerManager.UserInfos.IsLoaded = false;
            }

            countryImageSet = false;
        }

        // Race data rebuilds the filter, starting at world partition, value "0" and page defaults,
        // and requests the leaderboard straight away. Without race data no request is made, and
        // both leaderboard flags are set directly so the wait can finish.
        if (data is RaceLegInfos)
        {

            currentRaceInfos = data as RaceLegInfos;

            if (racelegGameObject != null)
            {
                // The leg/race slider is shown only for multi-leg races. When IsMultiLegs has no
                // value, the object's current state is left unchanged.
                if (currentRaceInfos.IsMultiLegs.HasValue)
                {
                    bool isMultiLeg = currentRaceInfos.IsMultiLegs.Value;

                    if (isMultiLeg)
                    {
                        racelegGameObject.SetActive(true);
                        legRaceSlider.IsEnabled = true;
                    }
                    else
                    {
                        racelegGameObject.SetActive(false);
                    }
                }
            }

            currentFilter = new LeaderboardFilter(currentRaceInfos.raceId, currentRaceInfos.legNum, LeaderboardPartition.world, "0");

            // This is the only place where the LeaderboardRank flag is set, in both branches. The
            // rank response itself does not report to the status.
            m_setupStatus.OnSetup(SetupStatus.Type.LeaderboardRank);

            // A race with branded ranking opens on its branding partition instead of world.
            if (currentRaceInfos.branding.ranking)
            {
                currentFilter.partition = LeaderboardPartition.branding_id;
            }

            // Passing auto=true also puts the active partition's button into Phase1, so it appears
            // selected on open.
            LeaderboardRequest(true);
        }
        else
        {
            m_setupStatus.OnSetup(SetupStatus.Type.LeaderboardRank);
            m_setupStatus.OnSetup(SetupStatus.Type.LeaderboardRequest);
        }

        // Runs after the request above, so that request used the partition chosen earlier. This
        // call then updates selector visibility and writes defaultPartition into
        // currentFilter.partition for later requests.
        _SetFilterBtnsVisibilityFromChoice(true, true);

        // The flag is loaded only when it is not set yet and the player has a country. The image
        // URL takes the uppercased code at size 32, so country "fr" ends in "/32/FR.png". The
        // country name arrives separately through GetCountries.
        if (!countryImageSet && countryImage != null && Game.Instance.PlayerDetails != null)
        {
            if (!string.IsNullOrEmpty(Game.Instance.PlayerDetails.country))
            {
                string url = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + 32 + "/" + Game.Instance.PlayerDetails.country.ToUpper() + ".png";
                StartCoroutine(ImageUtils.LoadImage(url, texture =>
                {
                    ImageUtils.SetTextureToImage(texture, countryImage, false, false, fitAspectRatio: true);
                    countryImage.preserveAspect = true;
                    countryImage.color = Color.white;
                    countryImageSet = true;
                    m_setupStatus.OnSetup(SetupStatus.Type.CountryImage);
                }, true, preventLoadFromCache: true));

                Game.Instance.GameSparksManager.GetCountries(response => OnCountriesRetrieved(response, Game.Instance.PlayerDetails.country));
            }
        }
        else
        {
            m_setupStatus.OnSetup(SetupStatus.Type.CountryImage);
            m_setupStatus.OnSetup(SetupStatus.Type.CountryLabel);
        }

        // Thumbnail URL of the player's team badge, or null when there is no team or badge id.
        string emblemUrl = Game.Instance.PlayerDetails != null && Game.Instance.PlayerDetails.team != null && !string.IsNullOrEmpty(Game.Instance.PlayerDetails.team.BadgeId) ?
            TeamEmblemLoader._FormatUrl(Game.Instance.PlayerDetails.team.BadgeId, TeamEmblemLoader.SizeType.Thumbnail) :
            null;

        m_emblemSetup.Url = emblemUrl;

        // ShouldSet is false only when this URL was already applied in an earlier setup, in which
        // case the emblem part is done at once.
        if (m_emblemSetup.ShouldSet)
        {
            if (!string.IsNullOrEmpty(emblemUrl))
            {
                StartCoroutine(ImageUtils.LoadImage(emblemUrl, texture =>
                {
                    ImageUtils.SetTextureToImage(texture, emblemImage, false, true, fitAspectRatio: true);
                    emblemImage.preserveAspect = true;
                    m_emblemSetup.OnSet();
                    m_setupStatus.OnSetup(SetupStatus.Type.EmblemImage);
                }, true, preventLoadFromCache: true));
            }
            else
            {
                // No badge: the override sprite is cleared, and this empty state also counts as
                // applied.
                emblemImage.overrideSprite = null;

                m_emblemSetup.OnSet();
                m_setupStatus.OnSetup(SetupStatus.Type.EmblemImage);
            }
        }
        else
        {
            m_setupStatus.OnSetup(SetupStatus.Type.EmblemImage);
        }

        // Starts from the cached user infos. When they are not loaded, the response replaces them
        // only if it is valid, and the part is marked done either way.
        playerInfos = Game.Instance.PlayerManager.UserInfos;

        if (!Game.Instance.PlayerManager.UserInfos.IsLoaded)
        {
            Game.Instance.GameSparksManager.GetUserInfos((Response) =>
            {
                if (Response != null && Response.IsValid)
                {
                    playerInfos = Response.infos;
                }

                m_setupStatus.OnSetup(SetupStatus.Type.UserInfos);
            });
        }
        else
        {
            playerInfos = Game.Instance.PlayerManager.UserInfos;
            m_setupStatus.OnSetup(SetupStatus.Type.UserInfos);
        }

        // Followed players are fetched, first page of up to 25, at most once per throttle window.
        // Otherwise the list from the last fetch is kept.
        if (CanSocialRequest)
            Game.Instance.GameSparksManager.SocialGetPlayersList(OnSocialPlayersListRetrievedFollowed, "followed", 1, 25);
        else
            m_setupStatus.OnSetup(SetupStatus.Type.Social);

        // Hidden until an around-me result proves the player can be located in the list.
        if (focusMeBtn != null)
            focusMeBtn.gameObject.SetActive(false);

        // An empty list deactivates the around-me root until a result fills it.
        UpdateList(new List<RankingLine>(), aroundMeRoot);

        yield return new WaitUntil(() => m_setupStatus.IsLoaded);
    }

    /// <summary>
    /// Each selector updates its visibility against the partition to show as active. With
    /// auto-select, that is defaultPartition, which then also becomes the filter's partition.
    /// </summary>
    protected void _SetFilterBtnsVisibilityFromChoice(bool isCurrent, bool shouldAutoSelectDefault = false)
    {
        foreach (PartitionSelector selector in partitionSelectors)
        {
            selector.UpdateVisibility(currentRaceInfos, shouldAutoSelectDefault ? defaultPartition : currentFilter.partition);
        }

        if (shouldAutoSelectDefault)
        {
            currentFilter.partition = defaultPartition;
        }
    }

    /// <summary>
    /// Rebuilds the followed ids from scratch and stamps the request time used by CanSocialRequest.
    /// A null response leaves the list empty and still marks the social part done.
    /// </summary>
    private void OnSocialPlayersListRetrievedFollowed(ResponseSocialGetPlayers response)
    {
        friendList = new List<string>();
        if (response != null && response.res != null)
        {
            foreach (SocialInfoPlayer friend in response.res)
            {
                friendList.Add(friend._id);
            }
        }

        lastSocialRequestTime = Time.realtimeSinceStartup;

        m_setupStatus.OnSetup(SetupStatus.Type.Social);
    }

    /// <summary>
    /// A new partition returns to page 1 at offset 0 and closes any open player card before
    /// requesting.
    /// </summary>
    public void OnPartitionChanged(LeaderboardPartition wantedPartition)
    {
        currentFilter.pageId = 1;
        currentFilter.offset = 0;
        currentFilter.partition = wantedPartition;

        _DeselectCurrentUser();

        LeaderboardRequest();
        _SetFilterBtnsVisibilityFromChoice(true);
    }

    /// <summary>
    /// For the current-leg choice, legNum is the race's leg, for example 3; otherwise it is 0 for
    /// the whole race. The later title call only refreshes the filter values, because
    /// LeaderboardRequest has already set the title.
    /// </summary>
    private void OnFilterChanged(bool currentLegOnly)
    {
        currentFilter.pageId = 1;
        currentFilter.offset = 0;
        currentFilter.legNum = currentLegOnly ? currentRaceInfos.legNum : 0;

        _DeselectCurrentUser();

        LeaderboardRequest();
        _SetupRankingTitle();
        _SetFilterBtnsVisibilityFromChoice(true);
    }

    private void OnPageChanged(int pageIncrement)
    {
        OnPageIdSet(currentFilter.pageId + pageIncrement);
    }

    /// <summary>
    /// Page ids start at 1. The offset is (page - 1) * 200, so page 1 gives 0 and page 2 gives 200.
    /// </summary>
    private void OnPageIdSet(int newPageId)
    {
        if (newPageId < 1)
            newPageId = 1;
        currentFilter.pageId = newPageId;
        currentFilter.offset = (currentFilter.pageId - 1) * resultsPerPage;
        _DeselectCurrentUser();
        LeaderboardRequest();
    }

    /// <summary>
    /// myRanking is filled only by the around-me handler and cleared by each LeaderboardRequest, so
    /// this does nothing until the player's line has been found.
    /// </summary>
    public void FocusOnMe()
    {
        if (myRanking != null)
        {
            int wantedPage = GetPageFromRanking(myRanking.rankDisplayed);
            OnPageIdSet(wantedPage);
        }
    }

    /// <summary>
    /// Rounds rank / 200 up, with a minimum of 1. Rank 200 is on page 1, rank 201 on page 2, and
    /// rank 0 on page 1.
    /// </summary>
    private int GetPageFromRanking(int ranking)
    {
        return Mathf.Max(1, Mathf.CeilToInt(ranking / (float)resultsPerPage));
    }

    private List<DataCountry> countries;
    private string myCountryLabel;

    /// <summary>
    /// Uses the first country whose id matches. When none matches, the label stays the raw country
    /// id.
    /// </summary>
    private void OnCountriesRetrieved(ResponseGetCountries response, string playerCountryId)
    {
        countries = response.Data;

        myCountryLabel = playerCountryId;

        foreach (DataCountry country in countries)
        {
            if (country._id == playerCountryId)
            {
                myCountryLabel = country.name;
                break;
            }
        }

        m_setupStatus.OnSetup(SetupStatus.Type.CountryLabel);
    }

    /// <summary>
    /// Central request path. It clears the previous leaderboard, rebuilds filter values and the
    /// title, updates labels, and only when CanAccess passes resets paging UI and picks the
    /// endpoint. Partition buttons are synced and the request flag is set in every case.
    /// </summary>
    private void LeaderboardRequest(bool auto = false)
    {
        if (countryImage != null && countryImageSet)
            countryImage.color = Color.white;

        // Cleared before the title is built, so the title count comes from race data, not from the
        // last response.
        currentLeaderBoard = null;
        // Must run before CanAccess and the request, because it writes filter.value, teamId and
        // friends for the chosen partition.
        _SetupRankingTitle(true);

        if (raceLabel != null)
            raceLabel.text = currentFilter.legNum > 0 ? currentRaceInfos.legName : currentRaceInfos.raceName;

        if (unitsLabel != null)
        {
            if (currentFilter.partition == LeaderboardPartition.interteam)
            {
                unitsLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingPoints", "Points / Nb Leg");
            }
            else
            {
                unitsLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingTime", "Temps / Distance restante");
            }
        }

        if (CanAccess())
        {
            // Allows the rank handler one forced refresh for this request.
            hasForcedRefresh = false;
            currentFilter.aroundMe = false;
            myRanking = null;

            // Jumps to the top and disables paging until a response sets the buttons again.
            if (mainScroll != null)
                mainScroll.verticalNormalizedPosition = 1f;

            if (previousPageBtn != null)
                previousPageBtn.IsEnabled = false;

            if (nextPageBtn != null)
                nextPageBtn.IsEnabled = false;

            // The friends partition uses the current filter as is. Final or interteam rankings ask
            // for a 200-entry page with the first and last entries included. Everything else uses
            // the rank endpoint, whose handler hides the paginator.
            if (currentFilter.partition == LeaderboardPartition.friends)
            {
                Game.Instance.GameSparksManager.GetLeaderboard(OnFinalLeaderboardRetrieved, currentFilter, OnLeaderboardFailed, OnLeaderboardFailed);
            }
            else if (currentRaceInfos.IsRankingFinal || currentFilter.partition == LeaderboardPartition.interteam)
            {
                currentFilter.entryCount = resultsPerPage;
                currentFilter.includeFirst = 1;
                currentFilter.includeLast = 1;
                Game.Instance.GameSparksManager.GetLeaderboard(OnFinalLeaderboardRetrieved, currentFilter, OnLeaderboardFailed, OnLeaderboardFailed);
            }
            else
            {
                if (focusMeBtn != null)
                    focusMeBtn.gameObject.SetActive(false);

                Game.Instance.GameSparksManager.GetLeaderboardRank(OnLeaderboardRetrieved, currentFilter, OnLeaderboardFailed, OnLeaderboardFailed);
            }
        }

        //Toggle part
        foreach (PartitionSelector selector in partitionSelectors)
        {
            // The active partition's button is disabled so it cannot be requested again; on an
            // auto request it is also set to Phase1. All other buttons go back to Idle and stay
            // clickable.
            if (selector.selectorButton != null)
            {
                if (currentFilter.partition == selector.selectorPartition)
                {
                    if (auto)
                        selector.selectorButton.SetPhase(TogglePhase.Phase1);
                    selector.selectorButton.IsEnabled = false;
                }
                else
                {
                    selector.selectorButton.SetPhase(TogglePhase.Idle);
                    selector.selectorButton.IsEnabled = true;
                }
            }
        }

        // Set even when access is denied or no request was sent, so that the setup wait can
        // complete.
        m_setupStatus.OnSetup(SetupStatus.Type.LeaderboardRequest);
    }

    /// <summary>
    /// Rebuilds the partition-specific filter fields from playerInfos and the race branding. The
    /// friends list is reset on each call and filled only for the friends partition. With
    /// customizeTitle, it also writes the localized title and a skipper count.
    /// </summary>
    private void _SetupRankingTitle(bool customizeTitle = false)
    {
        string brandingName = null;
        currentFilter.friends = new List<string>();
        switch (currentFilter.partition)
        {
            case LeaderboardPartition.country:
                // Uses the country from the user infos, or the player details country when that is
                // null.
                currentFilter.value = playerInfos.personal.country ?? Game.Instance.PlayerDetails.country;
                brandingName = myCountryLabel;
                break;
            case LeaderboardPartition.region:
                currentFilter.value = playerInfos.personal.dept.id;
                brandingName = playerInfos.personal.dept.name;
                break;
            case LeaderboardPartition.town:
                currentFilter.value = playerInfos.personal.town.id;
                brandingName = playerInfos.personal.town.name;
                break;
            case LeaderboardPartition.club:
                currentFilter.value = playerInfos.personal.yachtClub.id;
                brandingName = playerInfos.personal.yachtClub.name;
                break;
            case LeaderboardPartition.friends:
                currentFilter.friends = friendList ?? new List<string>();
                break;

            case LeaderboardPartition.team:
                if (Game.Instance.PlayerDetails.team != null)
                {
                    currentFilter.teamId = Game.Instance.PlayerDetails.team.Id;
                    brandingName = Game.Instance.PlayerDetails.team.Name;
                }
                break;
            case LeaderboardPartition.branding_id:
                {
                    // Uses the branding name, or the branding id when the name is empty.
                    brandingName = string.IsNullOrEmpty(currentRaceInfos.branding.name) ? currentRaceInfos.branding.id : currentRaceInfos.branding.name;
                    currentFilter.value = currentRaceInfos.branding.id;
                    break;
                }
            case LeaderboardPartition.branding_parent:
                {
                    brandingName = currentRaceInfos.branding.parent;
                    currentFilter.value = currentRaceInfos.branding.parent;
                    break;
                }
        }

        if (customizeTitle && rankingTitle != null)
        {
            rankingTitle.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_general_menu_" + currentFilter.partition, currentFilter.partition.ToString().ToUpper());
            if (!string.IsNullOrEmpty(brandingName))
            {
                // A non-empty branding or place name replaces the partition title and is used both
                // as a localization key suffix and as the fallback text.
                rankingTitle.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.ranking_general_menu_" + brandingName, brandingName);
            }

            // Before a leaderboard arrives, only the world partition shows a count: total skippers
            // for the whole race, registered players for a leg. Afterwards, the leaderboard's
            // LastRank is used. A total of 0 adds nothing.
            int total = 0;
            if (currentLeaderBoard == null)
            {
                if (currentFilter.partition == LeaderboardPartition.world)
                {
                    total = currentFilter.legNum == 0 ? currentRaceInfos.nbTotalSkippers : currentRaceInfos.nbRegistered;
                }
            }
            else if (currentLeaderBoard.LastRank.HasValue)
            {
                total = (int)currentLeaderBoard.LastRank.Value;
            }

            if (total > 0)
                rankingTitle.text += " - <color=#355262>" + string.Format(Game.Instance.Localizator.GetLoc("vro.app.general.skippers", "{0} skippers"), VRStringUtils.FormatInt(total)) + "</color>";
        }
    }
    /// <summary>
    /// Decides whether a request may be sent and switches the waiting, unregistered and registered
    /// panels to match. It returns true only when the player is allowed, no blocking reason applies
    /// and the reduced-mode manager is in Normal mode.
    /// </summary>
    private bool CanAccess()
    {
        bool registered = true;

        bool can = true;
        string reason = string.Empty;



        // Leg-only view: a future leg whose start is not yet past shows its start day and time. A
        // started leg stays blocked until the start timestamp plus 3600 is past, matching the
        // one-hour wording of its text.
        if (currentFilter.IsLegOnly)
        {
            if (currentRaceInfos.status == LegStatus.future)
            {
                long startTs = currentRaceInfos.StartDateTS;

                long _;
                if (!TimeUtils.IsPast(startTs, out _, false))
                {
                    string day = TimeUtils.TimeStampToDateTimeString(startTs, "d");
                    string hour = TimeUtils.TimeStampToDateTimeString(startTs, "t");
                    reason = string.Format(Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingLegNotStarted", "Start on {0} at {1}"), day, hour);
                    can = false;
                }
            }
            else if (currentRaceInfos.status == LegStatus.started)
            {
                long arriveDate = currentRaceInfos.StartDateTS + 3600L;

                long _;
                if (!TimeUtils.IsPast(arriveDate, out _, false))
                {
                    reason = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingLegNotStarted1h", "Ranking unavailable");
                    can = false;
                }
            }
        }

        // The whole-race view is blocked while the race is on its first leg and that leg has not
        // ended.
        if (!currentFilter.IsLegOnly && currentRaceInfos.legNum == 1 && currentRaceInfos.status != LegStatus.ended)
        {
            reason = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingRaceNotStarted", "Race ranking will be available after the first leg");
            can = false;
        }

        // Unregistered players may only see the world and friends partitions; any other partition
        // shows the unregistered panel.
        if (!GameSparksManager.IsPlayerRegistered)
        {
            if ((currentFilter.partition != LeaderboardPartition.world) && currentFilter.partition != LeaderboardPartition.friends)
            {
                registered = false;
            }
        }
        else
        {
            int valueInt = 0;
            // Only empty or numeric filter values are checked here. A value of 0 or below, or an
            // empty one, means the profile field is not filled for region, town, country and club,
            // so "0" blocks while "75" passes. A non-numeric value skips the check.
            if (string.IsNullOrEmpty(currentFilter.value.ToString()) || int.TryParse(currentFilter.value.ToString(), out valueInt))
            {
                if (valueInt <= 0)
                {
                    if (currentFilter.partition == LeaderboardPartition.region || currentFilter.partition == LeaderboardPartition.town || currentFilter.partition == LeaderboardPartition.country || currentFilter.partition == LeaderboardPartition.club)
                    {
                        reason = Game.Instance.Localizator.GetLoc("vro.app.ranking." + currentFilter.partition + "NotSet", "Please fill your profile to see this ranking");
                        can = false;
                    }

                    if (currentFilter.partition == LeaderboardPartition.friends)
                    {
                        // The friends partition is blocked only when the players manager has no
                        // followees and the social popup has none cached either.
                        if (Game.Instance.PlayersManager.AllFollowees == null || Game.Instance.PlayersManager.AllFollowees.Count <= 0)
                        {
                            if (!m_popupSocial.HasCachedFollowees)
                            {
                                reason = Game.Instance.Localizator.GetLoc("vro.app.ranking." + currentFilter.partition + "NotSet", "Please add friends to see this ranking");
                                can = false;
                            }
                        }
                    }
                }
            }
        }


        // The waiting panel shows the blocking reason. The other two panels show only when access
        // is not blocked, split by registration.
        if (waitingContent != null)
            waitingContent.SetActive(!can);

        if (waitingText != null)
            waitingText.text = reason;

        if (unregisteredContent != null)
            unregisteredContent.SetActive(can && !registered);

        if (registeredContent != null)
            registeredContent.SetActive(can && registered);

        bool isReal = Game.Instance != null && Game.Instance.ReducedModeManager != null && Game.Instance.ReducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal;

        return registered && can && isReal;
    }

    /// <summary>
    /// Limits the rank-mismatch refresh in OnLeaderboardRetrieved to one per LeaderboardRequest.
    /// </summary>
    private bool hasForcedRefresh = false;
    private UserInfos playerInfos;

    /// <summary>
    /// Handles the rank endpoint. It can re-request once when the rank is stale, then lets
    /// rankingHelper split the response into the list, the player's line and the champion line.
    /// </summary>
    private void OnLeaderboardRetrieved(ResponseGetLeaderboardRank response)
    {
        if (countryImage != null && countryImageSet)
            countryImage.color = Color.white;

        if (paginator != null)
            paginator.gameObject.SetActive(false);

        // If the player's rank differs from the rank in the race infos on the main ranking, the
        // rank request is repeated once, passing true last and no failure callbacks. It returns
        // early so the earlier data is not drawn.
        if (response.me.rank != currentRaceInfos.rank && !hasForcedRefresh && currentFilter.IsMainRanking)
        {
            Game.Instance.GameSparksManager.GetLeaderboardRank(OnLeaderboardRetrieved, currentFilter, null, null, true);
            hasForcedRefresh = true;
            return;
        }


        if (raceLabel != null)
        {
            // Appended to the label that LeaderboardRequest reset, so the best-legs suffix appears
            // once per request.
            if (response.nbLegs > 0)
            {
                raceLabel.text += "  -  <size=22>" + string.Format(Game.Instance.Localizator.GetLoc("vro.app.ranking.bestLegs", "{0} meilleures manches").ColorTo("646464"), response.nbLegs) + "</size>";
            }
        }

        racelegGameObject.SetActive(response.nbLegs > 1);

        // Fills processedRanking, myProcessedRanking and championProcessedRanking, and sets
        // rankingType, all of which the following lines read.
        rankingHelper.ProcessRanking(response, currentRaceInfos, currentFilter.IsLegOnly);

        if (topRoot != null)
        {
            UpdateList(rankingHelper.processedRanking, topRoot);

            if (unitsLabel != null)
            {
                if (rankingHelper.rankingType == RankingType.Points)
                {
                    unitsLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingPoints", "Points / Nb Leg");
                }
                else
                {
                    unitsLabel.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.rankingTime", "Temps / Distance restante");
                }
            }
        }

        UpdateMe(rankingHelper.myProcessedRanking);
        UpdateChampion(rankingHelper.championProcessedRanking);

        // An empty result first draws whatever was processed, then the failure path clears both
        // lists and shows the no-ranking text.
        if (response.res == null || response.res.Count == 0)
        {
            OnLeaderboardFailed(new ResponseGetLeaderboardRank());
        }
    }

    /// <summary>
    /// Handles paged final, friends and interteam leaderboards. It draws the page, sets the page
    /// label and buttons from LastRank, then asks for the player's own line when the race is final
    /// and the player has arrived.
    /// </summary>
    private void OnFinalLeaderboardRetrieved(ResponseGetLeaderboard response)
    {
        if (countryImage != null && countryImageSet)
            countryImage.color = Color.white;

        if (response.leaderboard == null || response.leaderboard.Count == 0)
        {
            OnLeaderboardFailed(new ResponseGetLeaderboard());
            return;
        }

        // Stored before the title is rebuilt, so the title count now uses LastRank.
        currentLeaderBoard = response;
        _SetupRankingTitle(true);

        List<LeaderboardItem> items = new List<LeaderboardItem>();

        // After page 1, the response's first entries are processed together with the page and a
        // single leading line is removed afterwards, so the drawn rows start at the page's own
        // entries.
        bool removeFirst = false;
        if (currentFilter.pageId > 1 && response.first != null && response.first.Count > 0)
        {
            items.AddRange(response.first);
            removeFirst = true;
        }

        // For example, LastRank 450 gives 3 pages. Without LastRank the page count stays unknown.
        int? pageCount = null;
        if (currentLeaderBoard.LastRank.HasValue)
        {
            pageCount = GetPageFromRanking((int)currentLeaderBoard.LastRank.Value);
        }

        items.AddRange(response.leaderboard);

        List<RankingLine> lines = rankingHelper.ProcessRankingSection(items);

        if (removeFirst && lines.Count > 0)
        {
            lines.RemoveAt(0);
        }

        if (topRoot != null)
        {
            UpdateList(lines, topRoot);
        }

        if (paginator != null)
        {
            if (!paginator.activeInHierarchy)
                paginator.gameObject.SetActive(true);

            // Without a page count, forward paging is allowed only when a full 200-line page came
            // back. With one, page 3 of 3 disables the next button.
            bool canChangePageBackward = currentFilter.pageId > 1;
            bool canChangePageForward = lines.Count == resultsPerPage;

            if (pageCount.HasValue)
            {
                canChangePageForward = currentFilter.pageId < pageCount.Value;
            }

            if (pageNumberLabel != null)
            {
                // Shows "3 / 5" when the page count is known, otherwise "3", inside the localized
                // page format.
                string pageTextToShow = currentFilter.pageId.ToString();

                if (pageCount.HasValue)
                {
                    pageTextToShow = string.Format("{0} / {1}", currentFilter.pageId, pageCount.Value);
                }

                pageTextToShow = string.Format(Game.Instance.Localizator.GetLoc("vro.app.teams.PanelSearchLabelPageFormat", "Page {0}"), pageTextToShow);

                pageNumberLabel.text = pageTextToShow;
            }

            if (previousPageBtn != null)
                previousPageBtn.IsEnabled = canChangePageBackward;

            if (nextPageBtn != null)
                nextPageBtn.IsEnabled = canChangePageForward;

            if (mainScroll != null)
            {
                if (response.MainRange.HasValue)
                {
                    mainRange = response.MainRange;
                }

                mainScroll.verticalNormalizedPosition = 1f;

            }
        }

        // Around-me lookup: a single entry at offset 0 with the first entry included, flagged
        // aroundMe, sent without failure callbacks.
        if (currentRaceInfos.state == StateInRace.arrived && currentRaceInfos.IsRankingFinal && currentFilter.partition != LeaderboardPartition.interteam && currentFilter.partition != LeaderboardPartition.interteam)
        {
            Services.GameSparks.LeaderboardFilter filterData = currentFilter;

            filterData.aroundMe = true;
            filterData.includeFirst = 1;
            filterData.entryCount = 1;
            filterData.offset = 0;

            Game.Instance.GameSparksManager.GetLeaderboard(OnFinalAroundMeRetrieved, filterData);
        }
    }

    /// <summary>
    /// Joins the first, main and last entries into the response's first list, processes them, and
    /// keeps the line whose id equals the player's. That line becomes myRanking for FocusOnMe and
    /// is shown alone in the around-me root.
    /// </summary>
    private void OnFinalAroundMeRetrieved(ResponseGetLeaderboard response)
    {
        List<LeaderboardItem> items = response.first;
        items.AddRange(response.leaderboard);
        items.AddRange(response.last);

        List<RankingLine> lines = rankingHelper.ProcessRankingSection(items);

        if (items.Count >= 1)
        {
            if (aroundMeRoot != null)
            {
                List<RankingLine> meLines = new List<RankingLine>();

                foreach (RankingLine line in lines)
                {
                    if (line.idDisplayed == Game.Instance.PlayerDetails.Id)
                    {
                        meLines.Add(line);
                        myRanking = line;
                        break;
                    }
                }

                UpdateList(meLines, aroundMeRoot);

                // Scrolls only when the player's rank lies inside the main page's range; otherwise
                // the list stays at the top.
                if (mainRange.HasValue)
                {
                    if (myRanking != null)
                    {
                        if (myRanking.rankDisplayed >= mainRange.Value.x)
                        {
                            if (myRanking.rankDisplayed <= mainRange.Value.y)
                            {
                                Vector2 refRange = mainRange.Value;
                                // t = ((rank + 2) - start) / (end - start), and the position goes
                                // from 1 at the top to 0 at the bottom, with Lerp clamping t. For
                                // range 1–200 and rank 99, t is about 0.503 and the position about
                                // 0.497.
                                float sectionNormalized = Mathf.Lerp(1f, 0f, ((myRanking.rankDisplayed + 2) - refRange.x) / (refRange.y - refRange.x));
                                mainScroll.verticalNormalizedPosition = sectionNormalized;
                            }
                        }
                    }
                }

                if (!aroundMeRoot.gameObject.activeInHierarchy)
                    aroundMeRoot.gameObject.SetActive(true);
            }

            // The focus button appears once an around-me response has any items, even if the
            // player's own line was not among them.
            if (focusMeBtn != null)
            {
                if (!focusMeBtn.gameObject.activeInHierarchy)
                    focusMeBtn.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Both typed failure overloads end in the shared reset below; only the rank version logs the
    /// error message.
    /// </summary>
    private void OnLeaderboardFailed(ResponseGetLeaderboard response)
    {
        OnLeaderboardFailed();
    }

    private void OnLeaderboardFailed(ResponseGetLeaderboardRank response)
    {
        Debug.LogWarning("OnLeaderboardFailed rank: " + response.ErrorMessage);
        OnLeaderboardFailed();
    }

    /// <summary>
    /// Empties and hides both lists, shows the no-ranking text in the waiting panel, and hides
    /// paging and the focus button.
    /// </summary>
    private void OnLeaderboardFailed()
    {
        UpdateList(new List<RankingLine>(), topRoot);
        UpdateList(new List<RankingLine>(), aroundMeRoot);

        if (waitingContent != null)
            waitingContent.SetActive(true);

        if (waitingText != null)
            waitingText.text = Game.Instance.Localizator.GetLoc("vro.app.ranking.noRanking", "Aucun joueur présent dans ce classement");

        if (paginator != null)
            paginator.SetActive(false);

        if (focusMeBtn != null)
            focusMeBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the player's own line from the rank endpoint. The around-me root is visible for final
    /// rankings or for any partition other than country, region and town. The HUD rank is updated
    /// when in game on the current leg's main ranking.
    /// </summary>
    private void UpdateMe(RankingLine myRank)
    {
        bool isLocalFilter = currentFilter.partition == LeaderboardPartition.country ||
            currentFilter.partition == LeaderboardPartition.region ||
            currentFilter.partition == LeaderboardPartition.town;

        Debug.LogFormat("is local filter : {0}, is ranking final : {1}".ColorTo("08ea00ff"), isLocalFilter, currentRaceInfos.IsRankingFinal);

        if (aroundMeRoot != null)
        {
            aroundMeRoot.gameObject.SetActive(currentRaceInfos.IsRankingFinal || !isLocalFilter);
        }

        // No rank gives a leg or race "unavailable" message, left blank when the leg has ended.
        if (myRank == null || myRank.IsNull)
        {
            myRowEmpty.text = Game.Instance.Localizator.GetLoc("vro.app.information." + (currentFilter.IsLegOnly ? "myLegRankingEmpty" : "myRaceRankingEmpty"), "Your ranking is unavailable");

            if (currentRaceInfos.status == LegStatus.ended)
                myRowEmpty.text = string.Empty;
        }
        else
        {
            if (currentFilter.IsLegOnly)
            {
                // In a leg-only view, a rank above 50 in local, branding or club partitions clears
                // the message and returns before the row is drawn. For example, rank 51 in the
                // country partition draws nothing new.
                if (myRank.rankDisplayed > 50)
                {
                    bool display = isLocalFilter || currentFilter.partition == LeaderboardPartition.branding_id || currentFilter.partition == LeaderboardPartition.branding_parent || currentFilter.partition == LeaderboardPartition.club;

                    if (display)
                    {
                        myRowEmpty.text = string.Empty;
                        return;
                    }
                }
            }

            myRowEmpty.text = string.Empty;
            UpdateList(new List<RankingLine> { myRank }, aroundMeRoot);

            bool currentRace = currentFilter.legNum > 0;
            
            if (currentRace && Game.Instance.FSM.CurrState is StateInGame && currentFilter.IsMainRanking)
            {
                RankingDisplay rankingDisplay = Singleton<RankingDisplay>.Instance;

                if (rankingDisplay != null)
                {
                    rankingDisplay.SetRank(myRank.rankDisplayed);
                }
            }
        }
    }

    /// <summary>
    /// The champion block is hidden when there is no champion line; otherwise its row is filled and
    /// clicks go to OnUserRankSelected.
    /// </summary>
    private void UpdateChampion(RankingLine championRank)
    {
        if (championRow != null)
        {
            if (championRank == null || championRank.IsNull)
            {
                championContent.gameObject.SetActive(false);
                return;
            }

            championContent.gameObject.SetActive(true);
            championRow.UpdateRow(championRank, OnUserRankSelected);
        }
    }

    /// <summary>
    /// Reuses the RankingRow children under the root as a pool, cloning the first one into the same
    /// parent until there are enough. For example, 3 rows and 5 users give 2 clones, and surplus
    /// rows are hidden. A non-empty list needs at least one row already present. An empty list
    /// hides the root, while null hides every row and leaves the root as it is.
    /// </summary>
    private void UpdateList(List<RankingLine> users, Transform RectRoot)
    {
        RankingRow[] rows = RectRoot.GetComponentsInChildren<RankingRow>(true);

        int count = 0;
        if (users != null)
        {
            count = users.Count;

            if (count == 0)
            {
                RectRoot.gameObject.SetActive(false);
                return;
            }

            RectRoot.gameObject.SetActive(true);

            while (rows.Length < users.Count)
            {
                GameObject newRow = Instantiate(rows[0].gameObject);

                newRow.transform.SetParent(rows[0].transform.parent, false);
                // Re-read after each clone, because the array does not grow by itself and the loop
                // condition depends on its length.
                rows = RectRoot.GetComponentsInChildren<RankingRow>(true);
            }
        }

        for (int i = 0; i < rows.Length; i++)
        {
            RankingRow row = rows[i];

            if (users != null)
            {
                if (count > i)
                {
                    RankingLine user = users[i];
                    row.gameObject.SetActive(true);

                    // In the country partition, each line's displayed country is overwritten with
                    // the filter's country value.
                    if (currentFilter.partition == LeaderboardPartition.country)
                    {
                        user.countryDisplayed = currentFilter.value.ToString();
                    }

                    bool isPp = currentFilter.legNum > 0 && Game.Instance.FSM.CurrState is StateInGame;

                    if (isPp)
                    {
                        row.UpdateRow(user, OnUserRankSelected);
                    }
                    else
                    {
                        row.UpdateRow(user, OnUserRankSelected);
                    }
                    continue;
                }
            }

            row.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Row clicks count only after the show animation has finished, on a race with legNum above 0.
    /// The clicked row is highlighted and the previous one cleared. The world leg-only rank goes
    /// into the player card and other views pass 0. Interteam rows open no card.
    /// </summary>
    private void OnUserRankSelected(RankingRow rankingRow, string userId)
    {
        int finalLegNum = currentRaceInfos.legNum;

        if (rankingPopupInPosition && finalLegNum > 0 && rankingRow != null)
        {
            if (currentlySelectedRankingRow != null && currentlySelectedRankingRow != rankingRow)
            {
                currentlySelectedRankingRow.SetClicked(false);
            }

            rankingRow.SetClicked(true);
            currentlySelectedRankingRow = rankingRow;

            if (playerInfosPopup != null)
            {
                int finalRankDisplayed = 0;
                if (currentFilter.IsLegOnly && currentFilter.partition == LeaderboardPartition.world)
                {
                    finalRankDisplayed = rankingRow.CurrentRankDisplayed.rankDisplayed;
                }

                if (currentFilter.partition != LeaderboardPartition.interteam)
                {
                    _ToggleMode(true);
                    playerInfosPopup.OpenOrShow(null, new PlayerCardArg(userId, currentRaceInfos.raceId, finalLegNum, null, finalRankDisplayed));
                    // Restarted by name so that only one wait runs. It keeps the list's see-user
                    // buttons disabled until the card stops processing.
                    StopCoroutine("_WaitForPlayerInfosPopup");
                    StartCoroutine("_WaitForPlayerInfosPopup");
                }
            }
        }
    }

    /// <summary>
    /// Empty text sends no search; other text is sanitized first.
    /// </summary>
    private void OnSearchUser(string searchText)
    {
        if (!string.IsNullOrEmpty(searchText))
            Game.Instance.GameSparksManager.SocialSearchUser(_OnUserSearched, searchText.Sanitize());
    }

    /// <summary>
    /// Fills the fixed result slots in order from the response and hides the rest; a null response
    /// hides them all. The handler is removed before it is added again, so repeated searches do not
    /// stack click handlers.
    /// </summary>
    private void _OnUserSearched(ResponseSocialGetPlayers response)
    {
        if (searchResults == null)
            return;

        for (int i = 0; i < searchResults.Length; i++)
        {
            ChatButtonSelectUser searchResult = searchResults[i];
            if (searchResult != null && searchResult.OnClickEvent != null)
                searchResult.OnClickEvent -= _OnUserSearchedClicked;

            if (response != null && response.res != null && i < response.res.Count)
            {
                SocialInfoPlayer player = response.res[i];
                searchResult.SetUserId(player._id, player.displayName);
                searchResult.OnClickEvent += _OnUserSearchedClicked;
                searchResult.gameObject.SetActive(true);
                continue;
            }

            searchResult.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Records the chosen id in the filter and clears the search UI. No leaderboard request is made
    /// here.
    /// </summary>
    private void _OnUserSearchedClicked(string id, string name)
    {
        currentFilter.searchedId = id;
        ClearSearch();
    }

    public void ClearSearch()
    {
        _OnUserSearched(null);
        searchInput.ClearField();
    }

    /// <summary>
    /// Closes the player card and slides the panel back to center. It is used before every new
    /// request so a card never stays open over a changed list.
    /// </summary>
    private void _DeselectCurrentUser(bool shouldAnimate = true)
    {
        if (playerInfosPopup != null)
            playerInfosPopup.Close();
        _ToggleMode(false, shouldAnimate);
    }

    /// <summary>
    /// Keeps row buttons disabled while the player card loads. Hide stops this coroutine and
    /// re-enables the buttons itself.
    /// </summary>
    private IEnumerator _WaitForPlayerInfosPopup()
    {
        _SetButtonEnabled(false);
        yield return new WaitUntil(() => playerInfosPopup == null || !playerInfosPopup.IsProcessing);
        _SetButtonEnabled(true);
    }

    /// <summary>
    /// Only rows under the main list root are affected; the around-me and champion rows keep their
    /// buttons.
    /// </summary>
    private void _SetButtonEnabled(bool value)
    {
        RankingRow[] rankingRows = topRoot != null ? topRoot.GetComponentsInChildren<RankingRow>(true) : null;
        int count = rankingRows != null ? rankingRows.Length : 0;
        for (int i = 0; i < count; i++)
        {
            RankingRow rankingRow = rankingRows[i];
            if (rankingRow == null)
                continue;
            if (rankingRow.SeeUserButton == null)
                continue;
            rankingRow.SeeUserButton.IsEnabled = value;
        }

    }

    /// <summary>
    /// Slides between center and side. Without animation, it jumps straight to the end position.
    /// Going back to center also clears the row highlight and closes the card.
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
                if (currentlySelectedRankingRow != null)
                {
                    currentlySelectedRankingRow.SetClicked(false);
                }

                if (playerInfosPopup != null)
                {
                    playerInfosPopup.Close();
                }
                m_moveAnim.PlayFromTo(m_sidePosition, m_centerPosition);
                if (!shouldAnimate)
                    m_moveAnim.AdvanceToFinish();
            }
        }
    }
    /// <summary>
    /// Resets the move animation to run from the off-screen start position down to center for the
    /// next show.
    /// </summary>
    private void _ResetMode()
    {
        if (m_moveAnim != null)
        {
            m_moveAnim.Setup(m_showStartPosition, m_centerPosition, false);
        }
    }

    /// <summary>
    /// Stops the wait first and re-enables the buttons, since a stopped coroutine never reaches its
    /// own re-enable. It then closes the card, resets the animation and snaps back to center
    /// without animating before the base hide.
    /// </summary>
    public override void Hide(bool shouldForce)
    {
        StopCoroutine("_WaitForPlayerInfosPopup");
        _SetButtonEnabled(true);
        if (playerInfosPopup != null)
        {
            playerInfosPopup.Close();
        }

        _ResetMode();
        _DeselectCurrentUser(false);
        base.Hide(shouldForce);
    }

    /// <summary>
    /// Removes the search listener added in Awake.
    /// </summary>
    private void OnDestroy()
    {
        if (searchInput != null)
        {
            searchInput.OnClickEventString -= OnSearchUser;
        }
    }
}
