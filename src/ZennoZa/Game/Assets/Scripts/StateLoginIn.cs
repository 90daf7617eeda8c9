/*
 * Runs the login step before the lobby. It waits for GameSparks to be available and moves to the
 * Loading scene. It then reuses player details already present or waits for them, loads the
 * interface language and sends the language code to the server once per user. Finally it goes to
 * the tutorial, a state pushed by the reconnection manager, or StateInLobby. Unauthenticated users
 * get a welcome popup and the state waits there. A countdown in Update can hold the next step
 * until a minimum time has passed. Each callback is removed before being added, so it is
 * subscribed at most once.
 */
using UnityEngine;
using GameSparks.Core;
using Services.GameSparks;
using System.Collections.Generic;

public class StateLoginIn : State
{
    public StateLoginIn():base("StateLoginIn") { }

    public PlayerPreferences Prefs;
    /// <summary>
    /// Minimum seconds before leaving, used when _Load sets the countdown.
    /// </summary>
    const float m_minTimeS = 3.0f;
    /// <summary>
    /// Countdown checked by _NextStep. When no move is pending, Update lowers it each frame and
    /// clamps it at zero.
    /// </summary>
    float m_remainingTimeS = m_minTimeS;
    bool m_shouldGoToNextState;
    bool m_hasPopupWelcomeBeenShown;

    int m_pushedRaceId;     // the race to go to once logged in (an event of the in-game settings)
    int m_pushedLegNum;     // the leg it is on

    public override void Begin(object arg = null)
    {
        RaceLegInfos pushedLeg = arg as RaceLegInfos;
        // Without a leg argument both fields stay 0, and _NextStep then pushes no race into the
        // lobby.
        m_pushedRaceId = pushedLeg != null ? pushedLeg.raceId : 0;
        m_pushedLegNum = pushedLeg != null ? pushedLeg.legNum : 0;
        if (!Singleton<DisconnectedScreen>.Instance.CheckNetwork())
        {
            return;
        }
        Singleton<DisconnectedScreen>.Instance.CanCheckGS = false;

        // Starts at zero, so unless _Load sets the minimum time, _NextStep proceeds without
        // waiting.
        m_remainingTimeS = 0;
        m_shouldGoToNextState = false;
        // reset ProblemDisplayedStatus logics
        if (RaceLauncherButton.ProblemDisplayedStatuses == null)
        {
            RaceLauncherButton.ProblemDisplayedStatuses = new Dictionary<string, ProblemDisplayedStatus>();
        }
        else
        {
            RaceLauncherButton.ProblemDisplayedStatuses.Clear();
        }

        if (Singleton<LobbyPopupManager>.Instance != null)
        {
            Singleton<LobbyPopupManager>.Instance.IsBlockerClickEnabled = false; //this will be reactivated by user or when starting the game normally
        }

        if (Singleton<LoadingScreen>.Instance != null)
        {
            var popupManager = Singleton<LobbyPopupManager>.Instance;
            // The loading progress is hidden when a popup is already open.
            bool showLoadingProgress = (popupManager == null || !popupManager.IsAnyPopupOpen);
            Singleton<LoadingScreen>.Instance.gameObject.SetActive(showLoadingProgress);
        }

        Prefs = Game.Instance.Preferences;

        // Removing first avoids a duplicate subscription. When GameSparks is already available,
        // the handler runs immediately.
        GS.GameSparksAvailable -= _OnGSAvailable;
        if (GS.Available)
        {
            _OnGSAvailable(true);
        }
        else
        {
            GS.GameSparksAvailable += _OnGSAvailable;
        }
    }

    public override void End()
    {
        m_hasPopupWelcomeBeenShown = false;
        GS.GameSparksAvailable -= _OnGSAvailable;

        if (Singleton<LobbyPopupManager>.Instance != null)
        {
            Singleton<LobbyPopupManager>.Instance.IsBlockerClickEnabled = true;
        }
    }

    public override void Update()
    {
        if(m_shouldGoToNextState)
        {
            // Example: _Load set 3.0 s and the language finished loading 1.2 s later, leaving 1.8
            // s. This branch keeps subtracting frame time and calls _NextStep once the value
            // reaches zero or below.
            m_remainingTimeS -= Time.deltaTime;
            if (m_remainingTimeS > 0)
            {
                return;
            }
            _NextStep();
        }
        else
        {
            // Time spent before _NextStep first runs also counts against the minimum.
            m_remainingTimeS -= Time.deltaTime;
            if (m_remainingTimeS < 0)
            {
                m_remainingTimeS = 0;
            }
        }

    }

    void _OnGSAvailable(bool available)
    {
        // A false notification keeps the subscription, so a later true one still proceeds.
        if (!available)
        {
            return;
        }
        GS.GameSparksAvailable -= _OnGSAvailable;

        Game game = Game.Instance;
        if (game == null)
        {
            // Game stopped ?
            return;
        }
        game.SceneController.SignalOnSceneLoaded -= _Load;
        if (game.SceneController.CurrSceneName == "Loading")
        {
            _Load("Loading");
        }
        else
        {
            game.SceneController.SignalOnSceneLoaded += _Load;
            // Does not request the Loading scene again if a change to it is already under way. The
            // previous scene is destroyed only when the state machine had a previous state.
            if (game.SceneController.NextSceneName != "Loading")
            {
                bool destroyPreviousScene = (FSM.PrevState != null);
                game.SceneController.ChangeScene("Loading", destroyPreviousScene, destroyPreviousScene);
            }
        }
    }

