/*
 * Builds a snapshot of a boat for the viewer and shows a button that opens it. PlayerViewerData
 * gathers identity, appearance, position, wind, sail and distances from one of several sources.
 * ChangeStateToViewer shows its button only while the followed boat is racing in a started leg. On
 * click it quits the race, closes some lobby popups, waits for pending boat actions, then switches
 * the state machine to "StateInViewer" with a PlayerViewerData. Without a user card it tracks the
 * local player's boat through RefreshManager events. With a card it follows that card's user.
 */
using System.Collections;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Value type passed as the argument of the viewer state; each constructor assigns every field, as
/// a struct constructor must.
/// </summary>
public struct PlayerViewerData
{
    public int             raceId;
    public int             legNum;
    public string          displayName;
    public string          country;
    public string          id;
    public int             rank;
    public string          skin_id;
    public string          boatName;
    public string          friendBoatName;
    public string          assetBundle;
    public Vector2         coords;
    public float           heading;
    public float           speedKnt;
    public float           twa;
    public float           tws;
    public float           twd;
    public float           windX;
    public float           windY;
    public Constants.SailsId sailId;
    public int             weather;
    public System.DateTime dt;
    public bool            stealth;
    public bool            isMe;
    public float           distToEnd;
    public float           distFromStart;
    public int             polarId;

    /// <summary>
    /// Only boat appearance, polar, sail, stealth and distances come from the boat state; position,
    /// heading, speed 20, wind speed 13 and wind direction 105 are fixed defaults.
    /// </summary>
    public PlayerViewerData(DataBoatState boatState)
    {
        raceId              = 0;
        legNum              = 0;        
        displayName         = string.Empty;
        country             = Game.Instance.PlayerDetails.country;
        id                  = string.Empty;
        rank                = 0;
        skin_id             = boatState.boat.skin_id;
        boatName            = boatState.boat.InViewerGameObjectName;
        friendBoatName      = boatState.boat.InViewerFriendGameObjectName;
        assetBundle         = boatState.boat.assetBundle;
        polarId             = boatState.boat.polar_id;
        coords              = new Vector2(0, 0);
        heading             = 0;
        speedKnt            = 20;
        twa                 = 0;
        tws                 = 13;
        twd                 = 105;
        // windX and windY are the sine and cosine of twd - 180 in radians; cos(-x) equals cos(x),
        // so the pair is a unit vector. For twd 105 the angle is -75 degrees, giving windX about
        // -0.966 and windY about 0.259.
        windX               = Mathf.Sin((twd - 180) * Mathf.Deg2Rad);
        windY               = Mathf.Cos(-(twd - 180) * Mathf.Deg2Rad);
        // Sail ids above 10 are brought down by 10, for example 12 becomes 2; ids of 10 or less
        // are kept as they are.
        sailId              = (Constants.SailsId)((int)boatState.sail > 10 ? (int)boatState.sail - 10 : (int)boatState.sail);
        weather             = 0;
        // new DateTime() is DateTime.MinValue, so this is that value plus 11 hours rather than the
        // current time.
        dt                  = new System.DateTime().AddHours(11);
        // Stealth counts only while the stored stealth timestamp is later than the current server
        // Unix time; a missing value means not stealthy.
        stealth             = boatState.stealthMode.HasValue && boatState.stealthMode.Value > TimeUtils.UnixTimeStampNowServer;
        isMe                = true;
        // Missing distances fall back to 0.
        distToEnd           = boatState.distanceToEnd ?? 0;
        distFromStart       = boatState.distanceFromStart ?? 0;
    }
    
