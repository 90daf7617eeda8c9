/*
 * Runs a popup that deletes the player's account after asking for their password. A non-empty
 * trimmed password opens a confirmation popup. On "yes", a LogEventRequest with key
 * "User_DeleteAccount" is sent, carrying the password as an attribute. The response's "rc" script
 * value decides the outcome: missing data or errors show the default error, a value other than
 * "ok" shows the localized "gamesparks.errors." text for that code, and "ok" runs the success
 * path. On success the popup returns to StateLoginIn, or, when there is no FSM, reopens the
 * account popup and closes itself. Show and Hide clear the log and add or remove the input
 * listener as a pair.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class OverlayPopupDeleteAccount : OverlayPopupBase
{
    #region CONST
    
    /// <summary>
    /// The localization key and English fallback for the default error; the fallback is also shown
    /// as-is when there is no localizator.
    /// </summary>
    private const string DefaultErrorLocalizationTag = "gamesparks.errors.ERR000";
    private const string DefaultErrorFallbackMsg = "An error occurred";
    
    #endregion // CONST

    [SerializeField] private InputField m_inputPassword;
	[SerializeField] private Text m_errorLog;
	[SerializeField] private AllFieldsFilledValidator m_validator;
	[SerializeField] private OverlayPopupAccount m_popupAccount;
	private GameSparksManager.AuthenticateUserData m_authData;
	
	/// <summary>
	/// Unlike a plain toggle, every actual change also selects and activates the password field,
	/// including when it is being disabled.
	/// </summary>
	private bool _Interactable
	{
		get
		{
			return m_inputPassword.interactable;
		}
		set
		{
			if(_Interactable == value)
			{
				return;
			}
			
			m_inputPassword.interactable = value;
			m_inputPassword.Select();
			m_inputPassword.ActivateInputField();
		}
	}
	
	/// <summary>
	/// Resolved on each read, so it uses whatever Game.Instance and its localizator are at that
	/// moment.
	/// </summary>
	private string _DefaultErrorMsg
	{
	    get
	    {
	        var game = Game.Instance;
	        var localizator = game != null ? game.Localizator : null;
            return localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag, DefaultErrorFallbackMsg) : DefaultErrorFallbackMsg;
		}
	}
	
	private void Update()
	{
		if(!IsShown)
		{
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.Return) && m_validator.IsValid)
		{
			OnBtnValidate();
		}
	}
	
	public override void Show(Action callback, object data)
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
		_Interactable = false;
		
		string password = m_inputPassword.text != null ? m_inputPassword.text.Trim() : null;

	    // Only emptiness is checked; a whitespace-only password trims to empty and is rejected
	    // here.
	    if (string.IsNullOrEmpty(password))
	    {
	        Debug.Log("password is empty".ColorTo("ff4000ff"), this);

	        _OnDeleteDone(false);
	        return;
	    }

		LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel,
			"vro.app.general.Warning",
			string.Empty,
			"vro.app.user.DeleteAccountExplanationBis", string.Empty, false, 

							string.Empty, string.Empty, (bool yes) => 
							{
							    if (yes) {

							        // The trimmed password is captured by the closure, and the
							        // response delegate runs when the server answers.
							        new LogEventRequest().SetEventKey("User_DeleteAccount").SetEventAttribute("password", password).Send(delegate (LogEventResponse response)
							        {
							            // Any of these cases (errors, no script data, or no "rc"
							            // key) falls back to the default error and re-enables
							            // input.
							            if (response.HasErrors || response.ScriptData == null || !response.ScriptData.ContainsKey("rc"))
							            {
							                _SetLogText(_DefaultErrorMsg);
							                _OnDeleteDone(false);
							            }
							            else if (response.ScriptData.GetString("rc") != "ok")
							            {
							                var game = Game.Instance;
							                var localizator = game != null ? game.Localizator : null;
                                            // The rc value becomes part of the key, so rc "ERR111"
                                            // looks up "gamesparks.errors.ERR111"; with no
                                            // localizator the log is left empty.
                                            _SetLogText(localizator != null ? localizator.GetLoc("gamesparks.errors." + response.ScriptData.GetString("rc"), string.Empty) : string.Empty);
							                _OnDeleteDone(false);
							            }
							            else {
							                _OnDeleteDone(true);
							            }
							        });
							    }
							}
		));
	}

	private void _OnInputChange(string text)
	{
		m_errorLog.text = string.Empty;
	}
	
	private void _OnTab()
	{
		if(!_Interactable)
		{
			return;
		}
	}
	
	private void _SetListeners()
	{
		m_inputPassword.onValueChanged.AddListener(_OnInputChange);
	}

	private void _ClearListeners()
	{
		m_inputPassword.onValueChanged.RemoveListener(_OnInputChange);
	}

    /// <summary>
    /// A non-empty overrideError takes precedence. Otherwise GSError JSON that is empty or contains
    /// both "DETAILS" and "UNRECOGNISED" gives ERR111, and other GS errors give the default. An RC
    /// error shows its message, or the default when empty. Every branch ends in
    /// _OnDeleteDone(false).
    /// </summary>
    private void _OnUserDeletedError(GameSparksResponseError RCError, GSData GSError = null, string overrideError = null)
    {
        if (string.IsNullOrEmpty(overrideError))
        {
            var game = Game.Instance;
            var localizator = game != null ? game.Localizator : null;
            if (GSError != null)
            {
                string errorJSON = GSError.JSON;

                if (string.IsNullOrEmpty(errorJSON) || (errorJSON.Contains("DETAILS") && errorJSON.Contains("UNRECOGNISED")))
                {
                    _SetLogText(localizator != null ? localizator.GetLoc("gamesparks.errors.ERR111", string.Empty) : string.Empty);
                }
                else
                {
                    _SetLogText(localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag, string.Empty) : string.Empty);
                }
            }
            else if (RCError.HasError)
            {
                string message = RCError.Message;
                _SetLogText(string.IsNullOrEmpty(message) ? localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag, string.Empty) : string.Empty : message);
            }
            else
            {
                _SetLogText(localizator != null ? localizator.GetLoc(DefaultErrorLocalizationTag, string.Empty) : string.Empty);
            }
        }
        else
        {
            _SetLogText(overrideError);
        }

        _OnDeleteDone(false);
    }

    /// <summary>
    /// Always re-enables input first. On success it stops silently if Game or GameSparksManager is
    /// missing, and stops after a successful return to login. Otherwise it closes then reopens the
    /// account popup so it refreshes, and closes this one.
    /// </summary>
    private void _OnDeleteDone(bool success)
	{
		_Interactable = true;

	    if (success)
		{
		    var game = Game.Instance;
		    if (game == null)
		    {
		        return;
		    }

            var gameSparksManager = game.GameSparksManager;
            if (gameSparksManager == null)
		    {
		        return;
		    }
            
            if (_ReturnToLoginIn())
		    {
		        return;
		    }

            m_popupAccount.Close();
            m_popupAccount.Open();

            Close();
        }
	}

    /// <summary>
    /// Closes every popup of this popup's manager before switching to StateLoginIn; returns false
    /// without side effects when Game or FSM is missing.
    /// </summary>
    private bool _ReturnToLoginIn()
    {
        var game = Game.Instance;
        var fsm = game != null ? game.FSM : null;
        if (game != null && fsm != null)
        {
            var overlayPopupManager = _PopupManager;
            if (overlayPopupManager != null)
            {
                overlayPopupManager.CloseAllPopups();
            }

            fsm.ChangeState("StateLoginIn", null, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// isError defaults to true, and every call in this class relies on that default, so the log
    /// always uses the error color.
    /// </summary>
    private void _SetLogText(string text, bool isError = true)
    {
        m_errorLog.text = text;
        m_errorLog.color = (isError) ? "ff4000ff".FromHexa() : "08ea00ff".FromHexa();
    }
}