    void _Load(string scene = null)
    {
        Game.Instance.SceneController.SignalOnSceneLoaded -= _Load;
        // The handler is already unsubscribed, so a load of any other scene ends this path.
        if (scene != "Loading")
        {
            return;
        }

        GameSparksManager.OnUserDetailsLoaded -= _OnUserDetailsLoaded;
        // Player details with an id mean a session already exists, so _OnUserDetailsLoaded runs
        // directly instead of waiting for the event.
        if (Game.Instance.PlayerDetails != null 
            && !string.IsNullOrEmpty(Game.Instance.PlayerDetails.Id))
        {
            // Session reuse case (user already logged in on this instance)
            if ((Singleton<LoadingScreen>.Instance != null)
                && (Singleton<LoadingScreen>.Instance.gameObject != null)
                && !Singleton<LoadingScreen>.Instance.gameObject.activeSelf)
            {
                // Loading screen was hidden, no loading ? => Hidding welcome popup
                _HideWelcomePopup();
                // We can go to next state straight away because user is already logged on this instance
                m_remainingTimeS = 0;
            }
            else
            {
                m_remainingTimeS = m_minTimeS;
            }
            _OnUserDetailsLoaded(Game.Instance.PlayerDetails);
        }
        else
        {
            // Without details, the event drives the rest. An authenticated session only arms the
            // minimum time and waits.
            GameSparksManager.OnUserDetailsLoaded += _OnUserDetailsLoaded;
            // A saved interface language takes priority over the system language.
            string language = PlayerPrefs.HasKey("InterfaceLanguage") ? PlayerPrefs.GetString("InterfaceLanguage") : Localizator.GetSystemLanguage().ToUpper();
            language = Languages.setApproved(language);
            // Disconnected (new instance or logout)
            if (!GS.Authenticated)
            {
                Localizator loc = Game.Instance.Localizator;
                // System language is used as default for initial sign up popup (relevant for temporary users only)
                loc.SwitchLanguage(language);
                // After the language loads, the welcome popup opens. No next step is triggered
                // here.
                loc.Load(language, 50, () =>
                {
                    _ShowWelcomePopup();
                });
            }
            else
            {
                m_remainingTimeS = m_minTimeS;
                Debug.LogWarning("GS ID: " + GS.GSPlatform.UserId);
            }
        }
    }

    void _ShowWelcomePopup()
    {
        // Open popup
        if (!Singleton<LobbyPopupManager>.Instance.IsPopupOpen<OverlayPopupWelcome>("PopupWelcome"))
        {
            Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupWelcome");
        }

        if ((Singleton<LoadingScreen>.Instance != null)
            && (Singleton<LoadingScreen>.Instance.gameObject != null)
            && Singleton<LoadingScreen>.Instance.gameObject.activeSelf)
        {
            Singleton<LoadingScreen>.Instance.gameObject.SetActive(false);
        }

        m_hasPopupWelcomeBeenShown = true;

        Game.Instance.SceneController.FadeOut();
    }

    void _HideWelcomePopup()
    {
        if (Singleton<LobbyPopupManager>.Instance == null)
        {
            return;
        }
        OverlayPopupBase popupWelcome = Singleton<LobbyPopupManager>.Instance.FindPopupByTag("PopupWelcome");
        if ((popupWelcome != null) && popupWelcome.IsOpen)
        {
            popupWelcome.Close();
        }
    }

    void _OnUserDetailsLoaded(DataPlayerDetails playerDetails)
    {
        GameSparksManager.OnUserDetailsLoaded -= _OnUserDetailsLoaded;

        // A saved interface language takes priority over the player's country.
        string language = PlayerPrefs.HasKey("InterfaceLanguage") ? PlayerPrefs.GetString("InterfaceLanguage") : playerDetails.Location.Country;
        language = Languages.setApproved(language);

        Game.Instance.Localizator.SwitchLanguage(language);
        Debug.LogFormat("[StateLoginIn] Player {1} loaded with country {0}".ColorTo(ColorType.Warning), language, playerDetails.DisplayName);
        // If loading throws, the welcome popup is shown and _NextStep is not called from here.
        try
        {
            Game.Instance.Localizator.Load(language, 50, _TrySendUserInfosForLang);
        }
        catch (System.Exception e)
        {
            Debug.LogFormat("Error loading portal localization : {0}".ColorTo(ColorType.Error), e.Message);
            _ShowWelcomePopup();
        }
    }

