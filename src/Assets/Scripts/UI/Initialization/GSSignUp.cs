/*
 * Validates a sign-up form and registers a new account by email. Confirming, by button or by the
 * Return key, checks the address format, the two choice toggles and the terms toggle, and on the
 * first failure it opens a generic popup and stops. The address is stored in the static
 * GameSparksManager.NewMail. From the login state, the user is first disconnected and signed in as
 * a guest, and then the sign-up request is sent. Success saves the toggle choices into the user
 * infos, registers notifications and raises onSignUpConfirm; failures show in the error text.
 */
using Services.GameSparks;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GSSignUp : BasicForm
{
	#region INSPECTOR VARIABLES
	[Header("Main form")]
	[SerializeField] private InputField email			= null;
	[SerializeField] private AllFieldsFilledValidator validator	= null;
    [SerializeField] private TwoButtonsToggleAndUnselected toggleVirtual = null;
    [SerializeField] private TwoButtonsToggleAndUnselected togglePartner = null;

    [SerializeField] private Toggle toggleCGU = null;

    [SerializeField] private UnityEvent onSignUpConfirm = new UnityEvent();
	#endregion

	private bool _Interactable
	{
		get { return email.interactable; }
		// Enabling or disabling the field also focuses the email field and activates its input.
		set { email.interactable = value; email.Select(); email.ActivateInputField(); }
	}

	/// <summary>
	/// Listeners added in code join the same serialized UnityEvent as those set in the Inspector.
	/// </summary>
	public event UnityAction OnSignUpConfirm
	{
		add { onSignUpConfirm.AddListener(value); }
		remove { onSignUpConfirm.RemoveListener(value); }
	}

	#region BEHAVIOUR
	void OnEnable()
	{
		SetErrorText(string.Empty);
	}

	void Update()
	{
		if (email == null || !email.gameObject.activeInHierarchy)
		{
			return;
		}

		// Return submits only while the email field is active in the hierarchy and the validator
		// reports that all fields are filled.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			if (validator.IsValid)
			{
				OnConfirmFormClicked();
			}
		}
	}
    #endregion

    #region PRIVATE METHOD
	protected override void OnConfirmFormClicked()
	{
		SetErrorText(string.Empty);

		string mail = email.text.Trim();
		// An empty address stops silently, with no error text.
		if (string.IsNullOrEmpty(mail))
		{
			return;
		}
		else if (!RegexUtils.IsValidEmail(mail))
		{
			SetErrorText(Game.Instance.Localizator.GetLoc("vro.app.user.MailInvalid", "Mail incorrect"));
			return;
		}
        // Only the Off value blocks sign-up. Without a popup manager, the submit is dropped with
        // no message.
        if (toggleVirtual.Value == TwoButtonsToggleAndUnselected.ToggleValue.Off)
        {
            var lpm = LobbyPopupManager.Instance;
            if (lpm == null)
            {
                return;
            }
            var infosPopupParams = new PopupInfoParams
            {
                TitleDefault = Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "error"),
                MainTextDefault = Game.Instance.Localizator.GetLoc("vro.app.user.signUpErrorVirtual", "need virtual info selected"),
                ButtonsOption = PopupInfoOptionButtons.OKOnly,
                Callback = null
            };
            lpm.TryOpenPopupByTag("PopupInfoGeneric", infosPopupParams);
            return;
        }
        if (togglePartner.Value == TwoButtonsToggleAndUnselected.ToggleValue.Off)
        {
            var lpm = LobbyPopupManager.Instance;
            if (lpm == null)
            {
                return;
            }
            var infosPopupParams = new PopupInfoParams
            {
                TitleDefault = Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "error"),
                MainTextDefault = Game.Instance.Localizator.GetLoc("vro.app.user.signUpErrorPartner", "need partner info selected"),
                ButtonsOption = PopupInfoOptionButtons.OKOnly,
                Callback = null
            };
            lpm.TryOpenPopupByTag("PopupInfoGeneric", infosPopupParams);
            return;
        }

        if (!toggleCGU.isOn)
        {
            var lpm = LobbyPopupManager.Instance;
            if (lpm == null)
            {
                return;
            }
            var infosPopupParams = new PopupInfoParams
            {
                TitleDefault = Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "error"),
                MainTextDefault = Game.Instance.Localizator.GetLoc("vro.app.user.signUpErrorCGU", "need CGU info selected"),
                ButtonsOption = PopupInfoOptionButtons.OKOnly,
                Callback = null
            };
            lpm.TryOpenPopupByTag("PopupInfoGeneric", infosPopupParams);
            return;
        }

		Game game = Game.Instance;
		if (game == null)
		{
			return;
		}

		GameSparksManager gsManager = game.GameSparksManager;
		if (gsManager == null)
		{
			return;
		}

		// Set before either path so that _SignUpWithEmail and the confirmation screen can read it
		// after the guest sign-in callback.
		GameSparksManager.NewMail = mail;
		// From the login state, the current session is dropped and a guest session is opened
		// first. Sign-up continues only if that response is valid.
		if (Game.Instance.FSM.CurrState is StateLoginIn)
		{
			gsManager.DisconnectUser(false);
			gsManager.AuthenticateGuest(_OnSignInGuestForSignUp);
		}
		else
		{
			_SignUpWithEmail();
		}
	}

	private void _OnSignInGuestForSignUp(ResponseAuthenticateUserBasic response)
	{
		if (response != null && response.IsValid)
		{
			_SignUpWithEmail();
		}
		else
		{
			_OnSignUpError();
		}
	}

	private void _SignUpWithEmail()
	{
		if (string.IsNullOrEmpty(GameSparksManager.NewMail))
		{
			Debug.LogError("[GSSignUp][_SignUpWithEmail] No new mail set".ColorTo("ff4000ff"));
			_OnSignUpError();
			return;
		}

		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			// OnSignUpError handles both failure callbacks.
			Game.Instance.GameSparksManager.SignUpWithMail(OnSignUp, GameSparksManager.NewMail, OnSignUpError, OnSignUpError);
		}
		else
		{
			Debug.LogError("[GSSignUp][_SignUpWithEmail] gamesparks manager not found".ColorTo("ff4000ff"));
			_OnSignUpError();
		}
	}

	private void OnSignUp(ResponseSignUpWithMail response)
	{
		Debug.LogWarning("OnSignUp success: " + GameSparks.Core.GS.GSPlatform.UserId);	

		Game game = Game.Instance;
		PlayerManager playerManager = game != null ? game.PlayerManager : null;
		if (playerManager == null)
		{
			Debug.LogError("player manager is currently invalid, will not be able to set notif info");
		}
		else
		{
			// Each choice is stored as true only when its toggle is On, and IsDirty marks the
			// infos as changed.
			playerManager.UserInfos.personal.raceInfos = toggleVirtual.Value == TwoButtonsToggleAndUnselected.ToggleValue.On;
			playerManager.UserInfos.personal.partners = togglePartner.Value == TwoButtonsToggleAndUnselected.ToggleValue.On;
			playerManager.UserInfos.IsDirty = true;

			GameSparksManager gsManager = game != null ? game.GameSparksManager : null;
			if ( gsManager != null)
			{
				gsManager.SetNotificationOnRegister(null, false, null, null);
			}
		}

        // Listeners run even when the player manager was missing and the preferences were not
        // saved.
        if (onSignUpConfirm != null)
		{
			onSignUpConfirm.Invoke();
		}

        Game.Instance.AnalyticsManager.UserSignUp();
    }

	private void OnSignUpError(ResponseSignUpWithMail response)
	{
		// GameSparks errors take precedence over the other error. With neither, nothing is shown.
		if (response.HasGSErrors)
		{
			SetErrorText(response.GSErrors.JSON);
		}
		else if (response.HasRCError)
		{
			SetErrorText(response.RCError.Message);
		}
	}

	private void _OnSignUpError()
	{
		if (Game.Instance != null && Game.Instance.Localizator != null)
		{
			// Shows a generic localized error with an empty default, used when the request cannot
			// be sent or when the guest sign-in fails.
			SetErrorText(Game.Instance.Localizator.GetLoc("gamesparks.errors.ERR000", string.Empty));
		}
	}
	#endregion
}
