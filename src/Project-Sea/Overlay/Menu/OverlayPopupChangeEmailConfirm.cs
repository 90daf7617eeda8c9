/*
 * Popup shown after an email change is requested. It keeps the AuthenticateUserData passed as data
 * so the user can resend the confirmation mail or cancel the change. Show formats the localized
 * body with the new mail and wires both buttons, and Hide removes those listeners. Each action
 * disables both buttons until its response returns. Resend goes through
 * GameSparksManager.ChangeUserEmail, and cancel sends a "User_CancelChangeEmail" log event. Errors
 * and the mail-sent notice share one label, in one colour for errors and another for success, and
 * a successful cancel closes the popup.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupChangeEmailConfirm : OverlayPopupBase
{
    private const string DefaultErrorLocalizationTag = "gamesparks.errors.ERR000";
    private const string DefaultErrorFallbackMsg = "An error occurred";

    /// <summary>
    /// Set by Show from its data. Its password and mail are reused on every resend.
    /// </summary>
    GameSparksManager.AuthenticateUserData m_storedAuthData;
    [SerializeField] Text m_mainBodyText;
    [SerializeField] private Text m_errorLog;
    [SerializeField] private ButtonScaleOnMouse m_cancelChangeEmail;
    [SerializeField] private ButtonScaleOnMouse m_resendChangeEmail;

    /// <summary>
    /// Reads true only when both buttons are enabled, so a mixed state reads false. Setting true
    /// then enables both buttons; setting the value it already reads does nothing.
    /// </summary>
    bool _Interactable
    {
        get
        {
            return m_cancelChangeEmail.IsEnabled && m_resendChangeEmail.IsEnabled;
        }
        set
        {
            if (_Interactable == value)
            {
                return;
            }

            m_cancelChangeEmail.IsEnabled = value;
            m_resendChangeEmail.IsEnabled = value;
        }
    }

    /// <summary>
    /// Falls back to DefaultErrorFallbackMsg when Game or Localizator is missing, and passes that
    /// text to GetLoc as its fallback.
    /// </summary>
    private string _DefaultErrorMsg
    {
        get
        {
            Game game = Game.Instance;
            Localizator localizator = game != null ? game.Localizator : null;
            return localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag, DefaultErrorFallbackMsg) : DefaultErrorFallbackMsg;
        }
    }

    public override void Show(System.Action callback, object data)
    {
        // On data of another type this only logs, and m_storedAuthData keeps whatever it held
        // before.
        if (data is GameSparksManager.AuthenticateUserData)
            m_storedAuthData = (GameSparksManager.AuthenticateUserData)data;
        else
            Debug.LogError("something got horribly wrong with the data for resending the mail");

        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;

        // Without a Localizator the format string is empty, so the body text becomes empty.
        m_mainBodyText.text = string.Format(localizator != null ? localizator.GetLoc("vro.app.user.ChangeMailConfirmText") : string.Empty, m_storedAuthData.mail);

        m_errorLog.text = string.Empty;
        _Interactable = true;

        _SetListeners();

        base.Show(callback, data);
    }

    public override void Hide(bool shouldForce)
    {
        m_errorLog.text = string.Empty;
        _Interactable = true;

        _ClearListeners();

        base.Hide(shouldForce);
    }

    public void OnBtnResend()
    {
        m_errorLog.text = string.Empty;
        _Interactable = false;

        // The same handler serves both error callbacks of ChangeUserEmail.
        Game.Instance.GameSparksManager.ChangeUserEmail(_OnResendEmail, m_storedAuthData.password, m_storedAuthData.mail, _OnResendEmailError, _OnResendEmailError);

    }

    public void OnBtnCancelChange()
    {
        m_errorLog.text = string.Empty;
        _Interactable = false;

        new LogEventRequest()
            .SetEventKey("User_CancelChangeEmail")
            .Send((response) =>
            {
                // Three outcomes follow. A transport error or missing script data shows the
                // default message. An "rc" present and not "ok" shows the text localized under
                // "gamesparks.errors." plus that code, so "ERR115" looks up
                // "gamesparks.errors.ERR115". Otherwise ("ok" or no "rc") the cancel counts as
                // done and the popup closes.
                if (response.HasErrors || response.ScriptData == null)
                {
                    _SetLogText(_DefaultErrorMsg);
                    _OnCancelDone(false);
                }
                else if (response.ScriptData.ContainsKey("rc") && response.ScriptData.GetString("rc") != "ok")
                {
                    Game game = Game.Instance;
                    Localizator localizator = game != null ? game.Localizator : null;
                    _SetLogText(localizator != null ? localizator.GetLoc($"gamesparks.errors.{response.ScriptData.GetString("rc")}") : string.Empty);
                    _OnCancelDone(false);
                }
                else
                {
                    _OnCancelDone(true);
                }
            });
    }

    private void _SetListeners()
    {
        // Clearing before adding keeps repeated Show calls from stacking click handlers.
        m_cancelChangeEmail.RemoveAllClickListeners();
        m_cancelChangeEmail.AddClickListener(OnBtnCancelChange);

        m_resendChangeEmail.RemoveAllClickListeners();
        m_resendChangeEmail.AddClickListener(OnBtnResend);
    }

    private void _ClearListeners()
    {
        m_cancelChangeEmail.RemoveAllClickListeners();
        m_resendChangeEmail.RemoveAllClickListeners();
    }

    private void _OnResendEmail(Services.GameSparks.ResponseChangeUserEmail response)
    {
        // A null or invalid success response is handled the same way as an error.
        if (response == null || !response.IsValid)
        {
            _OnResendEmailError(response);
            return;
        }

        _OnResendDone(true);
    }

    private void _OnResendEmailError(Services.GameSparks.ResponseChangeUserEmail response)
    {
        if (response == null)
        {
            // With no response, an empty RC error is passed along with the default message as an
            // override, so only that message is shown.
            _OnChangeEmailError(GameSparksResponseError.MakeNoError(), null, _DefaultErrorMsg);
            return;
        }

        _OnChangeEmailError(response.RCError, response.GSErrors);
    }

    /// <summary>
    /// Picks the text by priority. An override text comes first. Otherwise a GS error whose JSON is
    /// empty, or contains both "DETAILS" and "UNRECOGNISED", gets the ERR115 tag, and any other GS
    /// error gets the default tag. Without a GS error, the RC message is used when it exists, else
    /// the default tag. Every path ends in _OnResendDone(false), which re-enables the buttons.
    /// </summary>
    private void _OnChangeEmailError(GameSparksResponseError RCError, GameSparks.Core.GSData GSError = null, string overrideError = null)
    {
        if (string.IsNullOrEmpty(overrideError))
        {
            Game game = Game.Instance;
            Localizator localizator = game != null ? game.Localizator : null;

            if (GSError != null)
            {
                string json = GSError.JSON;
                if (string.IsNullOrEmpty(json) || (json.Contains("DETAILS") && json.Contains("UNRECOGNISED")))
                {
                    _SetLogText(localizator != null ? localizator.GetLoc("gamesparks.errors.ERR115") : string.Empty);
                }
                else
                {
                    _SetLogText(localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag) : string.Empty);
                }
            }
            else if (RCError.HasError)
            {
                string rcMessage = RCError.Message;
                _SetLogText(string.IsNullOrEmpty(rcMessage) ? (localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag) : string.Empty) : rcMessage);
            }
            else
            {
                _SetLogText(localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag) : string.Empty);
            }
        }
        else
        {
            _SetLogText(overrideError);
        }

        _OnResendDone(false);
    }

    private void _OnResendDone(bool success)
    {
        _Interactable = true;

        if (success)
        {
            // Only success writes a message here, and it is written with isError false so it takes
            // the success colour.
            _SetLogText(Game.Instance.Localizator.GetLoc("vro.app.user.mailSent"), false);
        }
    }

    private void _OnCancelDone(bool success)
    {
        _Interactable = true;

        // A failed cancel leaves the popup open, with the buttons enabled again and the error
        // already shown.
        if (success)
        {
            Close();
        }
    }

    private void _SetLogText(string text, bool isError = true)
    {
        m_errorLog.text = text;
        // The colour is parsed from a hex RGBA string chosen by isError.
        m_errorLog.color = ColorExtensions.FromHexa(default(Color), isError ? "ff4000ff" : "08ea00ff");
    }
}