    /// <summary>
    /// Snapshot of the local player; race and leg ids come from the caller, and coords stores
    /// latitude in x and longitude in y.
    /// </summary>
    public PlayerViewerData(PlayerMe data, int _raceId, int _legNum)
    {
        raceId          = _raceId;
        legNum          = _legNum;
        displayName     = data.Name;
        country         = Game.Instance.PlayerDetails.country;
        id              = data.Id;
        rank            = 0;
        skin_id         = data.BoatState.boat.skin_id;
        boatName        = data.BoatState.boat.InViewerGameObjectName;
        friendBoatName  = data.BoatState.boat.InViewerFriendGameObjectName;
        assetBundle     = data.BoatState.boat.assetBundle;
        polarId         = data.BoatState.boat.polar_id;
        coords          = new Vector2(data.BoatState.pos.lat, data.BoatState.pos.lon);
        // Heading goes through ClampAngle360, the true wind angle through ClampAngle180 and wind
        // speed is clamped to 0 to 100 knots. Wind direction is then derived as heading plus twa,
        // for example heading 90 and twa -45 give 45.
        heading         = MathsUtils.ClampAngle360(data.Heading);
        speedKnt        = data.SpeedKnots;
        twa             = MathsUtils.ClampAngle180(data.Twa);
        tws             = Mathf.Clamp(data.WindSpeedKnots, 0.0f, 100.0f);
        twd             = MathsUtils.ClampAngle360(heading + twa);
        windX           = Mathf.Sin((twd - 180) * Mathf.Deg2Rad);
        windY           = Mathf.Cos(-(twd - 180) * Mathf.Deg2Rad);
        sailId          = (Constants.SailsId)((int)data.SailId > 10 ? (int)data.SailId - 10 : (int)data.SailId);
        weather         = 0;
        // Time is the current server time converted to a DateTime.
        dt              = TimeUtils.UnixTimeToDateTime(TimeUtils.UnixTimeStampNowServer);
        stealth         = data.BoatState.stealthMode.HasValue && data.BoatState.stealthMode.Value > TimeUtils.UnixTimeStampNowServer;
        isMe            = true;
        distToEnd       = data.BoatState.distanceToEnd ?? 0;
        distFromStart   = data.BoatState.distanceFromStart ?? 0;
    }
    
    /// <summary>
    /// Snapshot of another user from a user card; nullable fields fall back to their defaults, so a
    /// missing heading or speed becomes 0. Stealth is always false here, and isMe comes from the
    /// card.
    /// </summary>
    public PlayerViewerData(ResponseGetUserCard data, int _raceId, int _legNum)
    {
        raceId          = _raceId;
        legNum          = _legNum;
        displayName     = data.displayName;
        country         = data.country;
        id              = data.Id;
        rank            = data.rank ?? 0;
        skin_id         = data.boatInfo.skin_id;
        boatName        = data.boatInfo.InViewerGameObjectName;
        friendBoatName  = data.boatInfo.InViewerFriendGameObjectName;
        assetBundle     = data.boatInfo.assetBundle;
        polarId         = data.boatInfo.polar_id;
        // pos is read through GetValueOrDefault twice, so a missing position yields the default
        // lat and lon.
        coords          = new Vector2(data.pos.GetValueOrDefault().lat, data.pos.GetValueOrDefault().lon);
        heading         = MathsUtils.ClampAngle360(data.heading.GetValueOrDefault());
        speedKnt        = data.speed.GetValueOrDefault();
        twa             = MathsUtils.ClampAngle180(data.twa.GetValueOrDefault());
        tws             = Mathf.Clamp(data.tws.GetValueOrDefault(), 0.0f, 100.0f);
        twd             = MathsUtils.ClampAngle360(heading + twa);
        windX           = Mathf.Sin((twd - 180) * Mathf.Deg2Rad);
        windY           = Mathf.Cos(-(twd - 180) * Mathf.Deg2Rad);
        sailId          = (Constants.SailsId)((int)data.sail > 10 ? (int)data.sail - 10 : (int)data.sail);
        weather         = 0;        
        dt              = TimeUtils.UnixTimeToDateTime(TimeUtils.UnixTimeStampNowServer);
        stealth         = false;
        isMe            = data.isMe;
        distToEnd       = data.distanceToEnd ?? 0;
        distFromStart   = data.distanceFromStart ?? 0;
    }
    
