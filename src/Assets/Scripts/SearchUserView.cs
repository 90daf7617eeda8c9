/*
 * Opens the social popup with the sanitized search text, either from the validation button or from
 * Return pressed soon after typing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Services.GameSparks;

public class SearchUserView : MonoBehaviour
{
	[SerializeField] InputField searchInput;
	[SerializeField] ButtonScaleOnMouse searchValidationButton;

	/// <summary>
	/// Time of the last edit to the search field; zero after a search.
	/// </summary>
	private float lastInput;
	[SerializeField] float validationDelay = 5.0f;

	void Awake()
	{
		if (this.searchInput != null)
		{
			this.searchInput.onValueChanged.AddListener(this.OnInputChanged);
		}
	}

	void OnInputChanged(string input)
	{
		this.lastInput = Time.time;
	}

    void OnEnable()
    {
		if (this.searchValidationButton != null)
		{
			// Paired with the removal in OnDisable so listeners do not pile up across enables.
			this.searchValidationButton.AddClickListener(this.SearchUser);
		}
    }

	public void SearchUser()
	{
		LobbyPopupManager lpm = Singleton<LobbyPopupManager>.Instance;

		if (this.searchInput != null)
		{
			if (lpm != null)
			{
				lpm.OpenPopupByTag("PopupSocial", new OverlayPopupSocial.SocialPopupInit()
												  {
																name = this.searchInput.text.Sanitize()
												  });
			}

			this.searchInput.text = string.Empty;
			// Resetting the time keeps a later Return from searching again.
			this.lastInput = 0;
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			// Return only searches within validationDelay of the last edit, so typing at 10 s
			// allows Return until just before 15 s.
			if (this.lastInput + validationDelay > Time.time)
			{
				this.SearchUser();
			}
		}
	}

    void OnDisable()
    {
		if (this.searchValidationButton != null)
		{
			this.searchValidationButton.RemoveClickListener(this.SearchUser);
		}
    }

	void OnDestroy()
	{
		if (this.searchInput != null)
		{
			this.searchInput.onValueChanged.RemoveListener(this.OnInputChanged);
		}
	}
}
