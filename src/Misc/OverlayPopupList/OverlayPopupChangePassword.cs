/*
 * Runs a popup that changes the signed-in user's password through the GameSparks manager. Show
 * clears the log, sets it to the error colour, enables the three input fields and subscribes to
 * their edits; Hide undoes this. Submitting, by button or by Return when the validator reports
 * valid, disables the fields, checks the trimmed inputs locally and then sends the request. Every
 * outcome ends in _OnDone, which re-enables the fields, and a success also closes the popup two
 * seconds later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class OverlayPopupChangePassword : OverlayPopupBase
{
	[SerializeField] private InputField m_inputCurrentPassword;
	[SerializeField] private InputField m_inputNewPassword;
	[SerializeField] private InputField m_inputPasswordConfirmation;
	[SerializeField] private Text m_log;
	[SerializeField] private ChangePasswordValidator m_validator;
	[SerializeField] private Color m_colorError = "FF0000FF".FromHexa();
	[SerializeField] private Color m_colorSuccess = "00FF02FF".FromHexa();

	/// <summary>
	/// True only when all three fields are interactable. The setter does nothing if the value is
	/// unchanged. Otherwise it writes all three fields and moves focus to the current-password
	/// field, whether the fields are being enabled or disabled.
	/// </summary>
	private bool _Interactable
	{
		get
		{
			return m_inputCurrentPassword.interactable && m_inputNewPassword.interactable && m_inputPasswordConfirmation.interactable;
		}
		set
		{
			if(_Interactable == value)
			{
				return;
			}
			
			m_inputCurrentPassword.interactable = value;
			m_inputNewPassword.interactable = value;
			m_inputPasswordConfirmation.interactable = value;
			
			m_inputCurrentPassword.Select();
			m_inputCurrentPassword.ActivateInputField();
		}
	}
	
	private void Update()
	{
		// Key handling runs only while the popup is shown, so Tab and Return do nothing once it is
		// hidden.
		if(!IsShown)
		{
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.Tab))
		{
			_OnTab();
		}
		
		if(Input.GetKeyDown(KeyCode.Return) && m_validator.IsValid)
		{
			OnBtnValidate();
		}
	}

	public override void Show(Action callback, object data)
	{
	    m_log.text = string.Empty;
	    // The colour is reset on each Show because a success message turns it to the success
	    // colour and nothing else turns it back.
	    m_log.color = m_colorError;
		_Interactable = true;
		// Show adds the listeners and Hide removes them, which keeps one subscription per field
		// across show and hide cycles.
		_SetListeners();
	    base.Show(callback, data);
	}

	public override void Hide(bool shouldForce)
	{
	    m_log.text = string.Empty;
		_Interactable = true;
		_ClearListeners();
		base.Hide(shouldForce);
	}

	public void OnBtnValidate()
	{
	    m_log.text = string.Empty;
		// The fields are locked before any check, so every early return below must go through
		// _OnDone(false) to unlock them again.
		_Interactable = false;
	    string newPassword = m_inputNewPassword.text != null ? m_inputNewPassword.text.Trim() : null;

	    // Local failures are only written to the debug log. m_log stays empty because it was
	    // cleared above.
	    if (string.IsNullOrEmpty(newPassword))
	    {
	        Debug.Log("<color=#ff0000ff>new password is empty</color>", this);

	        _OnDone(false);
	        return;
	    }

	    string prevPassword = m_inputCurrentPassword.text != null ? m_inputCurrentPassword.text.Trim() : null;
	    if (string.IsNullOrEmpty(prevPassword))
	    {
	        Debug.Log("<color=#ff0000ff>old password is empty</color>", this);

	        _OnDone(false);
	        return;
	    }

	    string confirmation = m_inputPasswordConfirmation.text != null ? m_inputPasswordConfirmation.text.Trim() : null;
	    if (string.IsNullOrEmpty(confirmation))
	    {
	        Debug.Log("<color=#ff0000ff>password confirmation is empty</color>", this);

	        _OnDone(false);
	        return;
	    }

	    // The comparison uses the trimmed texts, so "abc " and "abc" count as a match, and the
	    // trimmed values are what get sent.
	    if (!newPassword.Equals(confirmation))
	    {
	        Debug.Log("<color=#ff0000ff>new password and confirmation don't match</color>", this);

	        _OnDone(false);
	        return;
	    }

	    // The same handler is passed for both failure callbacks, so each kind of failure is shown
	    // through _OnPasswordUpdateError.
	    Game.Instance.GameSparksManager.UpdateUserPassword(_OnPasswordUpdate, newPassword, prevPassword, _OnPasswordUpdateError, _OnPasswordUpdateError);
	}
	
	private void _OnInputChange(string text)
	{
	    // Any edit clears the message, so an old error or success text disappears as soon as the
	    // user types again.
	    m_log.text = string.Empty;
	}

	private void _OnTab()
	{
		Debug.Log("this._Interactable : " + _Interactable + ", this.m_inputCurrentPassword.isFocused : " + m_inputCurrentPassword.isFocused + ", this.m_inputNewPassword.isFocused : " + m_inputNewPassword.isFocused + ", this.m_inputCurrentPassword.isFocused : " + m_inputCurrentPassword.isFocused);
			
		if(!_Interactable)
		{
			return;
		}
		
		// Focus cycles current, new, confirmation and back. The else branch also catches the case
		// where no field has focus.
		if(m_inputCurrentPassword.isFocused)
		{
			m_inputNewPassword.Select();
			m_inputNewPassword.ActivateInputField();
		}
		else if(m_inputNewPassword.isFocused)
		{
			m_inputPasswordConfirmation.Select();
			m_inputPasswordConfirmation.ActivateInputField();
		}
		else
		{
			m_inputCurrentPassword.Select();
			m_inputCurrentPassword.ActivateInputField();
		}
	}
	
	private void _SetListeners()
	{
		m_inputCurrentPassword.onValueChanged.AddListener(_OnInputChange);
		m_inputNewPassword.onValueChanged.AddListener(_OnInputChange);
		m_inputPasswordConfirmation.onValueChanged.AddListener(_OnInputChange);
	}

	private void _ClearListeners()
	{
		m_inputCurrentPassword.onValueChanged.RemoveListener(_OnInputChange);
		m_inputNewPassword.onValueChanged.RemoveListener(_OnInputChange);
		m_inputPasswordConfirmation.onValueChanged.RemoveListener(_OnInputChange);
	}

    private void _OnPasswordUpdate(ResponseChangeUserDetails response)
    {
        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        // A null response shows the ERR000 text and leaves the popup open.
        if (response == null)
        {
            m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;

            _OnDone(false);
            return;
        }

        m_log.color = m_colorSuccess;
        m_log.text = localizator != null ? localizator.GetLoc("vro.app.user.passwordChangeSuccess", "You password has been changed successfully") : "You password has been changed successfully";

        _OnDone(true);

    }

    private void _OnPasswordUpdateError(ResponseChangeUserDetails response)
    {
        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        if (response.HasGSErrors)
        {
            string errorJSON = response.GSErrors.JSON;

            // An empty error JSON, or one containing both "DETAILS" and "UNRECOGNISED", selects
            // ERR106. Any other GS error selects ERR000.
            if (string.IsNullOrEmpty(errorJSON) || (errorJSON.Contains("DETAILS") && errorJSON.Contains("UNRECOGNISED")))
            {
                m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR106", string.Empty) : string.Empty;
            }
            else
            {
                m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;
            }
        }
        else if (response.HasRCError)
        {
            string message = response.RCError.Message;
            // A non-empty RC error message is shown as it is. Otherwise the ERR000 text is shown.
            m_log.text = string.IsNullOrEmpty(message) ? localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty : message;
        }
        else
        {
            m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;
        }
        
        _OnDone(false);
    }

    private void _OnDone(bool success)
	{
		_Interactable = true;

	    if (success)
	    {
	        // Invoke calls the method named "Close" on this component by name after two seconds,
	        // which leaves time for the success message to be read.
	        Invoke("Close", 2f);
	    }
    }
}
