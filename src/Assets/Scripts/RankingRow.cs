/*
 * Renders one leaderboard line: position, name, units, a remotely loaded country flag, an avatar
 * and an optional points delta. UpdateRow stores the RankingLine and fills the fields. When the
 * row is inactive, the avatar load is deferred through m_pushedAvatarHandler and run in OnEnable,
 * since coroutines need an active object. OnDisable blanks texts, listeners and the flag so a
 * reused row shows nothing stale, and SetClicked swaps the highlight colours.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RankingRow : MonoBehaviour
{
	[SerializeField] private Text			position;
	[SerializeField] private Text			userName;
	[SerializeField] private Text			country;
	[SerializeField] private Image			flag;
	[SerializeField] private Image			avatar;
	[SerializeField] private Text			time;
	[SerializeField] private Text			pointsDelta;
	[SerializeField] private GameObject		activeWhenEven;
	[SerializeField] private GameObject		activeWhenUser;
	[SerializeField] private ButtonScaleOnMouse seeUserButton;
	[SerializeField] private GameObject		clickedBg;

	/// <summary>
	/// Gathered once in Start from active child Texts and reused by ClearTexts and SetClicked.
	/// </summary>
	private Text[]				allTexts;

	private RankingLine			currentRankDisplayed;
	/// <summary>
	/// Country whose flag is currently loaded, used to skip reloading the same flag.
	/// </summary>
	private string				currentCountry = string.Empty;

	private Sprite defaultFlagSprite;
	private Color defaultPointsColor;
	/// <summary>
	/// Avatar load queued by UpdateRow while the row was inactive; it is run and cleared on the
	/// next OnEnable.
	/// </summary>
	private AvatarHandler m_pushedAvatarHandler;

	public RankingLine CurrentRankDisplayed
	{
		get { return this.currentRankDisplayed; }
	}

	public ButtonScaleOnMouse SeeUserButton
	{
		get { return this.seeUserButton; }
	}
	
	private void Start()
	{
		this.allTexts = this.GetComponentsInChildren<Text>();

		if (this.flag != null)
		{
			this.defaultFlagSprite = this.flag.sprite;
		}

		if (this.pointsDelta != null)
		{
			this.defaultPointsColor = this.pointsDelta.color;
		}
	}

	private void OnEnable()
	{
		this.SetFlag();

		if (this.clickedBg != null)
		{
			this.clickedBg.SetActive(false);
		}
		// Runs the avatar load queued while inactive; if it cannot start, the avatar override is
		// cleared.
		if (m_pushedAvatarHandler != null)
		{
			if (avatar != null)
			{
				if (m_pushedAvatarHandler == null || !m_pushedAvatarHandler.TryLoad())
				{
					avatar.overrideSprite = null;
				}
			}
			m_pushedAvatarHandler = null;
		}
	}

	private void OnDisable()
	{
		m_pushedAvatarHandler = null;
		if (avatar != null)
		{
			avatar.overrideSprite = null;
		}
		if (flag != null)
		{
			flag.sprite = null;
		}
		
		this.ClearTexts();
		this.ClearListeners();
		this.ClearFlag();
	}

	public void ClearTexts()
	{
		Color white = new Color(0.20784314f, 0.32156864f, 0.39215687f);
		
		for (int count = 0; count < (allTexts != null ? this.allTexts.Length : 0); ++count)
		{
			Text curText = this.allTexts[count];
			
			if (curText == null)
			{
				continue;
			}

			curText.color = white;
			curText.text  = null;
		}
	}

	public void ClearListeners()
	{
		if (this.seeUserButton != null)
		{
			this.seeUserButton.RemoveAllClickListeners();
		}
	}

	public void ClearFlag(bool shouldResetCountry = true)
	{
		if (this.flag != null)
		{
			this.flag.sprite = null;
			this.flag.enabled = false;
		}

		if (shouldResetCountry)
		{
			// Nulling the country makes the next SetFlag reload the flag, even for the same
			// country.
			this.currentCountry = null;
		}
	}

	private void SetFlag()
	{
		if (this.flag != null)
		{
			// With no country, the flag falls back to the sprite captured in Start.
			if (this.defaultFlagSprite != null && (this.currentRankDisplayed == null || string.IsNullOrEmpty(this.currentRankDisplayed.countryDisplayed)))
			{
				this.flag.sprite = this.defaultFlagSprite;
				this.currentCountry = null;
			}

			if (this.currentRankDisplayed != null && !string.IsNullOrEmpty(this.currentRankDisplayed.countryDisplayed) && this.currentCountry != this.currentRankDisplayed.countryDisplayed)
			{
				// Builds the flag address from the remote base, a size of 32 and the upper-cased
				// country code, for example base/32/FR.png for fr.
				string url = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + 32 + "/" + this.currentRankDisplayed.countryDisplayed.ToUpper() + ".png";

				// StartCoroutine needs an active object; an inactive row retries when OnEnable
				// calls SetFlag.
				if (this.gameObject.activeInHierarchy)
				{
					this.StartCoroutine(ImageUtils.LoadImage(url, delegate (Texture2D texture)
					{
						ImageUtils.SetTextureToImage(texture, this.flag, false, false, 100f);
						this.flag.enabled = true;
						this.flag.preserveAspect = true;
						this.currentCountry = this.currentRankDisplayed.countryDisplayed;
					}));
				}
			}
		}
	}

	public bool UpdateRow(RankingLine rank, Action<RankingRow, string> OnUserRankSelected = null)
	{
		this.currentRankDisplayed = rank;
		this.gameObject.SetActive(true);

		if (this.position != null)
		{
			// Ranks of zero or below show no position text, while positive ones get a trailing
			// dot, as in 12.
			if (rank.rankDisplayed > 0)
			{
				this.position.text = string.Format("{0}.", VRStringUtils.FormatInt(rank.rankDisplayed));
			}
			else
			{
				this.position.text = string.Empty;
			}
		}

		if (this.userName != null)
		{
			this.userName.text = rank.nameDisplayed;
		}

		if (this.time != null)
		{
			this.time.text = rank.unitsDisplayed;
		}

		this.SetFlag();

		if (this.activeWhenEven != null)
		{
			this.activeWhenEven.SetActive(!rank.IsOdd);
		}

		if (this.seeUserButton != null)
		{
			if (OnUserRankSelected != null)
			{
				this.seeUserButton.enabled = true;
				this.seeUserButton.RemoveAllClickListeners();
				this.seeUserButton.AddClickListener(() => OnUserRankSelected(this, rank.idDisplayed));
			}
			else
			{
				this.seeUserButton.enabled = false;
			}
		}

		if (this.avatar != null && !string.IsNullOrEmpty(rank.avatarHash))
		{
			if (this.gameObject.activeInHierarchy)
			{
				m_pushedAvatarHandler = null;
				// The handler is not stored here; a failed load clears the override sprite.
				if (!new AvatarHandler(this, this.avatar, rank.avatarHash, "default").TryLoad())
				{
					this.avatar.overrideSprite = null;
				}
			}
			else
			{
				m_pushedAvatarHandler = new AvatarHandler(this, this.avatar, rank.avatarHash, "default");
				this.avatar.overrideSprite = null;
			}
		}

		return true;
	}

	public bool UpdateVSRRow(VSRRankingLine vsrRank)
	{
		// UpdateRow returns true at its only exit, so the delta branch runs on every call.
		if (this.UpdateRow(vsrRank))
		{
			if (this.pointsDelta != null)
			{
				this.pointsDelta.text = vsrRank.pointsDelta;

				// A lastPoints of zero hides the delta text; positive values turn it green and
				// negative ones red, and otherwise the colour captured in Start is restored.
				if (vsrRank.lastPoints == 0)
				{
					this.pointsDelta.text = string.Empty;
				}

				if (vsrRank.lastPoints > 0)
				{
					this.pointsDelta.color = ColorExtensions.PositiveGreen;
				}
				else if (vsrRank.lastPoints < 0)
				{
					this.pointsDelta.color = ColorExtensions.NegativeRed;
				}
				else
				{
					this.pointsDelta.color = this.defaultPointsColor;
				}
			}

			return true;
		}

		return false;
	}

	public void SetClicked(bool clicked)
	{
		if (this.clickedBg != null)
		{
			this.clickedBg.SetActive(clicked);
		}

		if (this.seeUserButton != null)
		{
			this.seeUserButton.enabled = !clicked;
		}

		for (int count = 0; count < this.allTexts.Length; ++count)
		{
			this.allTexts[count].color = clicked ? Color.white : new Color(0.20784314f, 0.32156864f, 0.39215687f);
		}
	}
}
