/*
 * Update checks GameSparks each frame and starts TryReauth once CanCheckGS is set and the service
 * is available but not authenticated. It skips this while the screen is shown, a reauth is running
 * or the network is flagged idle. TryReauth signs in with the stored email and password, or as a
 * guest when either is missing. _OnReauth then either hides the screen and sends the game back to
 * StateLoginIn, or shows the disconnection screen with a native retry popup. CheckNetwork raises
 * one native no-network popup per loss, and closing that popup checks again and retries.
 */
using System;
using GameSparks.Core;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Monobehaviour that tries to reauth the client if the network was lost, and displays an error screen when reauthentication fails
/// </summary>
public class DisconnectedScreen : Singleton<DisconnectedScreen>
{
	[SerializeField] private GameObject m_container = default;
	[SerializeField] private GameObject m_popup = default;
	[SerializeField] private ButtonScaleOnMouse m_btnRetry = default;

	Game m_game;

	private bool m_isBusy;
	private System.Action<bool> m_reauthCallback;
	private bool m_canCheckGS;
	private int m_numReauthAttempts;
	private MNPopup m_noNetworkNativePopup;
	private MNPopup m_disconnectionNativePopup;
	/// <summary>
	/// Set when a network loss is detected and cleared by the popup closing or by a later
	/// successful check. While it is true, Update does nothing and CheckNetwork shows no second
	/// popup.
	/// </summary>
	public bool IsNetworkIdle { get; private set; }

	public bool CanCheckGS
	{
		get { return m_canCheckGS; }
		set
		{
			if (m_canCheckGS == value)
				return;
			Debug.LogFormat("Can check GS : {0}".ColorTo("7a92ffff"), value ? "True".ColorTo("08ea00ff") : "False".ColorTo("ff4000ff"));
			m_canCheckGS = value;
			// Turning checks off also drops the busy flag, which hides the global blocker.
			if (!value)
				IsBusy = false;
		}
	}

	public bool IsBusy
	{
		get { return m_isBusy; }
		private set
		{
			m_isBusy = value;
			// Every change to the busy state shows or hides the global blocker to match.
			_Game.SetGlobalBlockerVisible(value);
		}
	}
	public bool IsShown { get { return m_container.activeSelf; } }
	private Game _Game
	{
		get
		{
			if (m_game == null)
				m_game = Game.Instance;
			return m_game;
		}
	}

	protected override void OnAwake()
	{
		m_btnRetry.AddClickListener(TryReauth);
	}

	private void Update()
	{
		if (IsNetworkIdle)
			return;
		
		if (m_container.activeSelf || IsBusy)
			return;

		if (GS.Authenticated)
		{
			// A live session resets the attempt counter used in the logs.
			m_numReauthAttempts = 0;
			return;
		}

		if (CanCheckGS && GS.Available)
			TryReauth();
	}

