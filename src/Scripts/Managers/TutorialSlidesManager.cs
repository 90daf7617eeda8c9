/*
 * Runs the tutorial as an ordered series of slides, one per direct child of this object. OnAwake
 * hides every slide and caches its MoveUIElementTo. Play configures the help button, end title and
 * show-next-time toggle, then calls Next. Next and Previous change m_index, stop the outgoing
 * slide and raise the incoming one above it. The outgoing slide is hidden only when the incoming
 * move finishes. _OnDone hides everything, resets m_index to -1 and fires any stored callbacks.
 */
using UnityEngine;
using System;

public class TutorialSlidesManager : Singleton<TutorialSlidesManager>
{
	#region Serialized
	[SerializeField] private bool m_shouldRestartOnPreviousInLastSlide = true; 				// When previous is pressed when in the last slide, go to the first one.
	[SerializeField] private BtnHelp m_btnHelp; 											// The help button to hide and show.
	[SerializeField] private LocalizedTextEndTutorial m_endTutorialLocalizedTitle; 			// Final title.
    [SerializeField] private GameObject m_showNextTimeContainerGo; 							// reference to the object containing the toggle 'show next time'.
    #endregion
    #region Player Prefs Key
    /// <summary>
    /// ToggleTutorialShowNextTime reads and flips this same key as a literal string.
    /// </summary>
    public const string PlayerPrefsKeyShouldShowTutorial = "shouldShowTutorial";
	public const string PlayerPrefsKeyShouldShowTutorialPerLeg = "shouldShowTutorial_{0}_{1}";

	/// <summary>
	/// For example raceId 3 and legNum 2 give "shouldShowTutorial_3_2".
	/// </summary>
	public static string GetPlayerPrefsKeyShouldShowTutorialPerLeg(int raceId, int legNum)
	{
		return string.Format (PlayerPrefsKeyShouldShowTutorialPerLeg, raceId, legNum);
	}
    #endregion

    #region System
    /// <summary>
    /// -1 means no tutorial is running. Every Play overload refuses to start unless it is -1, and
    /// _OnDone puts it back.
    /// </summary>
    private int m_index = -1;													// Two purposes with one variable: an index, also boolean.

	private MoveUIElementTo[] m_slideAnims; 									// Cache tutorial-slides animations.

	private int m_numSlides;													// Number of slides, to have the bounds.
	private Action m_callback;													// Callback to call at the end of all animations.
	/// <summary>
	/// Set only by the Play overload taking Action&lt;object&gt;, and invoked with m_arg after
	/// m_callback in _OnDone.
	/// </summary>
	private Action<object> m_callbackArg;  										// Callback to call at the end of all animations.
	private object m_arg;														// Argument to pass when using the CallbackArg as the callback.
	#endregion

	#region Properties
	public int CurrentIndex
	{
		get
		{
			return m_index;
		}
	}
	public bool IsOnFirstSlide
	{
		get
		{
			// Also true at -1, before the first Next.
			return m_index <= 0; // Don't forget -1
		}
	}
	public bool IsOnLastSlide
	{
		get
		{
			// With 4 slides this is true at index 3. With 0 slides it is true even at -1.
			return m_index >= m_numSlides - 1; // Don't forget -1
		}
	}
	private BtnHelp _BtnHelp
	{
		get
		{
			if (m_btnHelp == null) {
				m_btnHelp = GetComponentInChildren<BtnHelp> ();
			}
			return m_btnHelp;
		}
	}
	private LocalizedTextEndTutorial _EndTutorialLocalizedTitle
	{
		get
		{
			if (m_endTutorialLocalizedTitle == null) {
				m_endTutorialLocalizedTitle = GetComponentInChildren<LocalizedTextEndTutorial> ();
			}
			return m_endTutorialLocalizedTitle;
		}
	}
	#endregion

	#region Manager
	protected override void OnAwake ()
	{
		Transform t = transform;
		// Child order is slide order, and each child is expected to carry MoveUIElementTo and
		// TutorialSlide.
		m_numSlides = t.childCount;
		m_slideAnims = new MoveUIElementTo[m_numSlides];
		GameObject go;
		for (int i = 0; i < m_numSlides; i++) {
			go = t.GetChild (i).gameObject;
			// Disactivate the slides.
			go.SetActive (false);

			m_slideAnims [i] = go.GetComponent<MoveUIElementTo> ();
		}
	}

