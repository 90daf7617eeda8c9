/*
 * Shows a login button only while the player is unregistered, re-checking on enable and whenever
 * GameSparksManager reports loaded user details; clicking it opens the welcome popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSLoginButton : MonoBehaviour
{
	[SerializeField] GameObject loginButtonContainer;

	ButtonScaleOnMouse loginButton;

	void Awake()
	{
		loginButton = loginButtonContainer.GetComponentInChildren<ButtonScaleOnMouse>();
		if (loginButton != null)
		{
			loginButton.AddClickListener(OnClick);
		}
	}

	void OnEnable()
	{
		// Subscribed here and removed in OnDisable, so a hidden button never reacts to detail
		// loads.
		GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
		SetButton();
	}

	void OnUserDetailsLoaded(DataPlayerDetails playerDetails)
	{
		SetButton();
	}

	void SetButton()
	{
		if (loginButtonContainer != null)
		{
			loginButtonContainer.SetActive(!GameSparksManager.IsPlayerRegistered);
		}
	}

	public void OnClick()
	{
		LobbyPopupManager lpm = Singleton<LobbyPopupManager>.Instance;
		lpm.TryOpenPopupByTag("PopupWelcome");
	}

	void OnDisable()
	{
		GameSparksManager.OnUserDetailsLoaded -= OnUserDetailsLoaded;
	}
}
