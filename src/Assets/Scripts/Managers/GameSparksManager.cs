/*
 * Wraps a backend SDK behind one Unity component. Most public methods pass their arguments and
 * callbacks straight to the static Call of a matching Request* class. A few methods also keep
 * state. Authentication and sign-in read, write or clear the stored email and password in
 * PlayerPrefs. A successful authentication starts a coroutine that waits for the credit shop
 * overlay and then loads player details into the game's PlayerManager. The static events
 * OnUserAuthenticated and OnUserDetailsLoaded let other code react to those steps. Awake hooks the
 * SDK's availability event, so it has to run before authentication can lead to a details load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The attribute makes Unity require a GameSparksUnity component on the same GameObject, so the
/// SDK's own behaviour is always present next to this manager.
/// </summary>
[RequireComponent(typeof (GameSparksUnity))]
public class GameSparksManager : MonoBehaviour
{
  /// <summary>
  /// When true, AuthenticateGuest logs in with the stored account instead of creating a new guest,
  /// but only while IsPlayerRegistered reports true. When false, every guest call wipes the stored
  /// credentials and starts a fresh guest session.
  /// </summary>
  [SerializeField]
  public bool newGuestForbidden = true;
  /// <summary>
  /// Minimum gap, in seconds of server Unix time, between two sign-up mails to the same address;
  /// SignUpWithMail compares it with the last recorded send time for that address.
  /// </summary>
  [SerializeField]
  public int antiSpamDelayInSec = 20;
  private const int VALUE_PAGE = 25;
  /// <summary>
  /// Raised after a basic or guest authentication response. The argument is null when the response
  /// or its authResponse is missing, so subscribers must handle null as failure.
  /// </summary>
  public static Action<AuthenticationResponse> OnUserAuthenticated;
  /// <summary>
  /// Raised by LoadUserDetails after the details have been stored on the PlayerManager, and again
  /// by the delayed re-raise helper.
  /// </summary>
  public static Action<DataPlayerDetails> OnUserDetailsLoaded;

  /// <summary>
  /// Schedules a repeat of OnUserDetailsLoaded after timeS seconds. It uses MonoBehaviour.Invoke
  /// with the method name as a string, so renaming the private target breaks this call without any
  /// compile error.
  /// </summary>
  public void OnDelayedUserDetailsLoaded(float timeS)
  {
    this.Invoke("_OnDelayedUserDetailsLoaded", timeS);
  }

  /// <summary>
  /// Runs when the Invoke fires. It sends whatever PlayerDetails the game holds at that moment,
  /// which may differ from the details at the time of scheduling. It does nothing when the Game
  /// singleton no longer exists.
  /// </summary>
  private void _OnDelayedUserDetailsLoaded()
  {
    Game instance = Game.Instance;
    if ((UnityEngine.Object) instance == (UnityEngine.Object) null)
      return;
    GameSparksManager.OnUserDetailsLoaded(instance.PlayerDetails);
  }

  /// <summary>
  /// Forces live, non-debug SDK settings before anything else reads them. It then covers two cases
  /// for an already authenticated session: the SDK being available right now, and the SDK becoming
  /// available later through the event.
  /// </summary>
  protected void Awake()
  {
    // PreviewBuild also selects the "live" or "preview" host in Callback, so the two stay
    // consistent.
    GameSparksSettings.PreviewBuild = false;
    GameSparksSettings.DebugBuild = false;
    Debug.LogWarningFormat("GS Mode: {0} ", (object) (GameSparksSettings.PreviewBuild ? "PREVIEW" : "LIVE").ColorTo("be6cedff"));
    // If the SDK is already available, run the handler now; the subscription on the next line only
    // covers changes that happen later.
    if (GS.Available)
      this.OnGameSparksAvailable(true);
    GS.GameSparksAvailable += new Action<bool>(this.OnGameSparksAvailable);
  }

  /// <summary>
  /// Reports whether the player has a real account rather than a guest one. Loaded player details
  /// take priority. Without them, the answer falls back to PlayerPrefs, where both email and
  /// password must be non-empty. Example: after SignUpWithMail stores an email but clears the
  /// password, the fallback gives false until SignIn stores a password.
  /// </summary>
  public static bool IsPlayerRegistered
  {
    get
    {
      Game instance = Game.Instance;
      // The Unity null comparison also treats a destroyed Game object as absent.
      DataPlayerDetails dataPlayerDetails = (UnityEngine.Object) instance != (UnityEngine.Object) null ? instance.PlayerDetails : (DataPlayerDetails) null;
      if (dataPlayerDetails != null)
        return dataPlayerDetails.IsRegistered;
      string str = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, (string) null);
      return !string.IsNullOrEmpty(PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, (string) null)) && !string.IsNullOrEmpty(str);
    }
  }

  /// <summary>
  /// Returns an empty string rather than null when no email is stored.
  /// </summary>
  public static string Mail
  {
    get
    {
      return PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty);
    }
  }

  /// <summary>
  /// The pending new email is kept under its own PlayerPrefs key, separate from the login email, so
  /// it survives restarts until it is overwritten.
  /// </summary>
  public static string NewMail
  {
    get
    {
      return PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksNewEmailKey, string.Empty);
    }
    set
    {
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksNewEmailKey, value);
    }
  }

  /// <summary>
  /// A one-way flag. Assigning false is ignored, so once the lobby has been visited the stored
  /// value stays 1. Any positive stored integer reads as true.
  /// </summary>
  public static bool HasBeenToLobby
  {
    get
    {
      return PlayerPrefs.GetInt(GSPlayerPrefKeys.GSHasBeenToLobby, 0) > 0;
    }
    set
    {
      if (!value)
        return;
      PlayerPrefs.SetInt(GSPlayerPrefKeys.GSHasBeenToLobby, 1);
    }
  }

  /// <summary>
  /// Logs in with email and password. Inside the response handler, the caller's callback runs first
  /// and is then cleared, so a repeated invocation of the handler does not call it twice. A null or
  /// incomplete response raises OnUserAuthenticated with null and stops there. A good response
  /// raises the event with the auth data and then starts the player-details load. Credentials are
  /// not written to PlayerPrefs here.
  /// </summary>
  public void AuthenticateUser(GameSparksManager.AuthenticateUserData authUserData, Action<ResponseAuthenticateUserBasic> callback = null, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
  {
    RequestAuthenticateUserBasic.Call((Action<ResponseAuthenticateUserBasic>) (response =>
    {
      if (callback != null)
      {
        callback(response);
        // Nulling the captured variable makes the callback fire at most once per AuthenticateUser
        // call.
        callback = (Action<ResponseAuthenticateUserBasic>) null;
      }
      // On failure no details load is started, and the early return only skips the event when
      // nobody is subscribed.
      if (response == null || response.authResponse == null)
      {
        if (GameSparksManager.OnUserAuthenticated == null)
          return;
        GameSparksManager.OnUserAuthenticated((AuthenticationResponse) null);
      }
      else
      {
        if (GameSparksManager.OnUserAuthenticated != null)
          GameSparksManager.OnUserAuthenticated(response.authResponse);
        // This step triggers the coroutine that waits for the credit shop and then calls
        // LoadUserDetails.
        this.OnGameSparksAuthenticated(response.authResponse.UserId);
      }
    }), authUserData.mail, authUserData.password, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Re-authenticates with the stored credentials. GetString without a default returns an empty
  /// string for a missing key, so missing credentials are sent as empty strings. No error handlers
  /// are forwarded, so failures reach the caller only through callback and OnUserAuthenticated.
  /// </summary>
  public void AuthenticateUserFromPlayerPrefs(Action<ResponseAuthenticateUserBasic> callback = null)
  {
    GameSparksManager.AuthenticateUserData authUserData = new GameSparksManager.AuthenticateUserData(PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey), PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey));
    this.AuthenticateUser(authUserData, callback, (Action<ResponseAuthenticateUserBasic>) null, (Action<ResponseAuthenticateUserBasic>) null);
  }

  /// <summary>
  /// Chooses between reusing the stored account and creating a guest. With newGuestForbidden set
  /// and a registered player, it delegates to AuthenticateUserFromPlayerPrefs, and only callback is
  /// forwarded on that path; the two error handlers are dropped.
  /// </summary>
  public void AuthenticateGuest(Action<ResponseAuthenticateUserBasic> callback = null, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
  {
    if (this.newGuestForbidden && GameSparksManager.IsPlayerRegistered)
    {
      this.AuthenticateUserFromPlayerPrefs(callback);
    }
    else
    {
      // Wiping the stored email and password first means the new guest session is not later
      // mistaken for the previous registered account by the PlayerPrefs fallback in
      // IsPlayerRegistered.
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, (string) null);
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, (string) null);
      RequestAuthenticateGuest.Call((Action<ResponseAuthenticateUserBasic>) (response =>
      {
        // Unlike AuthenticateUser, the callback is not cleared after use here.
        if (callback != null)
          callback(response);
        if (response == null || response.authResponse == null)
        {
          if (GameSparksManager.OnUserAuthenticated == null)
            return;
          GameSparksManager.OnUserAuthenticated((AuthenticationResponse) null);
        }
        else
        {
          if (GameSparksManager.OnUserAuthenticated != null)
            GameSparksManager.OnUserAuthenticated(response.authResponse);
          this.OnGameSparksAuthenticated(response.authResponse.UserId);
        }
      }), RCErrorHandler, GSErrorHandler);
    }
  }

  /// <summary>
  /// Null or empty tokens are ignored. Otherwise a coroutine is started so the registration can
  /// wait until the SDK session is ready.
  /// </summary>
  public void RegisterForPush(string pushToken)
  {
    if (string.IsNullOrEmpty(pushToken))
      return;
    this.StartCoroutine(this._RegisterForPushInGS(pushToken));
  }

  private IEnumerator _RegisterForPushInGS(string pushToken)
  {
    // The predicate is polled every frame until the SDK is both available and authenticated. If
    // authentication never happens, the coroutine keeps waiting for as long as this component runs
    // coroutines.
    yield return (object) new WaitUntil((Func<bool>) (() =>
    {
      if (GameSparks.Core.GS.Available)
        return GameSparks.Core.GS.Authenticated;
      return false;
    }));
    PushRegistrationRequest request = new PushRegistrationRequest();
    if (request == null)
    {
      Debug.LogWarning((object) "Push not registered in GS as request is null");
    }
    else
    {
      // SetPushId returns the request, so the token is set and the request sent in one chain. The
      // response handler only logs the registration id or a warning; nothing is stored.
      request.SetPushId(pushToken).Send((Action<PushRegistrationResponse>) (response =>
      {
        if (response != null)
        {
          string registrationId = response.RegistrationId;
          Debug.LogFormat("Received push registration id : {0}".ColorTo("08ea00ff"), (object) registrationId);
        }
        else
          Debug.LogWarning((object) "Error on push registration".ColorTo("ffce00ff"));
      }));
    }
  }

  /// <summary>
  /// Loads the player's details. The order inside the handler matters: the details are stored on
  /// PlayerManager first, then OnUserDetailsLoaded is raised, then the caller's callback runs.
  /// Subscribers and the callback therefore see the stored copy. The callback is invoked without a
  /// null check, so callers must pass one.
  /// </summary>
  public void LoadUserDetails(Action<ResponseLoadUserDetails> callback, Action<ResponseLoadUserDetails> RCErrorHandler = null, Action<ResponseLoadUserDetails> GSErrorHandler = null)
  {
    RequestLoadUserDetails.Call((Action<ResponseLoadUserDetails>) (response =>
    {
      // The details are stored only when both the Game singleton and its PlayerManager exist; the
      // event and the callback still fire when they do not.
      if ((UnityEngine.Object) Game.Instance != (UnityEngine.Object) null && (UnityEngine.Object) Game.Instance.PlayerManager != (UnityEngine.Object) null)
        Game.Instance.PlayerManager.PlayerDetails = response.playerDetails;
      if (GameSparksManager.OnUserDetailsLoaded != null)
        GameSparksManager.OnUserDetailsLoaded(response.playerDetails);
      callback(response);
    }), RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Sends any number of attribute name and value pairs in one request; the named helpers below
  /// build their attributes and route through here.
  /// </summary>
  public void ChangeUserDetails(Action<ResponseChangeUserDetails> callback, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes)
  {
    RequestChangeUserDetails.Call(callback, RCErrorHandler, GSErrorHandler, attributes);
  }

  public void ChangeUserEmail(Action<ResponseChangeUserEmail> callback, string password, string newEmail, Action<ResponseChangeUserEmail> RCErrorHandler = null, Action<ResponseChangeUserEmail> GSErrorHandler = null)
  {
    RequestChangeUserEmail.Call(callback, password, newEmail, RCErrorHandler, GSErrorHandler);
  }

  public void UpdateUserName(Action<ResponseChangeUserDetails> callback, string newUserName, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null)
  {
    // A display-name change is a single "Display_name" attribute.
    this.ChangeUserDetails(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("Display_name", (object) newUserName));
  }

  /// <summary>
  /// Always sends two attributes. When oldPassword is null, the second one is a default-constructed
  /// attribute instead of an "Old_password" entry.
  /// </summary>
  public void UpdateUserPassword(Action<ResponseChangeUserDetails> callback, string newPassword, string oldPassword = null, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null)
  {
    GameSparksAttribute attributeOld = new GameSparksAttribute();
    if (oldPassword != null)
      attributeOld = new GameSparksAttribute("Old_password", (object) oldPassword);
    this.ChangeUserDetails(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("New_password", (object) newPassword), attributeOld);
  }

  /// <summary>
  /// Pushes the local user infos to the server and returns whether a request was sent. It returns
  /// false without sending when there is no PlayerManager, when the infos were never loaded
  /// (GetUserInfos sets IsLoaded), or when nothing is dirty and shouldForce is false. Example:
  /// IsLoaded true, IsDirty false, shouldForce false gives false. IsDirty is cleared right after
  /// the call is issued, before any response arrives.
  /// </summary>
  public bool SendUserInfos(Action<ResponseSetUserInfos> callback = null, bool shouldForce = false, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null)
  {
    Game instance = Game.Instance;
    PlayerManager playerManager = (UnityEngine.Object) instance != (UnityEngine.Object) null ? instance.PlayerManager : (PlayerManager) null;
    if ((UnityEngine.Object) playerManager == (UnityEngine.Object) null || !playerManager.UserInfos.IsLoaded || !shouldForce && !playerManager.UserInfos.IsDirty)
      return false;
    RequestSetUserInfos.Call(callback, playerManager.UserInfos, RCErrorHandler, GSErrorHandler);
    playerManager.UserInfos.IsDirty = false;
    return true;
  }

  /// <summary>
  /// Follows the same flow as SendUserInfos but does not require IsLoaded. It can therefore send
  /// infos that were never fetched from the server.
  /// </summary>
  public bool SetNotificationOnRegister(Action<ResponseSetUserInfos> callback = null, bool shouldForce = false, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null)
  {
    Game instance = Game.Instance;
    PlayerManager playerManager = (UnityEngine.Object) instance != (UnityEngine.Object) null ? instance.PlayerManager : (PlayerManager) null;
    if ((UnityEngine.Object) playerManager == (UnityEngine.Object) null || !shouldForce && !playerManager.UserInfos.IsDirty)
      return false;
    RequestSetUserInfos.Call(callback, playerManager.UserInfos, RCErrorHandler, GSErrorHandler);
    playerManager.UserInfos.IsDirty = false;
    return true;
  }

  /// <summary>
  /// Clears IsDirty unconditionally, then sends only the account flag and name through a different
  /// Call overload rather than the whole infos object. It returns false only when there is no
  /// PlayerManager.
  /// </summary>
  public bool SendUserNameModif(Action<ResponseSetUserInfos> callback, bool newAccount, string newNameUser, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null)
  {
    Game instance = Game.Instance;
    PlayerManager playerManager = (UnityEngine.Object) instance != (UnityEngine.Object) null ? instance.PlayerManager : (PlayerManager) null;
    if ((UnityEngine.Object) playerManager == (UnityEngine.Object) null)
      return false;
    playerManager.UserInfos.IsDirty = false;
    RequestSetUserInfos.Call(callback, newAccount, newNameUser, RCErrorHandler, GSErrorHandler);
    return true;
  }

  /// <summary>
  /// True means CallForLang returned a request object; the server's answer arrives later through
  /// the callbacks.
  /// </summary>
  public bool SendUserLangCode(Action<ResponseSetUserInfos> callback, Action<ResponseSetUserInfos> RCErrorHandler = null, Action<ResponseSetUserInfos> GSErrorHandler = null)
  {
    return RequestSetUserInfos.CallForLang(callback, RCErrorHandler, GSErrorHandler) != null;
  }

  /// <summary>
  /// Fetches the user infos. The local copy is replaced and marked IsLoaded only when the response
  /// exists, is valid, and a PlayerManager is available. Setting IsLoaded is what unlocks
  /// SendUserInfos. The callback always runs, even with a null or invalid response, and it must not
  /// be null.
  /// </summary>
  public void GetUserInfos(Action<ResponseGetUserInfos> callback, Action<ResponseGetUserInfos> RCErrorHandler = null, Action<ResponseGetUserInfos> GSErrorHandler = null)
  {
    RequestGetUserInfos.Call((Action<ResponseGetUserInfos>) (response =>
    {
      if (response != null && response.IsValid && ((UnityEngine.Object) Game.Instance != (UnityEngine.Object) null && (UnityEngine.Object) Game.Instance.PlayerManager != (UnityEngine.Object) null))
      {
        Game.Instance.PlayerManager.UserInfos = response.infos;
        Game.Instance.PlayerManager.UserInfos.IsLoaded = true;
      }
      callback(response);
    }), RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Forwards to RequestEnterLeg; legNum defaults to 1 and a null partnerCode is passed through as
  /// is.
  /// </summary>
  public void EnterLeg(Action<ResponseGetBoatState> callback, int raceId, int legNum = 1, string partnerCode = null, Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null)
  {
    RequestEnterLeg.Call(callback, raceId, legNum, partnerCode, RCErrorHandler, GSErrorHandler);
  }

  public void EndLegPrep(Action<ResponseEndLegPrep> callback, int raceId, int legNum = 1, Action<ResponseEndLegPrep> RCErrorHandler = null, Action<ResponseEndLegPrep> GSErrorHandler = null)
  {
    RequestEndLegPrep.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetBoatState(Action<ResponseGetBoatState> callback, int raceId, int legNum = 1, bool withLegInfos = false, Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null)
  {
    RequestGetUserBoatState.Call(callback, raceId, legNum, withLegInfos, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// The stackTrace string is forwarded first, so the request can carry the caller's context;
  /// shouldForce defaults to true.
  /// </summary>
  public void RefreshBoatState(string stackTrace, Action<ResponseRefreshBoatState> callback, int raceId, int legNum = 1, bool shouldForce = true, Action<ResponseRefreshBoatState> RCErrorHandler = null, Action<ResponseRefreshBoatState> GSErrorHandler = null)
  {
    RequestRefreshBoatState.Call(stackTrace, callback, raceId, legNum, shouldForce, RCErrorHandler, GSErrorHandler);
  }

  public void BuyOption(Action<ResponseBuyOption> callback, int raceId, int legNum, BoatOptionType optionId, Action<ResponseBuyOption> RCErrorHandler = null, Action<ResponseBuyOption> GSErrorHandler = null)
  {
    // An empty attribute array is passed so the same Call serves both plain option purchases and
    // the skin variant below.
    RequestBuyOption.Call(callback, raceId, legNum, optionId, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[0]);
  }

  /// <summary>
  /// Same request as BuyOption plus one "skinId" attribute carrying the chosen skin.
  /// </summary>
  public void BuySkinOption(Action<ResponseBuyOption> callback, int raceId, int legNum, string skinId, BoatOptionType optionId, Action<ResponseBuyOption> RCErrorHandler = null, Action<ResponseBuyOption> GSErrorHandler = null)
  {
    GameSparksAttribute attributeSkinId = new GameSparksAttribute("skinId", (object) skinId);
    RequestBuyOption.Call(callback, raceId, legNum, optionId, RCErrorHandler, GSErrorHandler, attributeSkinId);
  }

  public void CheckPartnerCode(Action<ResponseCheckPartnerCode> callback, int race_id, string partner_code, Action<ResponseCheckPartnerCode> RCErrorHandler = null, Action<ResponseCheckPartnerCode> GSErrorHandler = null)
  {
    RequestCheckPartnerCode.Call(callback, race_id, partner_code, RCErrorHandler, GSErrorHandler);
  }

  public void AddPartnerCode(Action<ResponseAddPartnerCode> callback, int race_id, int leg_num, string partner_code, Action<ResponseAddPartnerCode> RCErrorHandler = null, Action<ResponseAddPartnerCode> GSErrorHandler = null)
  {
    RequestAddPartnerCode.Call(callback, race_id, leg_num, partner_code, RCErrorHandler, GSErrorHandler);
  }

  public void NotificationsSendCode(Action<ResponseNotificationsSendCode> callback, Action<ResponseNotificationsSendCode> RCErrorHandler = null, Action<ResponseNotificationsSendCode> GSErrorHandler = null)
  {
    // The platform string is "Android" only on Android; every other platform, including the
    // editor, sends "iOs".
    RequestNotificationsSendCode.Call(callback, Application.platform == RuntimePlatform.Android ? "Android" : "iOs", RCErrorHandler, GSErrorHandler);
  }

  public void NotificationsValidateCode(Action<ResponseNotificationsValidateCode> callback, string code, Action<ResponseNotificationsValidateCode> RCErrorHandler = null, Action<ResponseNotificationsValidateCode> GSErrorHandler = null)
  {
    RequestNotificationsValidateCode.Call(callback, code, RCErrorHandler, GSErrorHandler);
  }

  public void GetLeaderboardRank(Action<ResponseGetLeaderboardRank> callback, LeaderboardFilter filter, Action<ResponseGetLeaderboardRank> RCErrorHandler = null, Action<ResponseGetLeaderboardRank> GSErrorHandler = null, bool shouldRefresh = false)
  {
    RequestGetLeaderboardRank.Call(callback, filter, RCErrorHandler, GSErrorHandler, shouldRefresh);
  }

  /// <summary>
  /// Sends the request only while ReducedModeManager is in Normal mode. In any other mode it builds
  /// a local response with an RC error of subtype ERR666 and hands it to RCErrorHandler. If that
  /// handler is null, neither the callback nor any handler runs, so the caller gets no answer at
  /// all.
  /// </summary>
  public void GetLeaderboard(Action<ResponseGetLeaderboard> callback, LeaderboardFilter filter, Action<ResponseGetLeaderboard> RCErrorHandler = null, Action<ResponseGetLeaderboard> GSErrorHandler = null)
  {
    if (Game.Instance.ReducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
    {
      RequestGetLeaderboard.Call(callback, filter, RCErrorHandler, GSErrorHandler);
    }
    else
    {
      if (RCErrorHandler == null)
        return;
      ResponseGetLeaderboard getLeaderboard = new ResponseGetLeaderboard();
      getLeaderboard.RCError = new GameSparksResponseError(GameSparksResponseError.TypeMain.RC, GameSparksResponseError.TypeSub.ERR666, (string) null);
      RCErrorHandler(getLeaderboard);
    }
  }

  /// <summary>
  /// The leg number is fixed at 1 in this request, whatever race and gate are passed.
  /// </summary>
  public void GetLeaderboardCurrentRecord(Action<ResponseGetLeaderboardRank> callback, int raceId, int gate, Action<ResponseGetLeaderboardRank> RCErrorHandler = null, Action<ResponseGetLeaderboardRank> GSErrorHandler = null, bool shouldRefresh = false)
  {
    RequestGetRecordCurrentLeaderboard.Call(callback, raceId, 1, gate, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Shared by Awake and the availability event. The isAvailable argument is not checked; the only
  /// condition is an authenticated session, whose platform user id is passed on.
  /// </summary>
  private void OnGameSparksAvailable(bool isAvailable)
  {
    if (!GameSparks.Core.GS.Authenticated)
      return;
    this.OnGameSparksAuthenticated(GameSparks.Core.GS.GSPlatform.UserId);
  }

  /// <summary>
  /// Starts the details-loading coroutine through StopAndStartCoroutine by name. The string has to
  /// match the method name _LoadStoreAndUserDetails.
  /// </summary>
  private void OnGameSparksAuthenticated(string userId)
  {
    this.StopAndStartCoroutine("_LoadStoreAndUserDetails");
  }

  /// <summary>
  /// Runs after authentication in four steps. It waits until the credit shop overlay singleton
  /// exists. It initialises the overlay's shop manager if needed and yields on the value that init
  /// call returns. It stops if the platform or its user id is missing. Otherwise it loads user
  /// details, logging on success. Only GSErrorHandler is supplied here, so RC errors are not logged
  /// by this path.
  /// </summary>
  private IEnumerator _LoadStoreAndUserDetails()
  {
    yield return (object) new WaitUntil((Func<bool>) (() =>
    {
      return (UnityEngine.Object) OverlayPopupCreditsShop.Instance != (UnityEngine.Object) null;
    }));
    if (!OverlayPopupCreditsShop.Instance.IsCreditShopManagerInit)
      yield return (object) OverlayPopupCreditsShop.Instance.InitCreditShopManager();
    if (GameSparks.Core.GS.GSPlatform == null || GameSparks.Core.GS.GSPlatform.UserId == null)
    {
      yield break;
    }
    else
    {
      this.LoadUserDetails(response =>
          {
              Debug.Log((object) "Load user details after auth".ColorTo("00dba9ff"));
          }, GSErrorHandler: response =>
          {
              Debug.LogErrorFormat("Error Getting Player details...{0}".ColorTo("ff4000ff"), (object) response.GSErrors.JSON);
          });
    }
  }

  /// <summary>
  /// race_id and leg_num default to 0 so a follow can be sent without a race context.
  /// </summary>
  public void SocialFollowUser(Action<ResponseSocialFollowUser> callback, string user_id, string follow, int race_id = 0, int leg_num = 0, Action<ResponseSocialFollowUser> RCErrorHandler = null, Action<ResponseSocialFollowUser> GSErrorHandler = null)
  {
    RequestSocialFollowUser.Call(callback, user_id, follow, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Pages start at 1 and default to 25 entries.
  /// </summary>
  public void SocialGetPlayersList(Action<ResponseSocialGetPlayers> callback, string typeRequest, int page_number = 1, int page_size = 25, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null)
  {
    RequestSocialGetPlayers.Call(callback, typeRequest, page_number, page_size, RCErrorHandler, GSErrorHandler);
  }

  public void SocialSendConversation(Action<ResponseSocialSendConversation> callback, string user_id, string msg, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null)
  {
    RequestSocialSendConversation.Call(callback, user_id, msg, RCErrorHandler, GSErrorHandler);
  }

  public void SocialGetConversation(Action<ResponseSocialGetConversation> callback, string user_id, Action<ResponseSocialGetConversation> RCErrorHandler = null, Action<ResponseSocialGetConversation> GSErrorHandler = null)
  {
    RequestSocialGetConversation.Call(callback, user_id, RCErrorHandler, GSErrorHandler);
  }

  public void SocialGetNbUnread(Action<ResponseSocialGetNbUnread> callback, Action<ResponseSocialGetNbUnread> RCErrorHandler = null, Action<ResponseSocialGetNbUnread> GSErrorHandler = null)
  {
    RequestSocialGetNbUnread.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void SocialSearchUser(Action<ResponseSocialGetPlayers> callback, string searchStr, Action<ResponseSocialGetPlayers> RCErrorHandler = null, Action<ResponseSocialGetPlayers> GSErrorHandler = null)
  {
    RequestSocialSearchUser.Call(callback, searchStr, RCErrorHandler, GSErrorHandler);
  }

  public void ChatGetConversationList(Action<ResponseChatGetConversationList> callback, Action<ResponseChatGetConversationList> RCErrorHandler = null, Action<ResponseChatGetConversationList> GSErrorHandler = null)
  {
    RequestChatGetConversationList.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void ChatGetTeamConversation(Action<ResponseChatGetTeamConversation> callback, Action<ResponseChatGetTeamConversation> RCErrorHandler = null, Action<ResponseChatGetTeamConversation> GSErrorHandler = null)
  {
    RequestChatGetTeamConversation.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void ChatSendTeamConversation(Action<ResponseSocialSendConversation> callback, string msg, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null)
  {
    RequestChatSendTeamConversation.Call(callback, msg, RCErrorHandler, GSErrorHandler);
  }

  public void NewsGetList(Action<ResponseNewsGetList> callback, string lang, Action<ResponseNewsGetList> RCErrorHandler = null, Action<ResponseNewsGetList> GSErrorHandler = null)
  {
    RequestNewsGetList.Call(callback, lang, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Requests a sign-up mail, throttled per address. The last send time is stored under
  /// GSLastMailSentTime + "_" + the mail's hash code. A missing or unparsable value counts as 0, so
  /// the first request always passes. Example: delay 20, last send at 1000, now 1012. The gap of 12
  /// is below 20, so the call is refused, logs "remaining : 8 seconds", and passes an "Antispam" RC
  /// error to RCErrorHandler if one is given.
  /// </summary>
  public void SignUpWithMail(Action<ResponseSignUpWithMail> callback, string mail, Action<ResponseSignUpWithMail> RCErrorHandler = null, Action<ResponseSignUpWithMail> GSErrorHandler = null, bool shouldCheckAntispam = true)
  {
    if (shouldCheckAntispam)
    {
      long unixTimeStampNowServer = TimeUtils.UnixTimeStampNowServer;
      string s = PlayerPrefs.GetString(GSPlayerPrefKeys.GSLastMailSentTime + "_" + (object) mail.GetHashCode(), "0");
      long result = 0;
      // If parsing fails, result stays 0, so a corrupt stored value never blocks sending.
      long.TryParse(s, out result);
      if (unixTimeStampNowServer - result < (long) this.antiSpamDelayInSec)
      {
        Debug.Log((object) ("Antispam, remaining : " + ((float) this.antiSpamDelayInSec - (float) (unixTimeStampNowServer - result)).ToString() + " seconds"));
        ResponseSignUpWithMail responseSignUpWithMail = new ResponseSignUpWithMail();
        responseSignUpWithMail.RCError = new GameSparksResponseError(GameSparksResponseError.TypeMain.RC, GameSparksResponseError.TypeSub.UNKNOWN, "Antispam");
        if (RCErrorHandler != null)
          RCErrorHandler(responseSignUpWithMail);
        return;
      }
    }
    // The send time is recorded only when a response arrives. Until then, further calls for the
    // same mail are not throttled.
    RequestSignUpWithMail.Call((Action<ResponseSignUpWithMail>) (response =>
    {
      if (shouldCheckAntispam)
        PlayerPrefs.SetString(GSPlayerPrefKeys.GSLastMailSentTime + "_" + (object) mail.GetHashCode(), TimeUtils.UnixTimeStampNowServer.ToString());
      // Storing the email while clearing the password leaves IsPlayerRegistered false under the
      // PlayerPrefs fallback until SignIn saves a password. The callback is invoked without a null
      // check.
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, mail);
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, (string) null);
      callback(response);
    }), mail, Game.Instance.Localizator.CurrentLanguage.ToUpper(), RCErrorHandler, GSErrorHandler);
  }

  public void CancelSignUp(Action<ResponseCancelSignUp> callback, Action<ResponseCancelSignUp> RCErrorHandler = null, Action<ResponseCancelSignUp> GSErrorHandler = null)
  {
    RequestCancelSignup.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Logs in with email and password. The callback runs once and is then cleared. Any non-null
  /// response causes the email and password to be stored. That in turn makes IsPlayerRegistered
  /// true under the fallback and lets AuthenticateUserFromPlayerPrefs reuse them later.
  /// </summary>
  public void SignIn(Action<ResponseAuthenticateUser> callback, string mail, string password, Action<ResponseAuthenticateUser> RCErrorHandler = null, Action<ResponseAuthenticateUser> GSErrorHandler = null)
  {
    RequestAuthenticateUser.Call((Action<ResponseAuthenticateUser>) (response =>
    {
      if (callback != null)
      {
        callback(response);
        callback = (Action<ResponseAuthenticateUser>) null;
      }
      if (response == null)
        return;
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, mail);
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, password);
    }), mail, password, RCErrorHandler, GSErrorHandler);
  }

  public void GetCountries(Action<ResponseGetCountries> callback, Action<ResponseGetCountries> RCErrorHandler = null, Action<ResponseGetCountries> GSErrorHandler = null)
  {
    RequestGetCountries.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// An empty country code is forwarded as is; the server side decides what an empty filter means.
  /// </summary>
  public void GetRegions(Action<ResponseGetRegions> callback, string countryCode = "", Action<ResponseGetRegions> RCErrorHandler = null, Action<ResponseGetRegions> GSErrorHandler = null)
  {
    RequestGetRegions.Call(callback, countryCode, RCErrorHandler, GSErrorHandler);
  }

  public void GetCities(Action<ResponseGetCities> callback, string countryCode = "", string adminCode = "", Action<ResponseGetCities> RCErrorHandler = null, Action<ResponseGetCities> GSErrorHandler = null)
  {
    RequestGetCities.Call(callback, countryCode, adminCode, RCErrorHandler, GSErrorHandler);
  }

  public void GetYachtClubs(Action<ResponseGetYachtClubs> callback, Action<ResponseGetYachtClubs> RCErrorHandler = null, Action<ResponseGetYachtClubs> GSErrorHandler = null)
  {
    RequestGetYachtClubs.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetLegsList(Action<ResponseGetLegsList> callback, Action<ResponseGetLegsList> RCErrorHandler = null, Action<ResponseGetLegsList> GSErrorHandler = null)
  {
    RequestGetLegsList.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetScheduleList(Action<ResponseGetScheduleLeg> callback, Action<ResponseGetScheduleLeg> RCErrorHandler = null, Action<ResponseGetScheduleLeg> GSErrorHandler = null)
  {
    RequestGetScheduleLeg.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetGameSkins(Action<ResponseGetGameSkins> callback, int raceId, int leg_num, Action<ResponseGetGameSkins> RCErrorHandler = null, Action<ResponseGetGameSkins> GSErrorHandler = null, bool forceRefresh = false)
  {
    RequestGetGameSkins.Call(callback, raceId, leg_num, RCErrorHandler, GSErrorHandler, forceRefresh);
  }

  public void GetRegPacks(Action<ResponseGetRegPacks> callback, int raceId = 0, int legNum = 0, Action<ResponseGetRegPacks> RCErrorHandler = null, Action<ResponseGetRegPacks> GSErrorHandler = null)
  {
    RequestGetRegPacks.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// randomPack is forwarded as an int; race and leg default to 0 like the other pack requests.
  /// </summary>
  public void ChooseRegPacks(Action<ResponseChooseRegPack> callback, int raceId = 0, int legNum = 0, int randomPack = 0, Action<ResponseChooseRegPack> RCErrorHandler = null, Action<ResponseChooseRegPack> GSErrorHandler = null)
  {
    RequestChooseRegPack.Call(callback, raceId, legNum, randomPack, RCErrorHandler, GSErrorHandler);
  }

  public void GetWelcomePack(Action<ResponseGetWelcomePack> callback, int raceId = 0, int legNum = 0, Action<ResponseGetWelcomePack> RCErrorHandler = null, Action<ResponseGetWelcomePack> GSErrorHandler = null)
  {
    RequestGetWelcomePack.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetPacks(Action<ResponseGetPacks> callback, int raceId = 0, int legNum = 0, Action<ResponseGetPacks> RCErrorHandler = null, Action<ResponseGetPacks> GSErrorHandler = null)
  {
    RequestGetPacks.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetSubscriptions(Action<ResponseGetSubscriptions> callback, Action<ResponseGetSubscriptions> RCErrorHandler = null, Action<ResponseGetSubscriptions> GSErrorHandler = null)
  {
    RequestGetSubscriptions.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetCardsPack(Action<ResponseGetCardsPack> callback, int raceId, int legNum = 1, Action<ResponseGetCardsPack> RCErrorHandler = null, Action<ResponseGetCardsPack> GSErrorHandler = null)
  {
    RequestGetCardsPack.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void BuyCardsPack(Action<ResponseBuyCardsPack> callback, int raceId, int legNum, string code, Action<ResponseBuyCardsPack> RCErrorHandler = null, Action<ResponseBuyCardsPack> GSErrorHandler = null)
  {
    RequestBuyCardsPack.Call(callback, raceId, legNum, code, RCErrorHandler, GSErrorHandler);
  }

  public void GetMapInfo(Action<ResponseGetMapInfo> callback, Action<ResponseGetMapInfo> RCErrorHandler = null, Action<ResponseGetMapInfo> GSErrorHandler = null)
  {
    RequestGetMapInfo.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetPolar(Action<ResponseGetPolar> callback, int polar_id, Action<ResponseGetPolar> RCErrorHandler = null, Action<ResponseGetPolar> GSErrorHandler = null)
  {
    RequestGetPolar.Call(callback, polar_id, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// index defaults to -1 and is forwarded unchanged.
  /// </summary>
  public void PurchaseOption(Action<ResponsePurchaseOption> callback, int race_id, int leg_num, string action_id, int index = -1, Action<ResponsePurchaseOption> RCErrorHandler = null, Action<ResponsePurchaseOption> GSErrorHandler = null)
  {
    RequestPurchaseOption.Call(callback, race_id, leg_num, action_id, index, RCErrorHandler, GSErrorHandler);
  }

  public void GetBoatTrack(Action<ResponseGetBoatTrack> callback, string user_id, int race_id, int leg_num, Action<ResponseGetBoatTrack> RCErrorHandler = null, Action<ResponseGetBoatTrack> GSErrorHandler = null)
  {
    RequestGetBoatTrack.Call(callback, user_id, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  public void GetUserCard(Action<ResponseGetUserCard> callback, string user_id, int race_id, int leg_num, Action<ResponseGetUserCard> RCErrorHandler = null, Action<ResponseGetUserCard> GSErrorHandler = null)
  {
    RequestGetUserCard.Call(callback, user_id, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  public void GetOpponentState(Action<ResponseGetOpponentState> callback, string opponent_id, int race_id, int leg_num, Action<ResponseGetOpponentState> RCErrorHandler = null, Action<ResponseGetOpponentState> GSErrorHandler = null)
  {
    RequestGetOpponentState.Call(callback, opponent_id, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  public void MoveToPilotBoat(Action<ResponseBuyPilotBoat> callback, int race_id, int leg_num, Action<ResponseBuyPilotBoat> RCErrorHandler = null, Action<ResponseBuyPilotBoat> GSErrorHandler = null)
  {
    RequestBuyPilotBoat.Call(callback, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  public void GetLegHistory(Action<ResponseGetLegHistory> callback, int pageNumber, Action<ResponseGetLegHistory> RCErrorHandler = null, Action<ResponseGetLegHistory> GSErrorHandler = null)
  {
    RequestGetLegHistory.Call(callback, pageNumber, RCErrorHandler, GSErrorHandler);
  }

  public void GetPlayerOverall(Action<ResponseGetPlayerOverall> callback, int race_id, Action<ResponseGetPlayerOverall> RCErrorHandler = null, Action<ResponseGetPlayerOverall> GSErrorHandler = null)
  {
    RequestGetPlayerOverall.Call(callback, race_id, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// The position is sent as a Vector4 together with the resolution.
  /// </summary>
  public void GetFleetImage(Action<ResponseGetFleetImage> callback, int race_id, int leg_num, float resolution, Vector4 pos, Action<ResponseGetFleetImage> RCErrorHandler = null, Action<ResponseGetFleetImage> GSErrorHandler = null)
  {
    RequestGetFleetImage.Call(callback, race_id, leg_num, resolution, pos, RCErrorHandler, GSErrorHandler);
  }

  public void GetWeather(Action<ResponseGetWeather> callback, float latitude = 0.0f, float longitude = 0.0f, Action<ResponseGetWeather> RCErrorHandler = null, Action<ResponseGetWeather> GSErrorHandler = null)
  {
    RequestGetWeather.Call(callback, latitude, longitude, RCErrorHandler, GSErrorHandler);
  }

  public void GetEndLegInfos(Action<ResponseGetEndLegInfos> callback, int race_id, int leg_num, Action<ResponseGetEndLegInfos> RCErrorHandler = null, Action<ResponseGetEndLegInfos> GSErrorHandler = null)
  {
    RequestGetEndLegInfos.Call(callback, race_id, leg_num, RCErrorHandler, GSErrorHandler);
  }

  public void ClaimCredits(Action<ResponseClaimCredits> callback, int race_id, int leg_num, string type, Action<ResponseClaimCredits> RCErrorHandler = null, Action<ResponseClaimCredits> GSErrorHandler = null)
  {
    RequestClaimCredits.Call(callback, race_id, leg_num, type, RCErrorHandler, GSErrorHandler);
  }

  public void VerifyReceiptAndroid(Action<ResponseVerifyReceipt> callback, string android_signature, string android_signedData, string shortCode, ReceiptAdditionalDataAndroid subscriptionDataAndroid, int raceId = 0, int legNum = 0, Action<ResponseVerifyReceipt> RCErrorHandler = null, Action<ResponseVerifyReceipt> GSErrorHandler = null)
  {
    // The Android overload passes null for the iOS receipt string and for the iOS additional data.
    RequestVerifyReceipt.Call(callback, android_signature, android_signedData, (string) null, shortCode, subscriptionDataAndroid, (ReceiptAdditionalDataIOS) null, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void VerifyReceiptAndroid(Action<ResponseVerifyReceiptSubscriptions> callback, string android_signature, string android_signedData, string shortCode, ReceiptAdditionalDataAndroid subscriptionDataAndroid, Action<ResponseVerifyReceiptSubscriptions> RCErrorHandler = null, Action<ResponseVerifyReceiptSubscriptions> GSErrorHandler = null)
  {
    // This overload is selected by the subscription callback type and sends a fixed platform label
    // along with the Android signature data.
    RequestVerifyReceiptSubscriptions.Call(callback, android_signature, android_signedData, (string) null, shortCode, "Androïd", subscriptionDataAndroid, (ReceiptAdditionalDataIOS) null, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Logs the race, leg and timestamp read from actionsData. It returns false without sending when
  /// the disconnected screen's network check fails. Otherwise it returns true only if
  /// RequestSendBoatAction.Call produced a request. The &amp;&amp; short-circuits, so no request is
  /// built while the check fails.
  /// </summary>
  public bool SendBoatActions(Action<ResponseSendBoatAction> callback, GSRequestData actionsData, Action<ResponseSendBoatAction> RCErrorHandler = null, Action<ResponseSendBoatAction> GSErrorHandler = null)
  {
    Debug.LogWarningFormat("SendBoatActions race {0}, leg {1}, ts {2}".ColorTo("ff4000ff"), (object) actionsData.GetInt("race_id"), (object) actionsData.GetInt("leg_num"), (object) actionsData.GetLong("ts"));
    return Singleton<DisconnectedScreen>.Instance.CheckNetwork() && RequestSendBoatAction.Call(callback, actionsData, RCErrorHandler, GSErrorHandler) != null;
  }

  [Obsolete("You should call GetFleet now")]
  public void GetOpponents(Action<ResponseGetOpponents> callback, int raceId, int legNum, Action<ResponseGetOpponents> RCErrorHandler = null, Action<ResponseGetOpponents> GSErrorHandler = null)
  {
    RequestGetOpponents.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  [Obsolete("You should call GetFleet now")]
  public void GetFollowees(Action<ResponseGetOpponents> callback, int raceId, int legNum, Action<ResponseGetOpponents> RCErrorHandler = null, Action<ResponseGetOpponents> GSErrorHandler = null)
  {
    RequestGetFollowees.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetFleet(Action<ResponseGetOpponents> callback, int raceId, int legNum, List<string> boatIds = null, Action<ResponseGetOpponents> RCErrorHandler = null, Action<ResponseGetOpponents> GSErrorHandler = null)
  {
    // Fetches the fleet, optionally limited to specific boat ids, and never applies a filter.
    RequestGetFleet.Call(callback, raceId, legNum, boatIds, (List<FleetFilter>) null, RCErrorHandler, GSErrorHandler);
  }

  public void GetNearestFleet(Action<ResponseGetOpponents> callback, int raceId, int legNum, Action<ResponseGetOpponents> RCErrorHandler = null, Action<ResponseGetOpponents> GSErrorHandler = null)
  {
    // The same fleet request with no boat ids and only the nearest filter.
    List<FleetFilter> filters = new List<FleetFilter>() { FleetFilter.nearest };
    RequestGetFleet.Call(callback, raceId, legNum, (List<string>) null, filters, RCErrorHandler, GSErrorHandler);
  }

  public void RefloatBoat(Action<ResponseRefloatBoat> callback, int raceId, int legNum)
  {
    // No error handlers can be supplied; both are passed as null.
    RequestRefloatBoat.Call(callback, raceId, legNum, (Action<ResponseRefloatBoat>) null, (Action<ResponseRefloatBoat>) null);
  }

  public void StartRecordAttempt(Action<ResponseStartRecordAttempt> callback, int raceId, int legNum, Action<ResponseStartRecordAttempt> RCErrorHandler = null, Action<ResponseStartRecordAttempt> GSErrorHandler = null)
  {
    RequestStartRecordAttempt.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void StopRecordAttempt(Action<ResponseStopRecordAttempt> callback, int raceId, int legNum, Action<ResponseStopRecordAttempt> RCErrorHandler = null, Action<ResponseStopRecordAttempt> GSErrorHandler = null)
  {
    RequestStoptRecordAttempt.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetEndRecordInfos(Action<ResponseGetRecordEndInfos> callback, int raceId, int legNum, bool isEventFinished, Action<ResponseGetRecordEndInfos> RCErrorHandler = null, Action<ResponseGetRecordEndInfos> GSErrorHandler = null)
  {
    RequestGetRecordEndInfos.Call(callback, raceId, legNum, isEventFinished, RCErrorHandler, GSErrorHandler);
  }

  public void ResetRecord(Action<ResponseResetRecord> callback, int raceId, int legNum, Action<ResponseResetRecord> RCErrorHandler = null, Action<ResponseResetRecord> GSErrorHandler = null)
  {
    RequestResetRecord.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void GetBoatTracks(Action<ResponseGetGhostTracks> callback, int raceId, int legNum, Action<ResponseGetGhostTracks> RCErrorHandler = null, Action<ResponseGetGhostTracks> GSErrorHandler = null)
  {
    RequestGetGhostTracks.Call(callback, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void CreateTeam(Action<ResponseCreateTeam> callback, string name, string badgeId, string desc, string type, string password = null, string country = null, int vsrMinLevel = 0, Action<ResponseCreateTeam> RCErrorHandler = null, Action<ResponseCreateTeam> GSErrorHandler = null)
  {
    // A null badge id is replaced by an empty string before sending; the other optional fields are
    // forwarded even when null.
    if (badgeId == null)
      badgeId = string.Empty;
    RequestCreateTeam.Call(callback, name, badgeId, desc, type, password, country, vsrMinLevel, RCErrorHandler, GSErrorHandler);
  }

  public void DisbandTeam(Action<ResponseDisbandTeam> callback, Action<ResponseDisbandTeam> RCErrorHandler = null, Action<ResponseDisbandTeam> GSErrorHandler = null)
  {
    RequestDisbandTeam.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void GetTeam(Action<ResponseGetTeam> callback, string teamId, Action<ResponseGetTeam> RCErrorHandler = null, Action<ResponseGetTeam> GSErrorHandler = null)
  {
    RequestGetTeam.Call(callback, teamId, RCErrorHandler, GSErrorHandler);
  }

  public void LeaveTeam(Action<ResponseLeaveTeam> callback, Action<ResponseLeaveTeam> RCErrorHandler = null, Action<ResponseLeaveTeam> GSErrorHandler = null)
  {
    RequestLeaveTeam.Call(callback, RCErrorHandler, GSErrorHandler);
  }

  public void ModifyTeam(Action<ResponseModifyTeam> callback, string name = null, string desc = null, string emblemTag = null, TeamAccessType? type = null, string accessKey = null, string country = null, int vsrLevel = 0, Action<ResponseModifyTeam> RCErrorHandler = null, Action<ResponseModifyTeam> GSErrorHandler = null)
  {
    // Every field is optional and forwarded as is, including the nullable access type.
    RequestModifyTeam.Call(callback, name, desc, emblemTag, type, accessKey, country, vsrLevel, RCErrorHandler, GSErrorHandler);
  }

  public void JoinTeam(Action<ResponseJoinTeam> callback, string teamId, string accessKey, Action<ResponseJoinTeam> RCErrorHandler = null, Action<ResponseJoinTeam> GSErrorHandler = null)
  {
    RequestJoinTeam.Call(callback, teamId, accessKey, RCErrorHandler, GSErrorHandler);
  }

  public void GetTeamList(Action<ResponseGetTeamList> callback, TeamSearchQueryData queryData, Action<ResponseGetTeamList> RCErrorHandler = null, Action<ResponseGetTeamList> GSErrorHandler = null)
  {
    RequestGetTeamList.Call(callback, queryData, RCErrorHandler, GSErrorHandler);
  }

  public void MakeTeamMemberCoach(Action<ResponseMakeTeamCoach> callback, string userId, Action<ResponseMakeTeamCoach> RCErrorHandler = null, Action<ResponseMakeTeamCoach> GSErrorHandler = null)
  {
    RequestMakeTeamCoach.Call(callback, userId, RCErrorHandler, GSErrorHandler);
  }

  public void BanTeamMember(Action<ResponseBanTeamMember> callback, string userId, Action<ResponseBanTeamMember> RCErrorHandler = null, Action<ResponseBanTeamMember> GSErrorHandler = null)
  {
    RequestBanTeamMember.Call(callback, userId, RCErrorHandler, GSErrorHandler);
  }

  public void RenewCurrentSubscription(string source, long originalPurchaseTSMS, string androidSignedData, string androidSignature, string iosReceipt, string shortCode, Action<ResponseRenewSubscription> callback = null, Action<ResponseRenewSubscription> RCErrorHandler = null, Action<ResponseRenewSubscription> GSErrorHandler = null)
  {
    // The argument order differs from this method's signature: the callback goes first into Call,
    // followed by source and the receipt data.
    RequestRenewSubscription.Call(callback, source, originalPurchaseTSMS, androidSignedData, androidSignature, iosReceipt, shortCode, RCErrorHandler, GSErrorHandler);
  }

  public void GetCommunityMessages(Action<ResponseGetCommunityMessages> callback, string lang, Action<ResponseGetCommunityMessages> RCErrorHandler = null, Action<ResponseGetCommunityMessages> GSErrorHandler = null)
  {
    RequestGetCommunityMessages.Call(callback, lang, RCErrorHandler, GSErrorHandler);
  }

  public void InviteToLeg(Action<ResponseInviteToLeg> callback, string userId, int raceId, int legNum, Action<ResponseInviteToLeg> RCErrorHandler = null, Action<ResponseInviteToLeg> GSErrorHandler = null)
  {
    RequestInviteToLeg.Call(callback, userId, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  public void RequestPOIs(int raceId, int legNum, string lang, Action<ResponseGetPOIs> callback = null, Action<ResponseGetPOIs> RCErrorHandler = null, Action<ResponseGetPOIs> GSErrorHandler = null)
  {
    RequestGetPOIs.Call(callback, raceId, legNum, lang, RCErrorHandler, GSErrorHandler);
  }

  public void RequestAdminLogUser(string source, string msg, int raceId = 0, int legNum = 0, string level = "info", Action<ResponseAdminLogForUser> callback = null, Action<ResponseAdminLogForUser> RCErrorHandler = null, Action<ResponseAdminLogForUser> GSErrorHandler = null)
  {
    // Sends a log line tagged with source and level; level defaults to "info" and race and leg to
    // 0.
    RequestAdminLogForUser.Call(callback, source, level, msg, raceId, legNum, RCErrorHandler, GSErrorHandler);
  }

  /// <summary>
  /// Builds, but does not send, a request to a named server callback. It returns null when the name
  /// or the secret key is empty. The host segment is "live" or "preview" depending on PreviewBuild.
  /// Without a form it builds a GET, with a form a POST. The caller has to send the UnityWebRequest
  /// and dispose of it.
  /// </summary>
  public static UnityWebRequest Callback(string name, string secretKey, WWWForm form = null)
  {
    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(secretKey))
      return (UnityWebRequest) null;
    string uriString = string.Format("https://{1}.{0}.gamesparks.net/callback/{1}/{2}/{3}", (object) (!GameSparksSettings.PreviewBuild ? "live" : "preview"), (object) "YOUR_GAMESPARKS_API_KEY", (object) name, (object) secretKey);
    if (form == null)
      return UnityWebRequest.Get(uriString);
    return UnityWebRequest.Post(uriString, form);
  }

  /// <summary>
  /// Returns null when RegexUtils rejects the email. Otherwise it posts the address as the "email"
  /// field to the "sendPassword" callback through Callback.
  /// </summary>
  public static UnityWebRequest CallbackResetPassword(string email)
  {
    if (!RegexUtils.IsValidEmail(email))
      return (UnityWebRequest) null;
    WWWForm wwwForm = new WWWForm();
    wwwForm.AddField("email", email);
    return GameSparksManager.Callback("sendPassword", "YOUR_CALLBACK_SECRET", wwwForm);
  }

  /// <summary>
  /// Logs the user out locally. It drops the cached player details and overwrites the stored
  /// credentials only when they are non-empty, so IsPlayerRegistered no longer finds an account. It
  /// resets the SDK session unless shouldResetGS is false.
  /// </summary>
  public void DisconnectUser(bool shouldResetGS = true)
  {
    Debug.LogWarning((object) "Disconnecting user".ColorTo("ffce00ff"));
    Game instance = Game.Instance;
    if ((UnityEngine.Object) instance != (UnityEngine.Object) null)
      instance.PlayerDetails = (DataPlayerDetails) null;
    if (!string.IsNullOrEmpty(PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, (string) null)))
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, (string) null);
    if (!string.IsNullOrEmpty(PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, (string) null)))
      PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, (string) null);
    if (!shouldResetGS)
      return;
    GameSparks.Core.GS.Reset();
  }

  /// <summary>
  /// A serializable wrapper so JsonUtility can turn the single mail field into JSON; ToString
  /// returns that JSON text.
  /// </summary>
  [Serializable]
  public struct RegisterUserData
  {
    public string mail;

    public RegisterUserData(string mel)
    {
      this.mail = mel;
    }

    public override string ToString()
    {
      return JsonUtility.ToJson((object) this);
    }
  }

  /// <summary>
  /// Carries the email and password that AuthenticateUser passes unchanged to
  /// RequestAuthenticateUserBasic.Call.
  /// </summary>
  [Serializable]
  public struct AuthenticateUserData
  {
    public string mail;
    public string password;

    public AuthenticateUserData(string uMail, string pass)
    {
      this.mail = uMail;
      this.password = pass;
    }
  }
}
