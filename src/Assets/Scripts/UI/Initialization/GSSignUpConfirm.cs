/*
 * Shows which address the sign-up code was sent to and raises onSignUpDone when the form is
 * confirmed. Init runs on each enable, turns off the LocalizedText component and writes the
 * formatted text into its Text directly. OnDisable turns the component back on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(OverlayPopupBase))]
public class GSSignUpConfirm : BasicForm
{
	#region INSPECTOR VARIABLES
	[Header("Main form")]
	[SerializeField] private LocalizedText confirmationText	= null;

	[SerializeField] private UnityEvent onSignUpDone = new UnityEvent();
	#endregion

	public event UnityAction OnSignUpDone
	{
		add { onSignUpDone.AddListener(value); }
		remove { onSignUpDone.RemoveListener(value); }
	}

	#region BEHAVIOUR
	void OnEnable()
	{
		Init();
	}

	void OnDisable()
	{
		confirmationText.enabled = true;
	}
	#endregion

	#region PRIVATE METHOD
	public void Init()
	{
		Text text = confirmationText.GetComponent<Text>();

		// If any dependency is missing, the LocalizedText component stays enabled and the text is
		// left untouched.
		if (text == null || Game.Instance == null || Game.Instance.Localizator == null)
		{
			return;
		}

		confirmationText.enabled = false;

		Debug.LogWarning("NewMail: " + GameSparksManager.NewMail);
		if (!string.IsNullOrEmpty(GameSparksManager.NewMail))
		{
			text.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.user.emailConfirmSent", "An email has been sent to {0}\nwith your connection code"), GameSparksManager.NewMail);
		}
		else
		{
			// Without a stored address, the localized 'your email' label, lowercased, fills the
			// placeholder.
			text.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.user.emailConfirmSent", "An email has been sent to {0}\nwith your connection code"), Game.Instance.Localizator.GetLoc("vro.app.user.emaillabel", "your email").ToLower());
		}
	}

	protected override void OnConfirmFormClicked()
	{
		if (onSignUpDone != null)
		{
			onSignUpDone.Invoke();
		}
	}
	#endregion
}
