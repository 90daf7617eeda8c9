/*
 * Enables a slide's previous and next buttons only once that slide's entering move has finished,
 * and hides previous on the first slide. It finds its collaborators by hierarchy: the parent holds
 * the slide's MoveUIElementTo, the grandparent holds the TutorialSlidesManager, and children 0, 1
 * and 2 are the previous, next and optional stop buttons. The manager calls Deactivate on the
 * outgoing slide.
 */
using UnityEngine;

public class TutorialSlideNavigationButtons : MonoBehaviour
{
	[SerializeField] private ButtonScaleOnMouse m_btnPrevious; 			// The previous tuto button.
	[SerializeField] private ButtonScaleOnMouse m_btnNext; 				// The next tuto button.
	[SerializeField] private ButtonScaleOnMouse m_btnStop; 				// Optional, the button to stop the tuto.
	[SerializeField] private MoveUIElementTo m_slideRootAnim; 			// Parent animation.
	[SerializeField] private TutorialSlidesManager m_slidesManager; 	// Slides manager.

	private MoveUIElementTo _SlideRootAnim
	{
		get
		{
			if (m_slideRootAnim == null) {
				m_slideRootAnim = transform.parent.GetComponent<MoveUIElementTo> ();
			}
			return m_slideRootAnim;
		}
	}
	private TutorialSlidesManager _SlidesManager
	{
		get
		{
			if (m_slidesManager == null) {
				// Expects the manager two levels up, which matches slides being direct children of
				// the manager.
				m_slidesManager = transform.parent.parent.GetComponent<TutorialSlidesManager> ();
			}
			return m_slidesManager;
		}
	}

	private ButtonScaleOnMouse _BtnPrevious
	{
		get
		{
			if (m_btnPrevious == null) {
				m_btnPrevious = transform.GetChild (0).GetComponent<ButtonScaleOnMouse> ();
			}
			return m_btnPrevious;
		}
	}
	private ButtonScaleOnMouse _BtnNext
	{
		get
		{
			if (m_btnNext == null) {
				m_btnNext = transform.GetChild (1).GetComponent<ButtonScaleOnMouse> ();
			}
			return m_btnNext;
		}
	}
	private ButtonScaleOnMouse _BtnStop
	{
		get
		{
			// With fewer than three children this returns null, even if m_btnStop was assigned.
			if (transform.childCount < 3) {
				// No stop button.
				return null;
			}
			if (m_btnStop == null) {
				m_btnStop = transform.GetChild (2).GetComponent<ButtonScaleOnMouse> ();
			}
			return m_btnStop;
		}
	}
	/// <summary>
	/// Called by the manager on the outgoing slide so its buttons can't be clicked during the
	/// transition.
	/// </summary>
	public void Deactivate()
	{
		_BtnPrevious.IsEnabled = false;
		_BtnNext.IsEnabled = false;
	}
	private void OnEnable()
	{
		// The manager updates m_index before TutorialSlide.Play activates the slide, so this reads
		// the incoming slide's index; for example on slide 0 previous is hidden.
		_BtnPrevious.gameObject.SetActive (!_SlidesManager.IsOnFirstSlide);
		_BtnNext.gameObject.SetActive (true);
		// Both buttons stay disabled until the slide's move finishes.
		_BtnPrevious.IsEnabled = false;
		_BtnNext.IsEnabled = false;
		_SlideRootAnim.RemoveOnFinishedEventListener (_OnSlideShown);
		// Removing first prevents a double registration. This must run after the manager's
		// RemoveAllOnFinishedEventListeners on the same animation, which Next and Previous ensure
		// by clearing before Play activates the slide.
		_SlideRootAnim.AddOnFinishedEventListener (_OnSlideShown);
	}
	private void OnDisable()
	{
		_SlideRootAnim.RemoveOnFinishedEventListener (_OnSlideShown);
	}

	private void _OnSlideShown()
	{
		// Runs when the parent slide's move finishes.
		_BtnPrevious.IsEnabled = true;
		_BtnNext.IsEnabled = true;
	}
}
