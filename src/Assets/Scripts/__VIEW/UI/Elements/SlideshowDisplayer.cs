/*
 * Lays slides out one screen width apart and eases their container toward the current slide every
 * frame. GoNext, GoPrevious and GoToSlide change the index and call UpdateSettings, which blocks
 * input, shows the target slide and hides its SlideElementAnimation children. When Update finds
 * the container within 5 units of its target, SetActiveSlides hides the neighbouring slides and
 * reactivates those children. Within 1.5 units, Update snaps the container into place and accepts
 * input again. GoNext on the last slide calls OnQuit instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideshowDisplayer : MonoBehaviour
{
	[SerializeField]
	protected RectTransform m_slidesCanvasTransform;

	[SerializeField]
	protected GameObject[] m_slides;

	[SerializeField]
	protected Button closeButton;

	[SerializeField]
	[Range(0.1f, 30f)]
	protected float m_speedFactor = 6f;

	protected int m_currentSlideIndex;

	protected bool m_updating = true;

	protected float m_shownPosX;

	protected float m_width;

	protected bool m_onClickEnabled = true;

	public int GetSlidesIndex => m_currentSlideIndex;

	public int GetSlidesLength => m_slides.Length;

	public bool IsLastSlide => m_currentSlideIndex == m_slides.Length - 1;

	public bool IsFirstSlide => m_currentSlideIndex == 0;

	protected void OnEnable()
	{
		m_width = Screen.width;
		m_updating = true;
		for (int i = 0; i < m_slides.Length; i++)
		{
			m_slides[i].SetActive(false);
		}
		// At least one slide must be assigned, or this indexing throws.
		m_slides[0].SetActive(true);
		m_currentSlideIndex = 0;
		RecalculateScreenWidth();
		UpdateSettings();
	}

	private void Update()
	{
		if (!m_slidesCanvasTransform.gameObject.activeInHierarchy)
		{
			return;
		}
		Vector2 anchoredPosition = m_slidesCanvasTransform.anchoredPosition;
		Vector2 target = anchoredPosition;
		// Slide i sits at width*(i+1), so this offset brings it into view, e.g. width 1080, index
		// 2 and m_shownPosX 0 give -3240.
		target.x = m_shownPosX - m_width * (float)(m_currentSlideIndex + 1);
		if (Mathf.Abs(anchoredPosition.x - target.x) < 5f)
		{
			SetActiveSlides();
			if (Mathf.Abs(anchoredPosition.x - target.x) < 1.5f)
			{
				m_slidesCanvasTransform.anchoredPosition = target;
				m_onClickEnabled = true;
				return;
			}
		}
		// After a screen resize the slides are laid out again and the container jumps straight to
		// the target instead of easing.
		if (m_width != (float)Screen.width)
		{
			RecalculateScreenWidth();
			m_width = Screen.width;
			m_slidesCanvasTransform.anchoredPosition = target;
		}
		else
		{
			// Each frame covers a fraction of the remaining gap, e.g. speed 6 at 60 fps moves
			// about a tenth of it, so motion slows near the target.
			m_slidesCanvasTransform.anchoredPosition = Vector2.Lerp(anchoredPosition, target, Time.deltaTime * m_speedFactor);
		}
	}

	protected void SetActiveSlides()
	{
		if (!m_updating)
		{
			return;
		}
		if (m_currentSlideIndex - 1 >= 0)
		{
			m_slides[m_currentSlideIndex - 1].SetActive(false);
		}
		if (!IsLastSlide)
		{
			m_slides[m_currentSlideIndex + 1].SetActive(false);
		}
		SlideElementAnimation[] componentsInChildren = m_slides[m_currentSlideIndex].GetComponentsInChildren<SlideElementAnimation>(includeInactive: true);
		foreach (SlideElementAnimation slideElementAnimation in componentsInChildren)
		{
			slideElementAnimation.gameObject.SetActive(value: true);
		}
		// Clearing the flag makes this run once per navigation; UpdateSettings sets it again.
		m_updating = false;
	}

	public void GoNext()
	{
		if (IsLastSlide)
		{
			OnQuit();
		}
		else if (m_onClickEnabled)
		{
			m_currentSlideIndex++;
			// The clamp keeps the index within the slides even if it was already at the end.
			m_currentSlideIndex = Mathf.Min(m_currentSlideIndex, m_slides.Length - 1);
			UpdateSettings();
		}
	}

	public void GoPrevious()
	{
		if (m_onClickEnabled && !IsFirstSlide)
		{
			m_currentSlideIndex--;
			m_currentSlideIndex = Mathf.Max(m_currentSlideIndex, 0);
			UpdateSettings();
		}
	}

	public void GoToSlide(int slideIdx)
	{
		if (m_onClickEnabled)
		{
			m_currentSlideIndex = slideIdx;
			m_currentSlideIndex = Mathf.Max(m_currentSlideIndex, 0);
			// Out-of-range requests are clamped, e.g. 10 with 4 slides goes to slide 3.
			m_currentSlideIndex = Mathf.Min(m_currentSlideIndex, m_slides.Length - 1);
			UpdateSettings();
		}
	}

	protected virtual void OnQuit()
	{
		base.gameObject.SetActive(value: false);
	}

	protected virtual void UpdateSettings()
	{
		// Input stays blocked until Update snaps onto the new slide, so clicks during the slide
		// are ignored.
		m_onClickEnabled = false;
		m_updating = true;
		GameObject obj = m_slides[m_currentSlideIndex];
		obj.SetActive(value: true);
		SlideElementAnimation[] componentsInChildren = obj.GetComponentsInChildren<SlideElementAnimation>();
		foreach (SlideElementAnimation slideElementAnimation in componentsInChildren)
		{
			slideElementAnimation.gameObject.SetActive(value: false);
		}
	}

	protected void RecalculateScreenWidth()
	{
		for (int i = 0; i < m_slides.Length; i++)
		{
			RectTransform component = m_slides[i].GetComponent<RectTransform>();
			// Slide 0 starts one full screen width to the right, which is why the target offset
			// uses index+1.
			component.anchoredPosition = new Vector2(Screen.width, 0f) * (i + 1);
		}
	}
}
