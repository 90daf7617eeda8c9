/*
 * Switches between secondary screens, the direct children of secondaryScreensParent collected in
 * Awake, showing one at a time and falling back to defaultScreen. Init runs on every enable and
 * also drives the loading overlay. Update fades the overlay image's alpha toward 1 while loading
 * is shown and toward 0 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScreenManager : MonoBehaviour
{
	[SerializeField]					GameObject				secondaryScreensParent;
	[SerializeField]					GameObject				defaultScreen;
	[SerializeField]					RectTransform			background;
	[SerializeField]					RectTransform			toHide;
	[SerializeField]					RectTransform			loadingScreen;

	Transform[]					secondaryTransforms;

	List<GameObject>			secondaryScreenList = new List<GameObject>();

	bool						m_showingLoading;

	[SerializeField]			bool					isLoadingAtStart = true;
	float						m_loadingAlpha = 1.0f;
	[SerializeField]			float					m_loadingFadeTimeS = 0.8f;

	void OnEnable()
	{
		this.Init();
	}

	void Awake()
	{
		// Includes inactive descendants, but only direct children are kept as screens.
		secondaryTransforms = secondaryScreensParent.GetComponentsInChildren<Transform>(true);
		
		for (int count = 0; count < this.secondaryTransforms.Length; ++ count)
		{
			if (this.secondaryTransforms[count].parent == this.secondaryScreensParent.transform)
			{
				this.secondaryScreenList.Add(this.secondaryTransforms[count].gameObject);
			}
		}
	}

	void Update()
	{
		if (!m_showingLoading)
		{
			if (m_loadingAlpha == 0.0f)
			{
				return;
			}
			// Fades over m_loadingFadeTimeS; with 0.8 s at 60 fps each frame removes about 0.021,
			// so a full fade takes about 48 frames.
			m_loadingAlpha -= Time.deltaTime / m_loadingFadeTimeS;
			if (m_loadingAlpha <= 0.0f)
			{
				m_loadingAlpha = 0.0f;
				if (this.loadingScreen != null)
				{
					loadingScreen.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			if (m_loadingAlpha == 1.0f)
			{
				return;
			}
			// m_showingLoading only becomes true while loadingScreen is set, so it is used
			// unchecked here; a hidden overlay restarts its fade from zero.
			if (!loadingScreen.gameObject.activeSelf)
			{
				loadingScreen.gameObject.SetActive(true);
				m_loadingAlpha = 0.0f;
			}
			m_loadingAlpha += Time.deltaTime / m_loadingFadeTimeS;
			if (m_loadingAlpha >= 1.0f)
			{
				m_loadingAlpha = 1.0f;
			}
		}

		if (this.loadingScreen != null)
		{
			Image loadingImage = this.loadingScreen.GetComponent<Image>();
			Color colour = loadingImage.color;
			colour.a = m_loadingAlpha;
			loadingImage.color = colour;
		}
	}

	public void Init()
	{
		if (this.defaultScreen != null)
		{
			this.ShowScreen(this.defaultScreen);
		}
		else
		{
			this.CloseSecondaryScreens();
		}

		SetLoading(isLoadingAtStart);
    }

	public void ShowScreen(GameObject screen = null)
	{
		// Asking again for a screen that is already open acts as a toggle and returns to the Init
		// layout.
		if (screen != null && screen.gameObject.activeInHierarchy && screen != this.defaultScreen)
		{
			this.Init();
			return;
		}

		foreach (GameObject screenToToggle in this.secondaryScreenList)
		{
				screenToToggle.SetActive(screen != null && screen == screenToToggle);
		}


        if (this.background != null)
		{
			this.background.gameObject.SetActive(true);
		}

        if (this.toHide != null)
		{
			// toHide is visible only when no secondary screen is shown.
			this.toHide.gameObject.SetActive(screen == null);
		}
    }

	public void CloseSecondaryScreens()
	{
		this.ShowScreen();
		
		if (this.background != null)
		{
			this.background.gameObject.SetActive(false);
		}

    }

	public void SetLoading(bool isLoading)
	{
		if (this.loadingScreen == null)
		{
			return;
		}

		m_showingLoading = isLoading;
	}
}