	public void TryReauth() { TryReauth(null); }
	public void TryReauth(System.Action<bool> callback)
	{
		if (!GS.Available)
		{
			Debug.LogError("Trying reauth while GS is still not available".ColorTo("ff4000ff"));
			// With GS unavailable, the callback gets false at once and is not queued.
			if (callback != null)
				callback(false);
			if (CheckNetwork())
				_HideScreen();
			return;
		}
		if (GS.Authenticated)
		{
			Debug.LogWarning("Trying reauth while user is already authenticated".ColorTo("ffce00ff"));
			if (callback != null)
				callback(true);
			_HideScreen();
			return;
		}

		// Callbacks are combined, so every caller that arrives while a reauth runs gets the same
		// result. The IsBusy check below stops a second request from starting.
		if (callback != null)
			m_reauthCallback += callback;

		if (IsBusy)
			return;

		IsBusy = true;
		m_numReauthAttempts++;
		m_popup.SetActive(false);
		Debug.Log("Trying reauth".ColorTo("7a92ffff"));

		string email = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey);
		string password = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, string.Empty);
		// An empty email or password falls back to a guest sign-in.
		if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
		{
			RequestAuthenticateGuest.Call(_OnReauth);
			return;
		}

		if(_Game.GameSparksManager != null)
		{
			_Game.GameSparksManager.AuthenticateUser(new GameSparksManager.AuthenticateUserData(email, password), _OnReauth);
		}
		else
		{
			// Without a GameSparksManager, the null response is handled as a failed attempt unless
			// the network is down.
			_OnReauth();
		}
	}
	private void _OnReauth(ResponseAuthenticateUserBasic response = null)
	{
		LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;
		if (popupManager != null)
			popupManager.CloseAllPopups();

		IsBusy = false;

		// On network loss the result is not reported, and queued callbacks stay pending for a
		// later attempt.
		if (!CheckNetwork())
			return;

		if (response != null && response.IsValid)
		{
			Debug.LogFormat("Reauth attempt #{0} : {1}".ColorTo("7a92ffff"), m_numReauthAttempts, "success".ColorTo("08ea00ff"));
			if (m_reauthCallback != null)
			{
				m_reauthCallback(true);
				m_reauthCallback = null;
			}
			_HideScreen();
		}
		else
		{
			Debug.LogFormat("Reauth attempt #{0} : {1}".ColorTo("7a92ffff"), m_numReauthAttempts, "failure".ColorTo("ee0000ff"));
			if (m_reauthCallback != null)
			{
				m_reauthCallback(false);
				m_reauthCallback = null;
			}
			_ShowScreen();
		}
	}

	public void ForceShowScreen() { _ShowScreen(); }

	public bool CheckNetwork()
	{
		Debug.Log("Checking Network".ColorTo("be6cedff"));
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogFormat("Network was lost (is in network idle : {0})".ColorTo("7a92ffff"), IsNetworkIdle);
			// A loss that was already reported returns false without another popup.
			if (IsNetworkIdle)
				return false;
			IsNetworkIdle = true;

			string LOC_KEY_TITLE = "vro.app.information.popupNoNetworkTitle";
			string LOC_KEY_CONTENT = "vro.app.information.popupNoNetworkContent";
			string LOC_KEY_REATTEMPT = "gamesparks.errors.Retry";

			Game game = Game.Instance;
			var loc = game != null ? game.Localizator : null;

			// Fallback texts are chosen from the system language and passed to GetLoc, or used
			// directly when there is no Localizator. ES and FR have their own text, and any other
			// language gets English.
			string lang = Languages.System != null ? Languages.System.ToUpper() : "EN";
			string TEXT_TITLE = lang == "ES" ? "Error de red" : lang == "FR" ? "Erreur réseau" : "Network error";
			string TEXT_CONTENT = lang == "ES" ? "Ha habido un error de red. Comprueba tu conexión." : lang == "FR" ? "Une erreur réseau s'est produite, veuillez vérifier votre connexion" : "A network error occurred, please check you connection";
			string TEXT_REATTEMPT = lang == "ES" ? "Reintentar" : lang == "FR" ? "Réessayer" : "Retry";

			string titleStr = loc != null ? loc.GetLoc(LOC_KEY_TITLE, TEXT_TITLE) : TEXT_TITLE;
			string contentStr = loc != null ? loc.GetLoc(LOC_KEY_CONTENT, TEXT_CONTENT) : TEXT_CONTENT;
			string retryStr = loc != null ? loc.GetLoc(LOC_KEY_REATTEMPT, TEXT_REATTEMPT) : TEXT_REATTEMPT;

			m_noNetworkNativePopup = new MNPopup(titleStr, contentStr);
			m_noNetworkNativePopup.AddDismissListener( () => _OnNoNetwokPopupClosed(false) );
			// Dismiss and Retry both run _OnNoNetwokPopupClosed, which clears the idle flag and
			// checks the network again.
			m_noNetworkNativePopup.AddAction(retryStr, () => _OnNoNetwokPopupClosed(false) );
			m_noNetworkNativePopup.Show();

			var popup = Singleton<LobbyPopupManager>.Instance != null ? Singleton<LobbyPopupManager>.Instance.CurrentPopup : null;
			if(popup != null && popup.tag == "PopupInfoGeneric")
			{
				Singleton<LobbyPopupManager>.Instance.CloseCurrentPopup();
			}
			return false;
		}
		Debug.Log("Network is ok".ColorTo("7a92ffff"));
		IsNetworkIdle = false;
		return true;
	}

	private void _OnNoNetwokPopupClosed(bool choice = false)
	{
		m_noNetworkNativePopup = null;
		// Clearing the idle flag first lets CheckNetwork show a fresh popup if the network is
		// still down.
		IsNetworkIdle = false;
		if (CheckNetwork())
			TryReauth();
	}

	private void _ShowScreen()
	{
		if (IsShown)
			return;
		
		LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;
		if (popupManager != null)
			popupManager.CloseAllPopups();

		Game game = _Game;
		// The global blocker is hidden only when no reauth is running.
		if (!IsBusy && game != null)
			game.SetGlobalBlockerVisible(false);

		m_container.SetActive(true);

		var loc = game != null ? game.Localizator : null;

		string TEXT_TITLE = Languages.System == "ES" ? "Error" : Languages.System == "FR" ? "Erreur" : "Error";
		string TEXT_CONTENT = Languages.System == "ES" ? "Te has desconectado" : Languages.System == "FR" ? "Vous avez été déconnecté" : "You have been disconnected";
		string TEXT_REATTEMPT = Languages.System == "ES" ? "Reintentar" : Languages.System == "FR" ? "Réessayer" : "Retry";

		string titleStr = loc != null ? loc.GetLoc("gamesparks.errors.YouveBeenDisconnected", TEXT_TITLE) : TEXT_TITLE;
		string contentStr = loc != null ? loc.GetLoc("vro.app.information.popupNoNetworkContent", TEXT_CONTENT) : TEXT_CONTENT;
		string retryStr = loc != null ? loc.GetLoc("gamesparks.errors.Retry", TEXT_REATTEMPT) : TEXT_REATTEMPT;


		m_disconnectionNativePopup = new MNPopup(titleStr, contentStr);
		m_disconnectionNativePopup.AddDismissListener(_OnDisconnectionPopupAction);
		m_disconnectionNativePopup.AddAction(retryStr, _OnDisconnectionPopupAction);
		m_disconnectionNativePopup.Show();

		m_popup.SetActive(false);
	}

	private void _OnDisconnectionPopupAction()
	{
		m_disconnectionNativePopup = null;
		// Retries only while the screen is still shown; if something already hid it, closing the
		// popup does nothing.
		if (IsShown)
			TryReauth();
	}

	private void _HideScreen()
	{
		IsBusy = false;
		m_container.SetActive(false);
		m_popup.SetActive(false);

		Game game = _Game;
		var fsm = (game != null) ? game.FSM : null;

		LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;
		if (popupManager != null)
			popupManager.CloseAllPopups();

		// Every hide, including one after a successful reauth, quits the race and returns an
		// initialized FSM to StateLoginIn.
		if (fsm != null && fsm.IsInitialized)
		{
			game.OnRaceQuit();
			fsm.ChangeState("StateLoginIn");
		}

		m_numReauthAttempts = 0;
	}
}
