/*
 * Loads a branded background image from a URL into a UI image and shows its container only when
 * the load succeeds. On awake it takes the player manager's branded URL if none is set, then loads
 * unless the image is already loaded or a load is running. Setting URL while active starts a new
 * load. The m_isLoading flag blocks a second coroutine, and _OnDone clears it and sets visibility.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the loading of a background image 
/// </summary>
public class LobbyBrandingBackground : Singleton<LobbyBrandingBackground>
{
	[SerializeField] private Image m_backgroundImage = null;
	[SerializeField] private FadeUI m_imageAnim = null;
	[SerializeField] private GameObject m_container = null;

	private string m_url = null;
	private bool m_isLoading = false;

	public string URL
	{
		get { return m_url; }
		set
		{
			// A null value is never skipped, so assigning null again still triggers a load, which
			// just hides the container.
			if (value != null && m_url == value)
				return;
			m_url = value;
			if (isActiveAndEnabled)
				_LoadImage();
		}
	}
	/// <summary>
	/// With no URL there is nothing to load, so it counts as loaded.
	/// </summary>
	public bool IsLoaded { get { return string.IsNullOrEmpty(m_url) || m_backgroundImage.overrideSprite != null && m_backgroundImage.gameObject.activeSelf; } }

	protected override void OnAwake()
	{
		if(string.IsNullOrEmpty(m_url))
		{
			Game game = Game.Instance;
			var pManager = game != null ? game.PlayerManager : null;
			if(pManager != null && !string.IsNullOrEmpty(pManager.BrandedBackgroundImageUrl))
			{
				URL = pManager.BrandedBackgroundImageUrl;
			}
		}
		if (IsLoaded || m_isLoading)
			return;
		_LoadImage();
	}

	#region image
	private void _LoadImage()
	{
		if (m_isLoading)
			return;
		m_isLoading = true;
		// The container stays hidden until a load succeeds.
		m_container.SetActive(false);
		if (string.IsNullOrEmpty(m_url))
		{
			_OnDone(false);
			return;
		}

		StartCoroutine(ImageUtils.LoadImage(m_url, _OnTextureLoaded, true, true, true));
	}
	private void _OnTextureLoaded(Texture2D texture)
	{
		if (texture == null)
		{
			_OnDone(false);
			return;
		}
		_OnDone(ImageUtils.SetTextureToImage(texture, m_backgroundImage));
	}
	private void _OnDone(bool success)
	{
		m_isLoading = false;
		if (!success)
		{
			m_backgroundImage.overrideSprite = null;
			m_container.SetActive(false);
			return;
		}
		m_container.SetActive(true);
		// An inactive object can't play the fade, so it jumps to its finished state.
		if (!isActiveAndEnabled && m_imageAnim != null)
			m_imageAnim.AdvanceToFinish();
	}
	#endregion
}
