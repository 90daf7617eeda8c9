/*
 * Boots the app and keeps it running as one persistent root object that builds or finds every
 * manager in Awake and parents each under itself. When the Loading scene is reached, _Start picks
 * the screen resolution, seeds Unity's random generator, registers the game states and enters
 * StateLoginIn. The rest reacts to platform and session events: Escape, focus loss, pause and a
 * GameSparks session end. Each of these either pushes pending boat actions to the server, sends
 * the player back to StateLoginIn, or both.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using GameSparks.Core;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Prime31;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
  /// <summary>
  /// CheckFocus compares this against the seconds spent out of focus; reaching it sends the player
  /// to StateLoginIn rather than the lobby.
  /// </summary>
  const long ReturnToLobbyDelayS = 3600;  // 1 hour

  // Orange of the log messages (rrggbbaa, for StringExtension.ColorTo)
  public const string kColorOrange = "ff4000ff";
  
  public static DataServerSettings ServerSettings;

  /// <summary>
  /// Awake replaces this instance with a fresh ScreenData before calling Init.
  /// </summary>
  public ScreenData ScreenData = new ScreenData();

  public static DataFeatures Features;

  [HideInInspector] 
  public PlayerPreferences Preferences;
  
  public LocalStorage LocalStorage;  

  public static Game Instance { get; private set; }

  /// <summary>
  /// Forwards to PlayerManager; reads give null and writes are dropped until PlayerManager exists.
  /// </summary>
  public DataPlayerDetails PlayerDetails
  {
    get { return (PlayerManager != null)? PlayerManager.PlayerDetails : null; }
    set { if (PlayerManager != null) PlayerManager.PlayerDetails = value; }
  }

  private PermanentCurrencies m_permanentCurrencies;
  /// <summary>
  /// The setter clamps negatives to zero before refreshing the display, so setting -5 stores and
  /// shows 0.
  /// </summary>
  public int PermanentCredits
  {
    get { return m_permanentCurrencies.Credits; }
    set { m_permanentCurrencies.Credits = value < 0 ? 0 : value; CreditAmountDisplay.SetPermanent(m_permanentCurrencies.Credits);}
  }

  public SceneControllerVRO SceneController { get; private set; }
  public FSM FSM { get; private set; }
  public PlayersManager PlayersManager { get; private set; }
  public Localizator     Localizator   { get; private set; }
  public PlayerManager   PlayerManager { get; private set; }

  public IWindManager WindsManager { get; private set; }
  public VPPDataManager VPPDataManager { get; private set; }
  public PredictionManager PredictionManager { get; private set; }
  public RaceListManager RaceListManager { get; private set; }
  public BundleManager BundleManager { get; private set; }

  public AnalyticsManager AnalyticsManager { get; private set; }
  public GameSparksManager GameSparksManager { get; private set; }

	public static Action<DataServerSettings> OnServerSettingsUpdated = null;

  public Purchaser Purchaser { get; private set; }

  public RatingManager RatingManager { get; private set; }

  public ReducedModeManager ReducedModeManager { get; private set; }

  /// <summary>
  /// Static, so it outlives scene loads and marks that the first Game has claimed Instance.
  /// </summary>
  static bool m_isCreated = false;

  /// <summary>
  /// Set when focus is lost and read by CheckFocus; it stays 0 until the first focus loss.
  /// </summary>
  long m_OutOfFocusTimeSeconds;

  /// <summary>
  /// Runs once per Game object, but only the first one survives; all managers must exist before
  /// _Start, which the Loading scene triggers.
  /// </summary>
  void Awake()
  {
    // Patch anti duplicate
    if (!m_isCreated)
    {
      // The first instance persists across scenes and becomes Instance. A later copy, for example
      // from reloading a scene that contains a Game, is destroyed before it can initialise
      // anything.
      DontDestroyOnLoad(gameObject);
      m_isCreated = true;
      Instance = this;
    }
    else
    {
      DestroyImmediate(gameObject);
      return;
    }
    Screen.sleepTimeout = SleepTimeout.NeverSleep;

    ScreenData = new ScreenData();
    ScreenData.Init();

    ServerSettings.FromDefault();

    Features.FromDefault();

    // This setting tells Mono's XmlSerializer not to generate serializer code and to keep using
    // reflection.
    Environment.SetEnvironmentVariable("MONO_XMLSERIALIZER_THS", "no");

		Preferences       = PlayerPreferences.Load();

    // Each manager below follows the same pattern: reuse a tagged object in the scene, otherwise
    // instantiate its prefab from Resources. It is then renamed, kept across scene loads and
    // parented under this object, so one copy is shared for the whole session.
    LocalStorage = new LocalStorage(null);

    // Init scene controller
    GameObject goSceneController = GameObject.FindGameObjectWithTag("SceneController");
    SceneController = (goSceneController != null)? goSceneController.GetComponent<SceneControllerVRO>() : null;
    if (SceneController == null)
    {
      goSceneController = (GameObject)Instantiate(Resources.Load("Prefabs/Scene/SceneController"));
      SceneController = goSceneController.GetComponent<SceneControllerVRO>();
    }
    SceneController.name = "SceneController";
    DontDestroyOnLoad(SceneController);
    goSceneController.transform.SetParent(gameObject.transform);

    // Init main fsm
    GameObject goFSM = GameObject.FindGameObjectWithTag("FSM");
    FSM = (goFSM != null)? goFSM.GetComponent<FSM>() : null;
    if (FSM == null)
    {
      goFSM = (GameObject)Instantiate(Resources.Load("Prefabs/Game/FSM"));
      FSM = goFSM.GetComponent<FSM>();    
    }
    FSM.name = "MainFSM";
    DontDestroyOnLoad(FSM);
    goFSM.transform.parent = gameObject.transform;
    
    // Init PlayersManager
    PlayersManager = new PlayersManager();

    // Init Localizator
    GameObject goLocalizator = GameObject.FindGameObjectWithTag("Localizator");
    Localizator = (goLocalizator != null)? goLocalizator.GetComponent<Localizator>() : null;
    if (Localizator == null)
    {
      goLocalizator = (GameObject)Instantiate(Resources.Load("Prefabs/Game/Localizator"));
      Localizator = goLocalizator.GetComponent<Localizator>();    
    }
    Localizator.name = "Localizator";
    // A language saved under InterfaceLanguage takes precedence; otherwise the system language is
    // used.
    Localizator.SwitchLanguage(PlayerPrefs.HasKey("InterfaceLanguage") ? PlayerPrefs.GetString("InterfaceLanguage") : Languages.System);
    DontDestroyOnLoad(Localizator);
    goLocalizator.transform.parent = gameObject.transform;

		// Init PlayerManager
		GameObject goPlayerManager = GameObject.FindGameObjectWithTag("PlayerManager");
		PlayerManager = (goPlayerManager != null)? goPlayerManager.GetComponent<PlayerManager>() : null;
		if (PlayerManager == null)
		{
			goPlayerManager = (GameObject)Instantiate(Resources.Load("Prefabs/Player/PlayerManager"));
			PlayerManager = goPlayerManager.GetComponent<PlayerManager>();
		}
		PlayerManager.name = "PlayerManager";
		DontDestroyOnLoad(PlayerManager);
		goPlayerManager.transform.parent = gameObject.transform;

    // Init VPPDataManager
		GameObject goVPPDataManager = GameObject.FindGameObjectWithTag("VPPDataManager");
		VPPDataManager = (goVPPDataManager != null)? goVPPDataManager.GetComponent<VPPDataManager>() : null;
		if (VPPDataManager == null)
		{
			goVPPDataManager = (GameObject)Instantiate(Resources.Load("Prefabs/Winds/VPPDataManager"));
			VPPDataManager = goVPPDataManager.GetComponent<VPPDataManager>();
		}
		VPPDataManager.name = "VPPDataManager";
		DontDestroyOnLoad(VPPDataManager);
		goVPPDataManager.transform.parent = gameObject.transform;

    // Init PredictionManager
  	GameObject goPredictionManager = GameObject.FindGameObjectWithTag("PredictionManager");
    PredictionManager = (goPredictionManager != null) ? goPredictionManager.GetComponent<PredictionManager>() : null;
		if (PredictionManager == null)
		{
			goPredictionManager = (GameObject)Instantiate(Resources.Load("Prefabs/Map/Prediction/PredictionManager"));
      PredictionManager = goPredictionManager.GetComponent<PredictionManager>();
		}
		PredictionManager.name = "PredictionManager";
		DontDestroyOnLoad(PredictionManager);
		goPredictionManager.transform.parent = gameObject.transform;

    // Init RaceListManager
    GameObject goRaceListManager = new GameObject("RaceListManager");
    RaceListManager = goRaceListManager.AddComponent<RaceListManager>();
    goRaceListManager.transform.parent = gameObject.transform;

    // Init BundleManager
    GameObject goBundleManager = new GameObject("BundleManager");
    BundleManager = goBundleManager.AddComponent<BundleManager>();  
    goBundleManager.transform.parent = gameObject.transform;

    // Init AnalyticsManager
    GameObject goAnalyticsManager = new GameObject("AnalyticsManager");
    AnalyticsManager = goAnalyticsManager.AddComponent<AnalyticsManager>();
    goAnalyticsManager.transform.parent = gameObject.transform;

    // Init GameSparksManager    
    GameObject goGameSparksManager = new GameObject("GameSparksManager");
    GameSparksManager = goGameSparksManager.AddComponent<GameSparksManager>();
    goGameSparksManager.transform.parent = gameObject.transform;

    //Debug
    global::GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;

    GameObject goRatingManager = new GameObject("RatingManager");
    RatingManager = goRatingManager.AddComponent<RatingManager>();
    goRatingManager.transform.parent = gameObject.transform;

        // Init Purchaser    
        GameObject goMobilePurchaser = new GameObject("MobilePurchaser");
        Purchaser = goMobilePurchaser.AddComponent<Purchaser>();
        goMobilePurchaser.transform.parent = gameObject.transform;

    // Init ReducedModeManager
    GameObject goReducedModeManager = new GameObject("ReducedModeManager");
    ReducedModeManager = goReducedModeManager.AddComponent<ReducedModeManager>();
    goReducedModeManager.transform.parent = gameObject.transform;

    // Session termination is routed to _OnSessionTerminated, which logs out and returns to login.
    SessionTerminatedMessage.Listener = _OnSessionTerminated;

    // Startup needs the Loading scene. If it is not current, _Start waits for the next
    // scene-loaded signal, and a change to Loading is requested only when one is not already
    // pending.
    if (SceneController.CurrSceneName != "Loading") 
    {
      SceneController.SignalOnSceneLoaded += _Start;
      if (SceneController.NextSceneName != "Loading")
      {
        SceneController.ChangeScene("Loading", true, true, false);
      }
    }
    else _Start();
  }

  void OnUserDetailsLoaded(DataPlayerDetails playerDetails) 
  {
    Debug.LogFormat("User loaded : {0}".ColorTo("addb00ff"), playerDetails.DisplayName);
  }

  /// <summary>
  /// Unsubscribes itself first, so later scene loads do not rerun the setup.
  /// </summary>
  void _Start(string scene = null)
  {
    SceneController.SignalOnSceneLoaded -= _Start;

    _SetResolutionAndTargetFramerate();

    // The seed is built from the current UTC second, minute, day, month and year, so it changes
    // from second to second between launches.
    int seed = System.DateTime.UtcNow.Second + 100 * System.DateTime.UtcNow.Minute + 10000 * System.DateTime.UtcNow.Day + 1000000 * System.DateTime.UtcNow.Month + 100000000 * System.DateTime.UtcNow.Year;

    UnityEngine.Random.InitState(seed);

    // Stays subscribed, so _CheckWindsManager runs on every later scene load.
    SceneController.SignalOnSceneLoaded += _CheckWindsManager;

    // Init game states
    FSM.AddState(new StateLoginIn());
    FSM.AddState(new StateInLobby());
    FSM.AddState(new StateEnterRace());
    FSM.AddState(new StateInGameLoading());
    FSM.AddState(new StateInGame());
    FSM.AddState(new StateInViewer());

    // Init default state
		FSM.ChangeState("StateLoginIn", null, false);
	}

  /// <summary>
  /// Escape has two outcomes. On the login state, or with no state, an unauthenticated user is
  /// disconnected and login is re-entered. Every other case pushes boat actions, saves the rank if
  /// in a race and falls back from the current state.
  /// </summary>
  void Update()
  {
    if (FSM == null) return;

    if (Input.GetKeyDown(KeyCode.Escape))
    {
      if (FSM.CurrState == null || FSM.CurrState is StateLoginIn) 
      {
        // if logged in, replace by logout and allow to stack a new state on this one
        if (!GS.Authenticated)
        {
          // Force logout to allow user to login again
          if (GameSparksManager != null) GameSparksManager.DisconnectUser(true);

          FSM.ChangeState("StateLoginIn", null, true);

          return;
        }
      }

      // Fallback to lobby state...
      OnRaceQuit(true);
      FSM.FallbackState(null, null);
    }
  }

  /// <summary>
  /// Sends one admin log line tagged with a short state name. Race states also report their race id
  /// and leg number; other states send 0 for both, and an unknown or null state is named "?".
  /// </summary>
  void LogState(string source, string msg)
  {
    if (GameSparksManager == null) return;

    State currState = FSM.CurrState;

    int raceId = 0;
    int legNum = 0;

    string currStateName = "?";
    if (currState is StateInGame)
    {
      currStateName = "InGame";

      var enterRaceData = (currState as StateInGame).EnterRaceData;
      raceId = enterRaceData.RaceId;
      legNum = enterRaceData.LegNum;
    }
    else if (currState is StateInGameLoading)
    {
      currStateName = "InGameLoading";

      var enterRaceData = (currState as StateInGameLoading).EnterRaceData;
      raceId = enterRaceData.RaceId;
      legNum = enterRaceData.LegNum;
    }
    else if (currState is StateEnterRace)
    {
      currStateName = "EnterRace";

      var enterRaceData = (currState as StateEnterRace).EnterRaceData;
      raceId = enterRaceData.RaceId;
      legNum = enterRaceData.LegNum;
    }
    else if (currState is StateInViewer)
    {
      currStateName = "InViewer";

      var enterRaceData = (currState as StateInViewer).EnterRaceData;
      raceId = enterRaceData.RaceId;
      legNum = enterRaceData.LegNum;
    }
    else if (currState is StateInLobby) 
    {
      currStateName = "InLobby";
    }
    else if (currState is StateLoginIn) 
    {
      currStateName = "LoginIn";
    }

    string fullMsg = string.Format("State: {0}, msg: {1}", currStateName, msg);
    GameSparksManager.RequestAdminLogUser(source, fullMsg, raceId, legNum, "info", null, null, null);
  }

  /// <summary>
  /// On losing focus, pending boat actions are pushed without refreshing the action list and the
  /// time is stored. On regaining focus, CheckFocus decides whether to return to login.
  /// </summary>
  void OnApplicationFocus(bool focusStatus)
  {
    LogState("Game:OnApplicationFocus", "FocusStatus: " + focusStatus);

    // Force refresh BoatActionsManager on out of focus
    if (!focusStatus)
    {
      var boatActionsManager = Singleton<BoatActionsManager>.Instance;
      if (boatActionsManager != null)
      {
        boatActionsManager.ForceServerUpdate(false);
      }
      m_OutOfFocusTimeSeconds = TimeUtils.UnixTimeStampNowServer;
    }
    else
    {
      CheckFocus();      
    }
  }

  /// <summary>
  /// The login screen is exempt from both the disconnect checks and the timeout.
  /// </summary>
  void CheckFocus()
  {
        bool checkAvailable = !(FSM.CurrState is StateLoginIn);

    // DisconnectedScreen Checking purpose
    var disconnectedScreen = Singleton<DisconnectedScreen>.Instance;
    if (disconnectedScreen != null) disconnectedScreen.CanCheckGS = checkAvailable;
    
    long currTimeSeconds = TimeUtils.UnixTimeStampNowByTicks;
    // Before any focus loss the stored time is 0, so the delta equals the whole current timestamp
    // and passes the one-hour limit.
    long deltaSeconds = currTimeSeconds - m_OutOfFocusTimeSeconds;
    // Return to Lobby if out focus delay passed an go back to login if we are not at the login screen.
    if (checkAvailable && deltaSeconds >= ReturnToLobbyDelayS)
    {
      Debug.LogFormat("[_CheckPauseTime] Pause max delay passed, going back to login".ColorTo("7a92ffff"));
      // Boat actions are forced to the server only when GameSparks is available and authenticated.
      _BackToLoginIn(GS.Available && GS.Authenticated);
    }
  }

  void _BackToLoginIn(bool shouldForceBoatActionUpdate = true)
  {
    if (shouldForceBoatActionUpdate)
    {
      var boatActionsManager = Singleton<BoatActionsManager>.Instance;
      if (boatActionsManager != null)
      {
        boatActionsManager.ForceServerUpdate(false);
      }
    }
    var popupManager = Singleton<LobbyPopupManager>.Instance;
    // Close all popup
    if (popupManager != null)
    {
      popupManager.CloseAllPopups();
    }

    // Skips the state change if the FSM has not been initialised yet, for example when focus
    // returns during startup.
    if (FSM.IsInitialized) FSM.ChangeState("StateLoginIn", null, true);
  }

  /// <summary>
  /// Pausing behaves like leaving a race, except that the boat action list is not refreshed.
  /// </summary>
  void OnApplicationPause(bool pauseStatus)
  {
    LogState("Game:OnApplicationPause", "PauseStatus: " + pauseStatus);

    if (pauseStatus)
    {
      OnRaceQuit(false);
    }
  }

  /// <summary>
  /// First pushes pending boat actions to the server. Then, only in normal mode (or with no
  /// ReducedModeManager), while in StateInGame with a local rank above 0, it logs the rank, race,
  /// leg and server time as Game_SaveLastRank. The response is ignored.
  /// </summary>
  public void OnRaceQuit(bool shouldRefreshActionList = true)
  {
    var boatActionsManager = Singleton<BoatActionsManager>.Instance;
    if (boatActionsManager != null)
    {
      boatActionsManager.ForceServerUpdate(shouldRefreshActionList);
    }

    var stateInGame = FSM.CurrState as StateInGame;
    {
      var game = Instance;
      var reducedModeManager = (game != null) ? game.ReducedModeManager : null;
      if (reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
      {
      if (stateInGame != null && Singleton<RankingDisplay>.Instance != null && Singleton<RankingDisplay>.Instance.localRank > 0)
      {
        new LogEventRequest().SetEventKey("Game_SaveLastRank")
        .SetEventAttribute("race_id", stateInGame.RaceInfos.raceId)
        .SetEventAttribute("leg_num", stateInGame.RaceInfos.legNum)
        .SetEventAttribute("rank", Singleton<RankingDisplay>.Instance.localRank)
        .SetEventAttribute("ts", TimeUtils.UnixTimeStampNowServer)
        .Send(response => { });
      }
    }
    }
  }

  public void ChangeState(string newState)
  {
    FSM.ChangeState(newState, null, false);
  }

  /// <summary>
  /// Returns false without changing anything when no GlobalBlocker singleton exists.
  /// </summary>
  public bool SetGlobalBlockerVisible(bool value)
  {
    Debug.LogFormat("SetGlobalBlockerVisible {0}".ColorTo("addb00ff"), value);
    GlobalBlocker blocker = Singleton<GlobalBlocker>.Instance;
    if (blocker == null) return false;
      
    if (value) blocker.Show();
    else blocker.Hide();

    return true;
  }

  public void CancelBoatStateRefresh()
  {
    // Stopping by string only affects coroutines started on this component with the same string
    // name.
    StopCoroutine("_ForceRefreshManagerUpdate");
  }

  /// <summary>
  /// The default renders at two thirds of native resolution. iPhones above model 8 get full
  /// resolution. iPads above model 5 and some newer Adreno or Mali GPUs get the ratio from
  /// _GetOptimalResolutionRatio.
  /// </summary>
  void _SetResolutionAndTargetFramerate()
  {
    Resolution currResolution = Screen.currentResolution;

    string deviceModel = SystemInfo.deviceModel.ToLower();
    Debug.LogFormat("Device model : {0}".ColorTo("7a92ffff"), deviceModel);

    float resolutionRatio = 0.6666667f;
    if (!string.IsNullOrEmpty(deviceModel))
    {
      int index;
      int val;
      if (deviceModel.IndexOf("iphone") == 0)
      {
        // Parses the major model number, e.g. "iphone10,3" leaves "10,3", cut at the comma gives
        // 10, which exceeds 8, so ratio becomes 1. A model string without a comma yields an empty
        // number and keeps the default.
        var num = deviceModel.Substring("iphone".Length);
        index = num.IndexOf(",");
        num   = (index > -1)? num.Substring(0, index) : String.Empty;
        if (int.TryParse(num, out val) && val > 8) resolutionRatio = 1f;
      }
      else if (deviceModel.IndexOf("ipad") == 0)
      {
        var num = deviceModel.Substring("ipad".Length);
        index = num.IndexOf(",");
        num   = (index > -1)? num.Substring(0, index) : String.Empty;
        if (int.TryParse(num, out val) && val > 5)
        {
          resolutionRatio = _GetOptimalResolutionRatio();
        }
      }
      else
      {
        string graphicDeviceName = SystemInfo.graphicsDeviceName.ToLower();
        Debug.LogFormat("Graphic device name : {0}".ColorTo("7a92ffff"), graphicDeviceName);

        Match match = null;

        if (graphicDeviceName.Contains("adreno"))
        {
          // Takes the last three-digit group, e.g. "adreno (tm) 530" gives 530: first digit 5,
          // then (530-500)/10 = 3 ≥ 2, so it qualifies; 610 gives 6 then 1 and keeps the default.
          // When nothing matches the value is empty, TryParse fails and the default stays.
          match = Regex.Match(graphicDeviceName, "[^\\d]?(\\d{3})[^\\d]?");
          string num = (match != null && match.Groups != null && match.Groups.Count > 0) ? match.Groups[match.Groups.Count - 1].Value : String.Empty;
          if (int.TryParse(num, out val))
          {
            var firstDigit = Mathf.Floor(val / 100f);
            if (firstDigit >= 5)
            {
              firstDigit = (val - firstDigit * 100) / 10;
              if (firstDigit >= 2)
              {
                resolutionRatio = _GetOptimalResolutionRatio();
              }
            }
          }
        }
        else if (graphicDeviceName.Contains("mali"))
        {
          // Takes the two digits after "g", e.g. "mali-g76" gives 76 whose first digit 7
          // qualifies, while "mali-g52" keeps the default.
          match = Regex.Match(graphicDeviceName, "[^\\d]?g(\\d{2})[^\\d]?");
          string num = (match != null && match.Groups != null && match.Groups.Count > 0) ? match.Groups[match.Groups.Count - 1].Value : String.Empty;
          if (int.TryParse(num, out val))
          {
            var firstDigit = Mathf.Floor(val / 10f);
            var secondDigit = val - firstDigit * 10;
            if (firstDigit >= 7)
            {
              {
                resolutionRatio = _GetOptimalResolutionRatio();
              }
            }
          }
        }
      }
    }

    Debug.LogFormat("Resolution ratio : {0}", resolutionRatio);
    // Only a ratio other than 1 triggers SetResolution, which scales native width and height,
    // rounds down and stays fullscreen.
    if (resolutionRatio != 1f)
    {
      Screen.SetResolution(Mathf.FloorToInt(currResolution.width * resolutionRatio), Mathf.FloorToInt(currResolution.height * resolutionRatio), true);
    }

    // -1 leaves the frame rate to the platform default.
    Application.targetFrameRate = -1;
  }

  /// <summary>
  /// Caps height at 1200 pixels on screens narrower than 16:9 and at 1080 elsewhere; at or below
  /// the cap it returns 1. For example 2048x1536 gives 1200/1536 = 0.78125, 2960x1440 gives 0.75,
  /// and 2340x1080 gives 1. The initial 4/6 is always overwritten.
  /// </summary>
  float _GetOptimalResolutionRatio()
  {
    float res = 4f / 6f;

    Resolution currResolution = Screen.currentResolution;

    float height      = (float)currResolution.height;
    float aspectRatio = currResolution.width / height;

    if (aspectRatio < (16f / 9f))
    {
      // Ipad...
      if (height > 1200) res = 1200f / height;
      else               res = 1f;
    }
    else
    {
      // Everything else...
      if (height > 1080)  res = 1080f / height;
      else                res = 1f;
    }
    
    return res;
  }

  /// <summary>
  /// Acts only when the InGame scene loads. With interpolated set to true, an existing
  /// WindsManagerInterpolated is kept. Any other manager is destroyed and replaced by the
  /// interpolated prefab, which persists under this object.
  /// </summary>
  void _CheckWindsManager(string scene)
  {
    if (scene != "InGame") return;

    bool interpolated = true;
    if (interpolated) {
      if (WindsManager is WindsManagerInterpolated) return;
      else if (WindsManager != null) Destroy(WindsManager.gameObject);
    }
    else {
      if (WindsManager is WindsManager) return;
      else if (WindsManager != null) Destroy(WindsManager.gameObject);
    }
    GameObject go = (GameObject)Instantiate(Resources.Load(interpolated ? "Prefabs/Winds/WindsManagerInterpolated" : "Prefabs/Winds/WindsManager"));
    IWindManager manager;
    if (interpolated) manager = go.GetComponent<WindsManagerInterpolated>();
    else manager = go.GetComponent<WindsManager>();
    
    WindsManager = manager;
    WindsManager.name = "WindsManager";
    DontDestroyOnLoad(go);
    go.transform.parent = gameObject.transform;
  }

  // Session handling

  void _OnSessionTerminated(SessionTerminatedMessage message)
  {
    // Closes every popup, shows the disconnected notice and logs out, then clears the cached wind
    // timestamps and returns to login.
    Debug.LogWarning("Session terminated".ColorTo("ffce00ff"));

    var popupManager = Singleton<LobbyPopupManager>.Instance;
    if (popupManager != null)
    {
    popupManager.CloseAllPopups();
    popupManager.TryOpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly,
      "vro.app.general.Disconnected","Disconnected","vro.app.general.YouveBeenDisconnected" ,"You have been disconnected, please try to log in again", true, null, null,
      _OnPopupDisconnectedClosed), 2f);
    }

    // Logout without clear
    string email = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty);
    string password = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, string.Empty);
    GameSparksManager.DisconnectUser(true);
    if (!string.IsNullOrEmpty(email)) PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, email);
    if (!string.IsNullOrEmpty(password)) PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, password);

    // Empty cache to force server request
    PlayerPrefs.SetString(WindPlayerPrefKeys.EndTimestampsKey, string.Empty);

    FSM.ChangeState("StateLoginIn", null, true);
  }

  /// <summary>
  /// Quits the application when Game, its FSM or its scene controller is missing.
  /// </summary>
  void _OnPopupDisconnectedClosed(bool result)
  {
    Game game = Game.Instance;
    if (game == null) { Application.Quit(); return; }

    SceneControllerVRO sceneController = game.SceneController;
    FSM fsm = game.FSM;
    if (fsm == null || sceneController == null) { Application.Quit(); return; }

    Debug.LogWarning("sceneController.CurrSceneName: " + sceneController.CurrSceneName);
    Debug.LogWarning("sceneController.NextSceneName: " + sceneController.NextSceneName);
    Debug.LogWarning("( fsm.CurrState is StateLoginIn ): " + ( fsm.CurrState is StateLoginIn ));
    // && binds tighter than ||: login is re-entered when neither the current nor the pending scene
    // is Loading, or whenever the state is not already StateLoginIn.
    if (sceneController.CurrSceneName != "Loading" && sceneController.NextSceneName != "Loading" ||
        !( fsm.CurrState is StateLoginIn )) FSM.ChangeState("StateLoginIn", null, true);    
  }
}