    /// <summary>
    /// The bool argument's value is not read; every field gets a fixed value, with the Jib sail and
    /// distances of 100.
    /// </summary>
    public PlayerViewerData(bool test)
    {
        raceId          = 0;
        legNum          = 0;
        displayName     = string.Empty;
        country         = "FR";
        id              = string.Empty;
        rank            = 0;
        skin_id         = string.Empty;
        boatName        = string.Empty;
        friendBoatName  = string.Empty;
        assetBundle     = string.Empty;
        polarId         = 0;
        coords          = new Vector2(0, 0);
        heading         = 0;
        speedKnt        = 20;
        twa             = 0;
        tws             = 13;
        twd             = 105;
        windX           = Mathf.Sin((twd - 180) * Mathf.Deg2Rad);
        windY           = Mathf.Cos(-(twd - 180) * Mathf.Deg2Rad);
        sailId          = Constants.SailsId.Jib;
        weather         = 0;
        dt              = new System.DateTime().AddHours(11);
        stealth         = false;
        isMe            = true;
        distToEnd       = 100;
        distFromStart   = 100;
    }
}

/// <summary>
/// Drives a viewer button for either the local player (no card) or the user of a card passed to
/// Init.
/// </summary>
public class ChangeStateToViewer : MonoBehaviour
{
    [SerializeField]
    private GameObject buttonContainer;
    [SerializeField]
    private ButtonScaleOnMouse buttonViewer;
    [SerializeField]
    private Bump bump;
    /// <summary>
    /// When false, UpdateVisibility leaves the container as it is, so only Init and Hide change it.
    /// </summary>
    [SerializeField]
    private bool m_canUpdateVisibility = true;
    
    /// <summary>
    /// Null means the component follows the local player's boat; set by Init.
    /// </summary>
    private ResponseGetUserCard userCard;

    public ButtonScaleOnMouse ButtonViewer
    {
        get
        {
            return buttonViewer;
        }
    }


