/*
 * Runs a popup where the player changes their user name. Enter or the validate button checks that
 * the trimmed name is 3 to 20 characters long, then opens a generic confirmation popup. On
 * confirmation the old name is stored, PlayerDetails.Name is set to the new one, and the change is
 * sent through GameSparksManager. A failure restores the stored name and shows a localized error.
 * A success shows a message and, two seconds later, closes the popup and switches the FSM to
 * StateLoginIn. Show and Hide reset the log and add or remove the input-change listener as a pair.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class OverlayPopupChangeUserName : OverlayPopupBase
{
	[SerializeField] private InputField m_inputNewUserName;
	[SerializeField] private Text m_log;
	[SerializeField] private AllFieldsFilledValidator m_validator;
    [SerializeField] private Color m_colorError = "FF0000FF".FromHexa();
    [SerializeField] private Color m_colorSuccess = "00FF02FF".FromHexa();

    private string _storedUserName;

	/// <summary>
	/// Reads and sets the input field's interactable flag, skipping the set when the value is
	/// unchanged; validation disables input and _OnDone or _OnDoneSuccess re-enables it.
	/// </summary>
	private bool _Interactable
	{
		get
		{
			return m_inputNewUserName.interactable;
		}
		set
		{
			if(_Interactable == value)
			{
				return;
			}
			
			m_inputNewUserName.interactable = value;
		}
	}

    private void Update()
    {
        if (!IsShown)
        {
            return;
        }

        // The Return key takes the same path as the button, but only while the popup is shown and
        // the validator reports every field filled.
        if (Input.GetKeyDown(KeyCode.Return) && m_validator.IsValid)
        {
            OnBtnValidate();
        }
    }

    public override void Show(Action callback, object data)
	{
	    m_log.text = string.Empty;
	    // The log starts in the error color because most messages are failures; only
	    // _OnUserNameUpdate switches it to the success color.
	    m_log.color = m_colorError;
        _Interactable = true;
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
		_Interactable = false;

        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        // The name is trimmed before the length check, so "  ab  " becomes "ab" (length 2) and is
        // rejected.
        string newUserName = m_inputNewUserName.text != null ? m_inputNewUserName.text.Trim() : null;
	    if (string.IsNullOrEmpty(newUserName) || newUserName.Length<3 || newUserName.Length >20)
	    {
	        Debug.Log("<color=#ff0000ff>new User name is too short or empty</color>", this);

	        // _OnDone(false) only re-enables the input; the popup stays open to show the limit
	        // message.
	        _OnDone(false);
            m_log.text = localizator != null ? localizator.GetLoc("vro.app.user.SetNameLimitChar", string.Empty) : "Your user name must use at least 3 characters and 20 at the most";
            return;
	    }

		LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel,
			"vro.app.general.Warning",
			"WARNING",
			null,
			string.Format(localizator != null ? localizator.GetLoc("vro.app.user.SetNameChangeDescConfirm", string.Empty) : "Are you sure you want to change you user name to {0} ?", newUserName), true, 

							null, null, (bool yes) => 
							{
							    if (yes)
							    {
							        // The current name is saved before it is overwritten locally,
							        // so both failure callbacks can roll it back.
							        _storedUserName = game.PlayerDetails.Name;
                                    game.PlayerDetails.Name = newUserName;
							        // _OnUserNameUpdateError is passed for both error callbacks,
							        // so either failure kind gets the same rollback and message
							        // logic.
							        Game.Instance.GameSparksManager.SendUserNameModif(_OnUserNameUpdate, false,
                                        newUserName, _OnUserNameUpdateError, _OnUserNameUpdateError);
							    }
							}
		));
	}

	/// <summary>
	/// Any edit clears the previous message.
	/// </summary>
	private void _OnInputChange(string text)
	{
	    m_log.text = string.Empty;
	}
	
	private void _SetListeners()
	{
		m_inputNewUserName.onValueChanged.AddListener(_OnInputChange);
	}

	private void _ClearListeners()
	{
		m_inputNewUserName.onValueChanged.RemoveListener(_OnInputChange);
	}

    private void _OnUserNameUpdate(ResponseSetUserInfos response)
    {
        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        // A null response counts as failure: the name is rolled back and the generic ERR000 text
        // is shown.
        if (response == null)
        {
            game.PlayerDetails.Name = _storedUserName;

            m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;

            _OnDone(false);
            return;
        }

        m_log.color = m_colorSuccess;
        m_log.text = localizator != null ? localizator.GetLoc("vro.app.user.SetNameChangeSuccess", "You user name has been changed successfully") : "You user name has been changed successfully";

        // The method is invoked by name after 2 seconds so the success message stays visible; the
        // string must match _OnDoneSuccess exactly.
        Invoke("_OnDoneSuccess", 2f);
    }

    private void _OnDoneSuccess()
    {
        _Interactable = true;

        Close();

        _ReturnToLoginIn();
    }

    /// <summary>
    /// Returns false and does nothing when Game or its FSM is missing; otherwise closes every popup
    /// of this popup's manager before changing state.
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

    private void _OnUserNameUpdateError(ResponseSetUserInfos response)
    {
        var game = Game.Instance;
        var localizator = game != null ? game.Localizator : null;

        game.PlayerDetails.Name = _storedUserName;

        // GameSparks errors get ERR100 when their JSON is empty or contains both "DETAILS" and
        // "UNRECOGNISED", otherwise ERR000; an RC error shows its own message, or ERR000 when that
        // message is empty.
        if (response.HasGSErrors)
        {
            string errorJSON = response.GSErrors.JSON;

            if (string.IsNullOrEmpty(errorJSON) || (errorJSON.Contains("DETAILS") && errorJSON.Contains("UNRECOGNISED")))
            {
                m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR100", string.Empty) : string.Empty;
            }
            else
            {
                m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;
            }
        }
        else if (response.HasRCError)
        {
            string message = response.RCError.Message;
            m_log.text = string.IsNullOrEmpty(message) ? localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty : message;
        }
        else
        {
            m_log.text = localizator != null ? localizator.GetLoc("gamesparks.errors.ERR000", string.Empty) : string.Empty;
        }
        
        _OnDone(false);
    }

    /// <summary>
    /// Always re-enables input; only a success schedules Close, after 2 seconds.
    /// </summary>
    private void _OnDone(bool success)
	{
		_Interactable = true;

	    if (success)
	    {
	        Invoke("Close", 2f);
	    }
    }
}