    void _TrySendUserInfosForLang()
    {
        Game game = Game.Instance;
        var reducedModeManager = (game != null) ? game.ReducedModeManager : null;
        // The code is sent only in normal mode or when no reduced mode manager exists. Every
        // outcome that sends nothing falls through to _NextStep.
        if ((reducedModeManager == null) || (reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal))
        {
            const string sentOnceKeyBase = "langSentToServerOnce_{0}";
            string prefKey = null;
            // The per-user key holds 1 once a send has been confirmed. prefKey is assigned only
            // when the earlier conditions pass, which the log below reports.
            if (GS.Authenticated && (GS.GSPlatform != null) && !string.IsNullOrEmpty(GS.GSPlatform.UserId)
                && PlayerPrefs.GetInt(prefKey = string.Format(sentOnceKeyBase, GS.GSPlatform.UserId), 0) == 0)
            {
                var loc = (game != null) ? game.Localizator : null;
                var lang = (loc != null) ? loc.CurrentLanguage : null;
                if (!string.IsNullOrEmpty(lang) && loc.IsLoaded(lang))
                {
                    var ms = game.GameSparksManager;
                    if (ms != null)
                    {
                        // True means _OnLangSent will call _NextStep, so returning here avoids a
                        // second call.
                        if (ms.SendUserLangCode(_OnLangSent))
                        {
                            // OK, next state when code sent
                            return;
                        }
                        else
                        {
                            Debug.LogWarningFormat("Language code not sent to server because the lang code does not seem valid".ColorTo(ColorType.Warning));
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("Language code not sent as gamesparks manager could not be found".ColorTo(ColorType.Warning));
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Language code not sentas localization is wrong or not loaded properly".ColorTo(ColorType.Warning));
                }
            }
            else
            {
                Debug.LogFormat("Language code not sent, was playerPrefKey tested : {0}".ColorTo(ColorType.Info), !string.IsNullOrEmpty(prefKey));
            }
        }
        _NextStep();
    }

    void _OnLangSent(ResponseSetUserInfos response)
    {
        // optimistic assumption
        if ((response != null) && response.IsValid)
        {
            // The sent flag is stored only for a valid response, but _NextStep runs in every case.
            const string sentOnceKeyBase = "langSentToServerOnce_{0}";
            if (GS.Authenticated && (GS.GSPlatform != null) && !string.IsNullOrEmpty(GS.GSPlatform.UserId))
            {
                PlayerPrefs.SetInt(string.Format(sentOnceKeyBase, GS.GSPlatform.UserId), 1);
                Game game = Game.Instance;
                var loc = (game != null) ? game.Localizator : null;
                var lang = (loc != null) ? loc.CurrentLanguage : null;
                Debug.LogFormat("Language code {0}sent to server because it seems like it has not been sent before".ColorTo(ColorType.Info),
                    (!string.IsNullOrEmpty(lang) ? string.Format("{0} ", lang.ColorTo(ColorType.Success)) : string.Empty)
                );
            }
        }
        _NextStep();
    }

    public void _NextStep()
    {
        // An early call only sets the flag. Update calls this method again once the countdown is
        // over.
        if (m_remainingTimeS > 0)
        {
            m_shouldGoToNextState = true;
            return;
        }
        m_shouldGoToNextState = false;

        // Stay in this state while the user should see the temp account mail
        if (!string.IsNullOrEmpty(GameSparksManager.NewMail))
        {
            // The welcome popup is opened once. Later calls only log while the temporary mail is
            // still set.
            if (!m_hasPopupWelcomeBeenShown)
            {
                _ShowWelcomePopup();
            }
            else
            {
                Debug.LogFormat("temp mail still set ({0}), waiting for sign up + sign in to occur", GameSparksManager.NewMail);
            }
            return;
        }
        //stateLoginIn is on hold -> hide welcome popup
        _HideWelcomePopup();

        // Counts how many times login has reached this point on the device.
        PlayerPrefs.SetInt("deviceLogin", PlayerPrefs.GetInt("deviceLogin", 0) + 1);

        // Check if user has already seen the tutorial
        if (GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId))
        {
            const string keyBase = "raltelix.tutorialchecked";
            string key = string.Format(keyBase, GS.GSPlatform.UserId);
            int tutoAlreadySeen = PlayerPrefs.GetInt(key, 0);
            if (tutoAlreadySeen == 0)
            {
                // The flag is saved before the scene change, so the tutorial opens only while the
                // stored value is 0.
                PlayerPrefs.SetInt(key, 1);
                PlayerPrefs.Save();

                Game.Instance.SceneController.ChangeScene("Tutorial", true, true);
                return; // avoid opening lobby
            }
        }
        // When the reconnection manager handles a pushed state, the lobby is not entered.
        if ((Singleton<ReconnectionManager>.Instance != null) && Singleton<ReconnectionManager>.Instance.ProcessPushedState())
        {
            return;
        }
        // A race id above zero is passed on as a PushedEnterRace, which StateInLobby launches once
        // the Lobby scene is loaded.
        Game.Instance.FSM.ChangeState("StateInLobby", m_pushedRaceId > 0 ? new StateInLobby.PushedEnterRace { RaceId = m_pushedRaceId, LegNum = m_pushedLegNum } : null);
    }
}