    /// <summary>
    /// Race data of the current state when it is StateInGame; otherwise a new EnterRaceData, so
    /// callers never get null from here.
    /// </summary>
    private EnterRaceData raceData
    {
        get { return Game.Instance != null && Game.Instance.FSM.CurrState is StateInGame ? (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData : new EnterRaceData(); }
    }

    public bool IsEnabled
    {
        get
        {
            return buttonContainer != null && buttonContainer.activeSelf;
        }
    }
    
    private void Awake()
    {
        if (buttonViewer != null)
        {
            buttonViewer.AddClickListener(StateToViewer);
        }
    }
    
    /// <summary>
    /// Enables the button and stores the card. In the viewer state the container is hidden and
    /// nothing else happens. Otherwise it shows only for a valid card of another user whose state
    /// string equals "racing". When a race id above 0 is known, the leg must also have started;
    /// with no race id the user counts as racing.
    /// </summary>
    public void Init(ResponseGetUserCard card)
    {
        buttonViewer.IsEnabled = true;
        
        userCard = card;
        
        if (Game.Instance.FSM.CurrState is StateInViewer)
        {
            buttonContainer.SetActive(false);
            return;
        }
        
        bool isRacing = false;

        if (card != null && card.IsValid && !card.isMe)
        {
            if (card.state == StateInRace.racing.ToString())
            {
                if(raceData.RaceId > 0)
                    isRacing = raceData.RaceInfos.status == LegStatus.started;
                else
                    isRacing = true;
            }
        }
        
        if (isRacing)
        {
            buttonContainer.SetActive(true);

            // The bump is enabled only when the container is shown, and it is never disabled here.
            if (card != null && bump != null)
                bump.IsEnabled = true;
        }
        else
        {
            buttonContainer.SetActive(false);
        }
    }

    public void Hide()
    {
        buttonContainer.SetActive(false);
    }
    
    /// <summary>
    /// Subscribes only when there is no card, then applies the current boat state right away so the
    /// button is correct before the first refresh event.
    /// </summary>
    private void OnEnable()
    {
        if (userCard == null)
        {
            RefreshManager.OnBoatStateRefreshed += OnBoatStateRefreshed;

            if (raceData.CurrentBoatState != null)
            {
                UpdateVisibility(raceData.CurrentBoatState.boatState.state);
            }
        }
    }
    
    private void OnDisable()
    {
        // Mirrors the condition used in OnEnable.
        if (userCard == null)
        {
            RefreshManager.OnBoatStateRefreshed -= OnBoatStateRefreshed;
        }
    }
    
    /// <summary>
    /// Null states are ignored. With a card, only states for that card's user are accepted, and the
    /// card's state string is updated to match before visibility is refreshed.
    /// </summary>
    private void OnBoatStateRefreshed(DataBoatState boatState)
    {
        if (boatState == null)
        {
            return;
        }
        
        if (userCard != null)
        {
            if (userCard.Id != boatState._id.user_id)
            {
                return;
            }

            userCard.state = boatState.state.ToString();
        }
        
        UpdateVisibility(boatState.state);
    }

    /// <summary>
    /// Runs only in Normal reduced mode, or when there is no reduced-mode manager. It shows the
    /// container while the boat is racing and the leg has started, and hides it otherwise. In other
    /// modes the container is left untouched.
    /// </summary>
    private void UpdateVisibility(StateInRace stateInRace)
    {
        Game         game                = Game.Instance;
        ReducedModeManager reducedModeManager  = game != null ? game.ReducedModeManager : null;
        if (reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
        {
            if (!m_canUpdateVisibility)
            {
                return;
            }

            if (buttonContainer != null)
            {
                buttonContainer.SetActive(stateInRace == StateInRace.racing && raceData.RaceInfos.status == LegStatus.started);
                buttonViewer.IsEnabled = true;
            }

        }
    }

    /// <summary>
    /// The race is quit first. If the social, ranking or ranking-records popup is open, the current
    /// popup is closed. The transition itself is handed to the _StateToViewer coroutine through
    /// StopAndStartCoroutine.
    /// </summary>
    public void StateToViewer()
    {
        Game.Instance.OnRaceQuit(true);
            
        LobbyPopupManager lobbyPopupManager = LobbyPopupManager.Instance;
        if (lobbyPopupManager != null)
        {
            //Check if user is in social popup to go back to main lobby popup
            if (lobbyPopupManager.IsPopupOpen<OverlayPopupSocial>("PopupSocial")
            || lobbyPopupManager.IsPopupOpen<OverlayPopupRanking>("PopupRanking")
            || lobbyPopupManager.IsPopupOpen<OverlayPopupRankingRecords>("PopupRankingRecords"))
            {
                lobbyPopupManager.CloseCurrentPopup();
            }
        }
        this.StopAndStartCoroutine("_StateToViewer");
    }
    
     IEnumerator _StateToViewer()
     {
         // Waits until there is no BoatActionsManager or it has no pending changes, so queued boat
         // actions are not left behind by the state change.
         yield return new WaitUntil(() => BoatActionsManager.Instance == null || !BoatActionsManager.Instance.IsDirty);

         int raceId = 0;
         int legNum = 0;
         // Race and leg ids default to 0 when the state machine has no StateInGame.
         StateInGame stateIngame = Game.Instance.FSM.GetState<StateInGame>();
         if (stateIngame != null)
         {
             raceId = stateIngame.EnterRaceData.RaceId;
             legNum = stateIngame.EnterRaceData.LegNum;
         }
        
         // Init Dataviewer if user is empty.
         if (userCard == null && Game.Instance.PlayersManager.Me != null)
         {
             // Local player branch: the race and leg ids come from the StateInGame read above.
             PlayerViewerData data = new PlayerViewerData(Game.Instance.PlayersManager.Me, raceId, legNum);
             Game.Instance.FSM.ChangeState("StateInViewer", data, false);
         }
         else
         {
             // Card branch: the card's own race and leg ids are used, each defaulting to 0.
             PlayerViewerData data = new PlayerViewerData(userCard, userCard.raceId ?? 0, userCard.legNum ?? 0);
             Game.Instance.FSM.ChangeState("StateInViewer", data, false);
         }
        
         // isMe is true without a card, or when the card's id equals the player's own user id; it
         // is only reported to analytics.
         bool isMe = (userCard == null || userCard.Id == Game.Instance.PlayerDetails.UserId);

         Game.Instance.AnalyticsManager.ViewerAction(isMe);

         // The button is disabled after the viewer state has been requested.
         buttonViewer.IsEnabled = false;
     }
}
