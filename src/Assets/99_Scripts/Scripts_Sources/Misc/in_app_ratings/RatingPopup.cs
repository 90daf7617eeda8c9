/*
 * Drives one popup holding two mutually exclusive panels, a rating prompt and an update prompt;
 * each Show method activates the root and swaps which panel is visible. Button handlers forward to
 * RatingManager's static callbacks and skip them when unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingPopup : MonoBehaviour
{
	[SerializeField]
	private GameObject ratingPopup;

	[SerializeField]
	private GameObject updatePopup;

	[SerializeField]
	private Button backgroundButton;

	[Header("Remind me later options")]
	[SerializeField]
	private GameObject remindMeLaterButton;

	public void OnEnable()
	{
	}

	public void ShowRatingPopup(bool isUserAction = false)
	{
		if (remindMeLaterButton != null)
		{
			// Hidden when the user opened the prompt themselves, shown when the app raised it.
			remindMeLaterButton.SetActive(!isUserAction);
		}
		base.gameObject.SetActive(true);
		ratingPopup.SetActive(true);
		updatePopup.SetActive(false);
	}

	public void ShowUpdatePopup()
	{
		base.gameObject.SetActive(true);
		updatePopup.SetActive(true);
		ratingPopup.SetActive(false);
	}

	public void OnRateButtonClicked()
	{
		if (RatingManager.OnOpenMarketPage != null)
		{
			RatingManager.OnOpenMarketPage();
		}
	}

	public void OnLaterClicked(bool never = false)
	{
		if (RatingManager.OnRemindMeLater != null)
		{
			RatingManager.OnRemindMeLater(never);
		}
		base.gameObject.SetActive(false);
	}
}
