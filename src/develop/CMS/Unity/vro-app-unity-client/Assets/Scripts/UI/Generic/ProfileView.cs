/*
 * Shows the signed-in player's name, country flag, avatar and VSR slider. The view fills them when
 * enabled if GameSparks is authenticated, and again each time user details load while it stays
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileView : MonoBehaviour
{
	[SerializeField]
	Text nameText = null;

	[SerializeField]
	Image countryImg = null;

	[SerializeField]
	Image avatarImg = null;

	[SerializeField]
	SliderHelper VSRSlider = null;

	[SerializeField]
	Constants.FlagResolution flagResolution = Constants.FlagResolution.FR64;
	
	private void OnEnable()
	{
		// This could happen when switching scenes, in this case we do not want to reset the UI
		if (Game.Instance == null)
		{
			return;
		}

		// player details await cancelation (mainly with the scene transition)
		if (GameSparks.Core.GS.Authenticated)
		{
			OnUserDetailsLoaded(Game.Instance.PlayerDetails);
		}

		// The handler is removed in OnDisable, so a disabled view gets no updates.
		GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
	}

	void OnUserDetailsLoaded(DataPlayerDetails playerDetails)
	{
		// Null details leave the previous UI untouched.
		if (playerDetails == null)
		{
			return;
		}

		if (nameText != null)
		{
			nameText.text = playerDetails.Name;
		}

		if (countryImg != null)
		{
			LoadCountryFlag(playerDetails.country);
		}

		if (avatarImg != null)
		{
			new AvatarHandler(this, avatarImg, playerDetails.avatarHash, playerDetails.avatarPict, null);
		}

		if (VSRSlider != null)
		{
			VSRSlider.Init(playerDetails.vsr.current);
		}
	}

	public void LoadCountryFlag(string countryCode)
	{
		// The flag stays hidden when the code is empty.
		countryImg.enabled = false;
		if (string.IsNullOrEmpty(countryCode))
		{
			return;
		}

		// The code is upper-cased for the file name, e.g. "fr" requests FR.png in the folder for
		// the chosen resolution.
		string charCodeFlag = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + (int)flagResolution + "/" + countryCode.ToUpper() + ".png";

		ImageUtils.LoadImage(this, charCodeFlag, countryImg);
	}

	private void OnDisable()
	{
		GameSparksManager.OnUserDetailsLoaded -= OnUserDetailsLoaded;
	}
}