	public void Play(Action<object> callback, object arg, bool shouldActivateHelpButton = true)
	{
		if (m_index > -1) {
			// Already started.
			return;
		}
		// A null callback leaves any callback stored by an earlier call in place.
		if (callback != null) {
			m_arg = arg;
			m_callbackArg = callback;
		}
		_Setup (shouldActivateHelpButton);
		Next ();
	}
	public void Play(Action callback, bool shouldActivateHelpButton = true)
	{
		if (m_index > -1) {
			// Already started.
			return;
		}
		if (callback != null) {
			m_callback = callback;
		}
		_Setup (shouldActivateHelpButton);
		Next ();
	}
	public void Play(bool shouldActivateHelpButton = true)
	{
		if (m_index > -1) {
			// Already started.
			return;
		}
		_Setup (shouldActivateHelpButton);
		Next ();
	}
	public void Stop()
	{
		_OnDone ();
	}
	/// <summary>
	/// Next this instance.
	/// </summary>
	public void Next()
	{
		if (m_index == m_numSlides) {
			return;
		}

		// From -1 this shows slide 0. Stepping past the end finishes, for example with 3 slides
		// index 2 becomes 3 and _OnDone runs.
		m_index++;
		if (m_index >= m_numSlides) {
			_OnDone ();
			return;
		}
		MoveUIElementTo currSlideAnim = m_slideAnims [m_index];
		// Clearing stale listeners keeps a hide action from an earlier transition from firing at
		// the end of this move.
		currSlideAnim.RemoveAllOnFinishedEventListeners ();
		if (m_index > 0) {
			MoveUIElementTo prevSlideAnim = m_slideAnims [m_index - 1];
			prevSlideAnim.RemoveAllOnFinishedEventListeners ();

			prevSlideAnim.transform.SetAsLastSibling ();
			prevSlideAnim.GetComponentInChildren<TutorialSlideNavigationButtons> ().Deactivate ();
			prevSlideAnim.GetComponent<TutorialSlide>().Stop();

			// The outgoing slide stays active until the incoming slide's move finishes, then it is
			// hidden.
			currSlideAnim.AddOnFinishedEventListener (()=>{
				prevSlideAnim.gameObject.SetActive(false);
			});
		}

		// Next sets true and Previous sets false; this flag is the only difference between the two
		// directions here.
		currSlideAnim.ShouldFlipStartPositionX = true;
		currSlideAnim.transform.SetAsLastSibling ();
		currSlideAnim.GetComponent<TutorialSlide>().Play();
	}
	/// <summary>
	/// Previous this instance.
	/// </summary>
	public void Previous()
	{
		// Does nothing at index 0 or when not running (-1).
		if (m_index <= 0) {
			return;
		}
		// With 4 slides at index 3 and restart enabled, the index becomes 0 and slide 3 is the
		// outgoing slide. With restart disabled the index becomes 2 and prevIndex is -1, so this
		// call neither stops nor hides slide 3.
		bool isOnLastSlide = m_index == m_numSlides - 1;

		if (isOnLastSlide && m_shouldRestartOnPreviousInLastSlide) {
			m_index = 0;
		} else {
			m_index--;
		}
		MoveUIElementTo currSlideAnim = m_slideAnims [m_index];
		currSlideAnim.RemoveAllOnFinishedEventListeners ();
		int prevIndex = isOnLastSlide ? 
			(m_shouldRestartOnPreviousInLastSlide ? m_numSlides - 1 : -1) : (m_index + 1);

		if (prevIndex > -1) {
			MoveUIElementTo prevSlideAnim = m_slideAnims [prevIndex];
			prevSlideAnim.RemoveAllOnFinishedEventListeners ();

			prevSlideAnim.transform.SetAsLastSibling ();
			prevSlideAnim.GetComponentInChildren<TutorialSlideNavigationButtons> ().Deactivate ();
			prevSlideAnim.GetComponent<TutorialSlide>().Stop();

			currSlideAnim.AddOnFinishedEventListener (()=>{
				prevSlideAnim.gameObject.SetActive(false);
			});
		}

		currSlideAnim.ShouldFlipStartPositionX = false;
		currSlideAnim.transform.SetAsLastSibling ();
		currSlideAnim.GetComponent<TutorialSlide>().Play();
	}
	#endregion

	#region Private methods
	private void _Setup(bool shouldActivateHelpButton = true)
	{
		if (_BtnHelp != null) {
			// Toggles the help button's parent object, not the button itself.
			_BtnHelp.transform.parent.gameObject.SetActive (shouldActivateHelpButton);
		}
		if (_EndTutorialLocalizedTitle != null) {
			_EndTutorialLocalizedTitle.ShouldUseAltKey = shouldActivateHelpButton;
		}

        if (m_showNextTimeContainerGo != null) {
            // The show-next-time toggle is shown exactly when the help button is hidden.
            m_showNextTimeContainerGo.SetActive(!shouldActivateHelpButton);
        }
    }
	private void _OnDone()
	{
		// Reset anims
		MoveUIElementTo slideAnim;
		for (int i = 0; i < m_numSlides; i++) {
			slideAnim = m_slideAnims [i];
			slideAnim.RemoveAllOnFinishedEventListeners ();
			slideAnim.gameObject.SetActive (false);
			// Moving each slide to the end in index order restores the original child order.
			slideAnim.transform.SetAsLastSibling ();
		}

		// Reset before the callbacks run, so a callback can call Play again.
		m_index = -1;
		if (m_callback != null) {
			m_callback ();
			m_callback = null;
		}
		if (m_callbackArg != null) {
			m_callbackArg (m_arg);
			m_callbackArg = null;
		}
		m_arg = null;
	}
	#endregion
}
