/*
 * Runs a popup where the user enters a new email and their password to change the account email
 * through the GameSparks manager. Showing the popup clears the error text, re-enables the fields
 * and adds value-change listeners that wipe the error as the user types, and hiding removes them
 * again. Submitting trims and lowercases the email and trims the password, then either fails
 * locally or sends the change request. The success and error callbacks all end in _OnLoginDone. On
 * success the same trimmed values go to a confirm popup and this one closes; on failure a
 * localized or server message is shown in red.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupChangeEmail : OverlayPopupBase
{
    private const string DefaultErrorLocalizationTag = "gamesparks.errors.ERR000";
    private const string DefaultErrorFallbackMsg = "An error occurred";

    [SerializeField] private InputField m_inputEmail;
    [SerializeField] private InputField m_inputPassword;
    [SerializeField] private Text m_errorLog;
    [SerializeField] private AllFieldsFilledValidator m_validator;
    [SerializeField] OverlayPopupChangeEmailConfirm m_popupChangeEmailConfirm;

    /// <summary>
    /// True only when both fields accept input. The setter does nothing if the value is unchanged.
    /// Otherwise it toggles both fields and moves focus to the password field, even when disabling.
    /// </summary>
    bool _Interactable
    {
        get
        {
            return m_inputEmail.interactable && m_inputPassword.interactable;
        }
        set
        {
            if (_Interactable == value)
            {
                return;
            }
            m_inputEmail.interactable = value;
            m_inputPassword.interactable = value;

            m_inputPassword.Select();
            m_inputPassword.ActivateInputField();
        }
    }

    /// <summary>
    /// Localized generic error text. It falls back to the English constant when there is no Game
    /// instance or no Localizator.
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

    // Update is called once per frame
    void Update()
    {
        if (IsShown == false)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            _OnTab();
        }

        // Return submits only when the validator reports the form as valid.
        if (Input.GetKeyDown(KeyCode.Return) && m_validator.IsValid)
        {
            OnBtnValidate();
        }
    }

    public override void Show(System.Action callback, object data)
    {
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

    public void OnBtnValidate()
    {
        m_errorLog.text = string.Empty;
        // The fields stay locked while the request is pending. Every path below ends in
        // _OnLoginDone, which unlocks them.
        _Interactable = false;

        string newMail = m_inputEmail.text?.Trim().ToLower();
        if (string.IsNullOrEmpty(newMail))
        {
            Debug.Log("email is empty".ColorTo("ff4000ff"), this);
            _OnLoginDone(false);
            return;
        }

        string password = m_inputPassword.text?.Trim();
        if (string.IsNullOrEmpty(password))
        {
            Debug.Log("password is empty".ColorTo("ff4000ff"), this);
            _OnLoginDone(false);
            return;
        }

        // The same handler is passed for both failure callbacks, so either one goes through the
        // response-based overload.
        Game.Instance.GameSparksManager.ChangeUserEmail(_OnChangeEmail, password, newMail, _OnChangeEmailError, _OnChangeEmailError);
    }

    private void _OnInputChange(string text)
    {
        m_errorLog.text = string.Empty;
    }

    private void _OnTab()
    {
        if (_Interactable == false)
        {
            return;
        }

        if (m_inputPassword.isFocused)
        {
            m_inputEmail.Select();
            m_inputEmail.ActivateInputField();
            return;
        }

        m_inputPassword.Select();
        m_inputPassword.ActivateInputField();
    }

    private void _SetListeners()
    {
        m_inputEmail.onValueChanged.AddListener(_OnInputChange);
        m_inputPassword.onValueChanged.AddListener(_OnInputChange);
    }

    private void _ClearListeners()
    {
        m_inputEmail.onValueChanged.RemoveListener(_OnInputChange);
        m_inputPassword.onValueChanged.RemoveListener(_OnInputChange);
    }

    private void _OnChangeEmail(Services.GameSparks.ResponseChangeUserEmail response)
    {
        Debug.Log("success change mail send email");
        // A success callback whose response is null or invalid is handled as a failure.
        if (response == null || !response.IsValid)
        {
            _OnChangeEmailError(response);
            return;
        }

        _OnLoginDone(true);
    }

    private void _OnChangeEmailError(Services.GameSparks.ResponseChangeUserEmail response)
    {
        if (response == null)
        {
            // With no response, an empty error is passed with the default message as an override,
            // so that text is shown unchanged.
            _OnChangeEmailError(GameSparksResponseError.MakeNoError(), null, _DefaultErrorMsg);
            return;
        }

        _OnChangeEmailError(response.RCError, response.GSErrors);
    }

    /// <summary>
    /// The message is chosen in order. An override wins. Otherwise, if GameSparks error data
    /// exists, ERR106 is used when its JSON is empty or contains both "DETAILS" and "UNRECOGNISED",
    /// and the generic tag otherwise. Next comes the error's own non-empty message, and last the
    /// generic tag. Without a Localizator, the localized branches show an empty string.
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
                    _SetLogText(localizator != null ? localizator.GetLoc("gamesparks.errors.ERR106") : string.Empty);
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

        // Every error path ends as a failure, which re-enables the fields.
        _OnLoginDone(false);
    }

    /// <summary>
    /// Input is re-enabled in every case. Only on success are the fields read again to build the
    /// data for the confirm popup before this popup closes.
    /// </summary>
    private void _OnLoginDone(bool success)
    {
        _Interactable = true;

        if (success)
        {
            string password = m_inputPassword.text?.Trim();
            string newMail = m_inputEmail.text?.Trim().ToLower();

            m_popupChangeEmailConfirm.Open(new GameSparksManager.AuthenticateUserData(newMail, password));
            Close();
        }
    }

    private void _SetLogText(string text, bool isError = true)
    {
        m_errorLog.text = text;
        // Red for errors, green otherwise. Every caller shown here uses the default error colour.
        m_errorLog.color = ColorExtensions.FromHexa(default(Color), isError ? "ff4000ff" : "08ea00ff");
    }
}
