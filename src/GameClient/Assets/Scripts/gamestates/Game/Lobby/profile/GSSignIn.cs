/*
 * Drives a sign-in form in the lobby: it checks the typed email, authenticates against GameSparks
 * through GameSparksManager, and turns each callback into error text, saved preferences,
 * UnityEvents, or a switch to the "StateLoginIn" state. A failed user authentication falls back to
 * a guest session (opened only when GS is not yet authenticated), then a mail sign-in, then one
 * more authentication that is not retried. m_authData carries the typed credentials across these
 * asynchronous steps. The form also resends or cancels a pending sign-up, and it runs a password
 * reset as a coroutine-driven web request kept in m_resetPasswordCallback so that OnDisable can
 * abort it.
 */
using MiniJSON;
using Services.GameSparks;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class GSSignIn : BasicForm
{
    private const string DefaultErrorLocalizationTag = "gamesparks.errors.ERR000";
    private const string DefaultErrorFallbackMsg = "An error occurred";

    [Header("Main form")]
    [SerializeField] private InputField email;
    [SerializeField] private InputField password;
    [SerializeField] private GameObject resendObject;
    [SerializeField] private ButtonScaleOnMouse m_buttonClose;
    [SerializeField] private ButtonScaleOnMouse resendButton;
    [SerializeField] private ButtonScaleOnMouse m_cancelSignUpButton;
    [SerializeField] private AllFieldsFilledValidator validator;

    [Header("Reset password")]
    [SerializeField] private GameObject m_resetPasswordContainer;
    [SerializeField] private AllFieldsFilledValidator m_resetPasswordValidator;
    [SerializeField] private ButtonScaleOnMouse m_resetPasswordButton;

    /// <summary>
    /// The reset request in flight, kept so that OnDisable can abort it; it is null when none has
    /// been started or after an abort.
    /// </summary>
    private UnityWebRequest m_resetPasswordCallback;
    /// <summary>
    /// Set on every confirm and read later by _OnDeviceAuth, by the repeat authentication and by
    /// the PlayerPrefs writes, so those steps use the credentials exactly as they were submitted.
    /// </summary>
    private GameSparksManager.AuthenticateUserData m_authData;

    [Space]
    [SerializeField] UnityEvent onAuthenticated = new UnityEvent();
    [SerializeField] UnityEvent onMailSentConfirm = new UnityEvent();
    [SerializeField] UnityEvent onNameToSet = new UnityEvent();

    /// <summary>
    /// Wraps the serialized UnityEvent, so listeners added in the inspector and listeners added
    /// from code share one invocation list.
    /// </summary>
    public event UnityAction OnAuthenticated
    {
        add    { onAuthenticated.AddListener(value); }
        remove { onAuthenticated.RemoveListener(value); }
    }

    public event UnityAction OnMailSentConfirm
    {
        add    { onMailSentConfirm.AddListener(value); }
        remove { onMailSentConfirm.RemoveListener(value); }
    }
    
    public event UnityAction OnNameToSet
    {
        add    { onNameToSet.AddListener(value); }
        remove { onNameToSet.RemoveListener(value); }
    }
    
    /// <summary>
    /// Reads true only when both fields and the close button are all enabled. Every set, including
    /// a set to false, also moves focus back to the email field.
    /// </summary>
    private bool _Interactable
    {
        get  { return email.interactable && password.interactable && m_buttonClose.IsEnabled; }
        set
        {
            email.interactable = value;
            password.interactable = value;
            m_buttonClose.IsEnabled = value;
            email.Select();
            email.ActivateInputField();
        }
    }

    private string _DefaultErrorMsg
    {
        get
        {
            Game game = Game.Instance;            
            // The cast to Object uses Unity's null check, so a destroyed Game instance also falls
            // back to the plain message.
            return (Object)game != null && game.Localizator != null 
                ? game.Localizator.GetLoc(DefaultErrorLocalizationTag, DefaultErrorFallbackMsg)
                : DefaultErrorFallbackMsg;
        }
    }
    
    #region Monobehaviour    
    /// <summary>
    /// Hides the base Awake with new and forwards to it, so the base setup still runs.
    /// </summary>
    new void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
        base.Start();

        // Clearing before adding keeps each button at one handler, even if Start runs against
        // buttons that already carry listeners.
        this.resendButton.RemoveAllClickListeners();
        this.resendButton.AddClickListener(this.OnResendMailClicked);

        m_cancelSignUpButton.RemoveAllClickListeners();
        m_cancelSignUpButton.AddClickListener(_OnCancelSignUpClicked);

        m_resetPasswordButton.RemoveAllClickListeners();
        m_resetPasswordButton.AddClickListener(_OnResetPasswordClicked);
    }

    public void OnEnable()
    {
        // StopCoroutine with a string only stops coroutines started with the same string overload,
        // which is how _OnResetPasswordConfirm starts this one.
        StopCoroutine("_ResetPasswordCallback");
        SetErrorText(string.Empty);
        _Interactable = true;
        resendObject.SetActive(false);
        m_resetPasswordContainer.SetActive(true);
        email.interactable = true;

        string emailText;
        // A non-empty NewMail marks a pending sign-up. If GS is unavailable or not authenticated,
        // that sign-up is dropped locally and the address is prefilled as editable. emailText was
        // captured before _CancelSignUpLocally clears NewMail, so the address still shows.
        if(!string.IsNullOrEmpty(emailText = GameSparksManager.NewMail))
        {
            if (!GS.Available || !GS.Authenticated)
            {
                _CancelSignUpLocally();
                Prefill(false, emailText);
            }
            else 
            {
                Prefill(true, emailText);
            }
        }
        else if (!string.IsNullOrEmpty(emailText = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty)))
        {
            Prefill(false, emailText);
        }
    }

    private void OnDisable()
    {
        // Stops the reset flow and aborts its request, so the coroutine cannot write to the form
        // while it is hidden. The global blocker is hidden because the resend and cancel calls may
        // have left it shown.
        StopCoroutine("_ResetPasswordCallback");
        if(m_resetPasswordCallback != null)
        {
            m_resetPasswordCallback.Abort();
            m_resetPasswordCallback = null;
        }
        if(Game.Instance != null)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
        }
    }

    void Update()
    {
        // Skips keyboard handling while the email field is missing or hidden in the hierarchy.
        if (this.email == null || !this.email.gameObject.activeInHierarchy)
            return;
        
        // Check if tab key was pressed
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            _OnTab();
        }
        
        // Check if return key was pressed
        if ((Input.GetKeyDown(KeyCode.Return)) && this.validator.IsValid)
        {
            this.OnConfirmFormClicked();
        }
    }

    /// <summary>
    /// With isFromSignUp true, the email is locked to the pending sign-up address, focus goes to
    /// the password field, and the resend UI replaces the reset-password UI. With false, the email
    /// stays editable and the reset UI shows.
    /// </summary>
    public void Prefill(bool isFromSignUp, string emailText, string passText = null)
    {
        this.email.interactable = !isFromSignUp;
        this.email.text = emailText;
        this.password.text = passText != null ? passText : string.Empty;
        if (!this.email.interactable)
        {
            this.password.Select();
            this.password.ActivateInputField();
        }

        if (isFromSignUp)
        {
            resendObject.SetActive(true);
            m_resetPasswordContainer.SetActive(false);
        }
        else
        {
            resendObject.SetActive(false);
            m_resetPasswordContainer.SetActive(true);
        }
    }

    // Called when form should be confirmed
    override protected void OnConfirmFormClicked()
    {
        string emailText = email.text.Trim();
        if(!RegexUtils.IsValidEmail(emailText))
        {
            SetErrorText(Game.Instance.Localizator.GetLoc("vro.app.user.MailInvalid", "Incorrect email"));
            return;
        }

        SetErrorText(string.Empty);
        _Interactable = false;
        
        m_authData = new GameSparksManager.AuthenticateUserData(email.text.Trim(), password.text.Trim());
        // The same handler receives both error callbacks, so every authentication failure goes
        // into the guest-session fallback.
        Game.Instance.GameSparksManager.AuthenticateUser(m_authData, _OnUserAuthenticated, _OnUserAuthenticatedError, _OnUserAuthenticatedError);
    }
    #endregion

    #region SignIn flow
        // Flow : Sign in => Authentication success => Sign in success => Login in successful => Success
        // With different cases, flow can restart from sign in success
        // Flow : Sign in => Authentication Error => Authentication guest => Device Sign in success => Login in successful => Success
        // With different cases, flow can restart from sign in error
    private void _OnUserAuthenticated(ResponseAuthenticateUserBasic response)
    {
        // A null or invalid success response is treated like a failure and goes down the fallback
        // path.
        if (response == null || !response.IsValid)
        {
            this._OnUserAuthenticatedError(response);
            return;
        }

        this._OnUserAuthenticated();
    }

    private void _OnUserAuthenticated()
    {
        if (this.onAuthenticated != null)
        {
            this.onAuthenticated.Invoke();
        }
        _OnSignIn();
    }

    private void _OnUserAuthenticatedError(ResponseAuthenticateUserBasic response)
    {
        // A guest session is opened only when GS is not authenticated yet; otherwise the existing
        // session is reused and sign-in by mail is attempted directly.
        if (!GameSparks.Core.GS.Authenticated)
        {
            RequestAuthenticateGuest.Call(_OnDeviceAuth, null, _OnDeviceAuthError);
        }
        else
        {
            this._OnDeviceAuth();
        }
    }

    /// <summary>
    /// Used for the second authentication after a mail sign-in. It reports the default message
    /// instead of falling back again, which stops the loop Authenticate → SignIn → Authenticate.
    /// </summary>
    private void _OnUserAuthenticatedErrorNoRetry(ResponseAuthenticateUserBasic response)
    {
        this._OnSignInError(GameSparksResponseError.MakeNoError(), null, _DefaultErrorMsg);
    }

    private void _OnDeviceAuth(ResponseAuthenticateUserBasic response)
    {
        if (response == null || !response.IsValid)
        {
            this._OnDeviceAuthError(response);
            return;
        }

        this._OnDeviceAuth();
    }

    private void _OnDeviceAuth()
    {
        Game.Instance.GameSparksManager.SignIn(
            _OnSignIn,
            m_authData.mail,
            m_authData.password,
            _OnSignInError,
            _OnSignInError);
    }

    private void _OnDeviceAuthError(ResponseAuthenticateUserBasic response)
    {
        // Only GS errors are forwarded; with no override and no RC error, _OnSignInError shows the
        // generic localized message when any GS error is present.
        this._OnSignInError(GameSparksResponseError.MakeNoError(), response != null ? response.GSErrors : null, null);
    }

    private void _OnSignIn(ResponseAuthenticateUser response)
    {
        if (response == null)
        {
            this._OnSignInError(GameSparksResponseError.MakeNoError(), null, _DefaultErrorMsg);
            return;
        }

        switch (response.result)
        {
            // The server reports that the account can now authenticate, so the stored credentials
            // are tried once more, with handlers that do not retry.
            case ResponseAuthenticateUser.ResultStatus.Authenticate:

                if (!response.IsValid)
                {
                    this._OnSignInError(response.RCError, response.GSErrors, null);
                }
                else
                {
                    Game.Instance.GameSparksManager.AuthenticateUser(
                        m_authData,
                        _OnUserAuthenticated,
                        this._OnUserAuthenticatedErrorNoRetry,
                        this._OnUserAuthenticatedErrorNoRetry);
                }
                break;

            // The email is saved here so that the next OnEnable prefills it. The form is
            // re-enabled and listeners are told to confirm the mail.
            case ResponseAuthenticateUser.ResultStatus.MailSent:
                _Interactable = true;

                PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, m_authData.mail);
                PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, m_authData.password);

                if (this.onMailSentConfirm != null)
                {
                    this.onMailSentConfirm.Invoke();
                }
                break;

            // The credentials are saved and the fields cleared before listeners handle choosing a
            // display name.
            case ResponseAuthenticateUser.ResultStatus.SetDisplayName:
                _Interactable = true;

                PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, m_authData.mail);
                PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, m_authData.password);

                email.text = string.Empty;
                password.text = string.Empty;

                if (this.onNameToSet != null)
                {
                    this.onNameToSet.Invoke();
                }
                break;

            // Any other result only re-enables the form; no message is shown.
            default:
                _Interactable = true;
                break;
        }
    }

    private void _OnSignInError(ResponseAuthenticateUser response)
    {
        _Interactable = true;
        // GS errors are shown as raw JSON and take precedence over the RC error message. When
        // neither is present, nothing is shown beyond re-enabling the form.
        if (response.HasGSErrors)
        {
            SetErrorText(response.GSErrors.JSON);
        }
        else if (response.HasRCError)
        {
            SetErrorText(response.RCError.Message);
        }
    }

    /// <summary>
    /// Final success: it saves the credentials, clears the form, closes the lobby popups, drops the
    /// pending sign-up mail, records analytics, then changes state. The state change comes last,
    /// after the form is reset.
    /// </summary>
    private void _OnSignIn()
    {
        _Interactable = true;

        PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, m_authData.mail);
        PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, m_authData.password);

        email.text = string.Empty;
        password.text = string.Empty;

        var popupManager = Singleton<LobbyPopupManager>.Instance;
        if(popupManager != null)
        {
            popupManager.CloseAllPopups();
        }

        GameSparksManager.NewMail = string.Empty;

        Game.Instance.AnalyticsManager.UserSignIn();
        Game.Instance.FSM.ChangeState("StateLoginIn", null, true);
    }

    private void _OnSignInError(
        GameSparksResponseError RCError,
        GSData GSError = null,
        string overrideError = null)
    {
        // The order of precedence is override text, then the RC error message, then the generic
        // message when only GS errors exist. For example, ("bad", error set, gs) shows "bad".
        _Interactable = true;

        if (!string.IsNullOrEmpty(overrideError))
        {
            SetErrorText(overrideError);
        }
        else if (RCError.HasError)
        {
            SetErrorText(RCError.Message);
        }
        else if (GSError != null)
        {
            _OnSignInError();
        }
    }
    #endregion

    #region resend mail
    void OnResendMailClicked()
    {
        SetErrorText(string.Empty);
        Game.Instance.SetGlobalBlockerVisible(true);
        // Sends the sign-up mail again to the trimmed address with the antispam check. Both
        // OnMailSent and OnMailSentError hide the blocker shown here.
        Game.Instance.GameSparksManager.SignUpWithMail(OnMailSent, email.text.Trim(), OnMailSentError, OnMailSentError, shouldCheckAntispam: true);
    }

    private void _OnCancelSignUpClicked()
    {
        SetErrorText(string.Empty);
        // Without a live GS session the server cannot be asked, so only local state is cleared.
        if(!GS.Available || !GS.Authenticated)
        {
            _CancelSignUpLocally();
            return;
        }

        Game.Instance.SetGlobalBlockerVisible(true);
        Game.Instance.GameSparksManager.CancelSignUp(_OnCancelSignUpResponse);
    }

    private void _OnCancelSignUpResponse(ResponseCancelSignUp response)
    {
        Game.Instance.SetGlobalBlockerVisible(false);
        // Local state is cleared only on a valid response. On failure the pending sign-up UI
        // stays, but the blocker is still hidden.
        if(response != null && response.IsValid)
        {
            _CancelSignUpLocally();
        }
    }

    private void _CancelSignUpLocally()
    {
        // The saved email is deleted only when it is the pending sign-up address. For example,
        // saved "a@x" with NewMail "a@x" removes the key, while saved "b@x" keeps it.
        if(PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty) == GameSparksManager.NewMail)
        {
            PlayerPrefs.DeleteKey(GSPlayerPrefKeys.GameSparksEmailKey);
        }
        GameSparksManager.NewMail = string.Empty;
        email.text = null;
        email.interactable = true;
        password.text = string.Empty;
        resendObject.SetActive(false);
        m_resetPasswordContainer.SetActive(true);
    }

    private void OnMailSent(ResponseSignUpWithMail response)
    {
        Game.Instance.SetGlobalBlockerVisible(false);
        // Passes false as the second argument, as the reset-success message does, unlike the error
        // paths.
        SetErrorText(Game.Instance.Localizator.GetLoc("vro.app.user.mailSent", string.Empty), false);
    }

    private void OnMailSentError(ResponseSignUpWithMail response)
    {
        Game.Instance.SetGlobalBlockerVisible(false);
        
        if (response.HasGSErrors)
        {
            SetErrorText(response.GSErrors.JSON);
        }
        else if (response.HasRCError)
        {
            SetErrorText(response.RCError.Message);
        }
    }
    #endregion

    /// <summary>
    /// Tab switches between the two fields: from email to password, and from anywhere else to
    /// email. It does nothing while the form is disabled.
    /// </summary>
    void _OnTab()
    {
        if(!_Interactable)
        {
            return;
        }
        if (email.isFocused)
        {
            password.Select();
            password.ActivateInputField();
        }
        else
        {
            email.Select();
            email.ActivateInputField();
        }
    }

    private void _OnResetPasswordClicked()
    {
        SetErrorText(string.Empty);

        StopCoroutine("_ResetPasswordCallback");
        
        // The placeholder is only used in the confirmation text; the reset itself later reads
        // email.text directly.
        string emailText = email != null ? email.text : null;
        if (string.IsNullOrEmpty(emailText))
        {
            emailText = "N/C";
        }

        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(
            PopupInfoOptionButtons.OKAndCancel,
            "vro.app.user.ResetPasswordInfoTitle", "Password reset",
            (string[])null,
            "vro.app.user.ResetPasswordInfoContentMain", "A new password will be sent to you at the address <b>{0}</b>, invalidating the current one.",
            new string[] { emailText },
            false,
            "vro.app.user.ResetPasswordInfoContentSub", "Would you like to proceed?",
            (string[])null,
            _OnResetPasswordConfirm));
    }

    void _OnResetPasswordConfirm(bool choice)
    {
        if(!choice)
        {
            return;
        }
        
        // Started by name so that the string-based StopCoroutine calls can cancel it.
        StartCoroutine("_ResetPasswordCallback");
    }

    IEnumerator _ResetPasswordCallback()
    {
        if(email == null)
        {
            yield break;
        }

        // A null request ends the coroutine before the reset container is hidden, so the UI stays
        // unchanged.
        if((m_resetPasswordCallback = GameSparksManager.CallbackResetPassword(email.text)) == null)
        {
            yield break;
        }

        // Hiding the container during the request and for one extra second prevents a second reset
        // click while a result is pending.
        m_resetPasswordContainer.SetActive(false);
        yield return m_resetPasswordCallback.SendWebRequest();
        yield return new WaitForSeconds(1f);
        m_resetPasswordContainer.SetActive(true);

        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        string responseStr = (m_resetPasswordCallback.downloadHandler != null
                && !string.IsNullOrEmpty(m_resetPasswordCallback.downloadHandler.text)) 
                    ? m_resetPasswordCallback.downloadHandler.text
                    : null;
        // The body must be a JSON object whose "result" entry is non-null. Otherwise responseStr
        // keeps the fixed fallback text, which never equals "MailSent" or "Unknown", so the
        // generic error is shown.
        Dictionary<string, object> responseDict = responseStr != null ? Json.Deserialize(responseStr) as Dictionary<string, object> : null;
        responseStr = "SendGrid Error";
        if(responseDict != null && responseDict.TryGetValue("result", out object result) && result != null)
        {
            responseStr = result.ToString();
        }

        // Success requires both no network error and a result of exactly "MailSent".
        if(m_resetPasswordCallback.isNetworkError || responseStr != "MailSent")
        {
            string log;
            if (responseStr == "Unknown")
            {
                log = (localizator != null
                    ? localizator.GetLoc("vro.app.user.ResetPasswordErrorUnknown", "Email {0}unknown, your password could not be reset")
                    : "Email {0}unknown, your password could not be reset")
                    .Replace("{0}", email != null && !string.IsNullOrEmpty(email.text) ? $"<i>{email.text}</i> " : string.Empty);
            }
            else
            {
                log = localizator != null
                ? localizator.GetLoc("vro.app.user.ResetPasswordError", "Error reseting your password")
                : "Error reseting your password";
            }
            
            SetErrorText(log);
            yield break;
        }
        else
        {
            string log = localizator != null
                ? localizator.GetLoc("vro.app.user.ResetPasswordSuccess", "Password successfully reset, please check your emails")
                : "Password successfully reset, please check your emails";

            SetErrorText(log, false);
        }
    }

    /// <summary>
    /// Shows the localized default with an empty fallback, and only when a Localizator exists;
    /// otherwise the current error text is left as it is.
    /// </summary>
    private void _OnSignInError()
    {
        if (Game.Instance != null && Game.Instance.Localizator != null)
        {
            SetErrorText(Game.Instance.Localizator.GetLoc(DefaultErrorLocalizationTag, string.Empty));
        }
    }
}
