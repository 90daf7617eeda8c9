/*
 * Runs the sail-button step. After the display fade-in it arms the sails button. The first click
 * unhooks and disables the button, fades the arrow and plays the closing move. The sail popup then
 * appears after the move's duration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TutorialStepSail0 : TutorialStepBase
{
	[SerializeField]
	private ButtonScaleOnMouse m_buttonSails;

	[SerializeField]
	private MoveUIElementTo m_endAnim;

	[SerializeField]
	private TutorialPopup m_sailPopup;

	[SerializeField]
	private FadeOutToDeactivate m_arrowFadeOut;

	public override IEnumerator Begin()
	{
		IsRunning = false;
		base.gameObject.SetActive(true);
		if (m_displayGameObject != null)
		{
			FadeInOnEnable list;
			FadeInOnEnable fadeInOnEnable = (list = m_displayGameObject.GetComponent<FadeInOnEnable>());
			if (list != null)
			{
				yield return new WaitForSeconds(fadeInOnEnable.TotalTimeS);
			}
		}
		m_buttonSails.IsEnabled = true;
		m_buttonSails.RemoveClickListener(new UnityAction(_OnClickOnSails));
		m_buttonSails.AddClickListener(new UnityAction(_OnClickOnSails));
		IsRunning = true;
	}

	private void _OnClickOnSails()
	{
		m_buttonSails.RemoveClickListener(new UnityAction(_OnClickOnSails));
		// The button is also disabled here so that it stays inert once its one click has been
		// handled.
		m_buttonSails.IsEnabled = false;
		m_arrowFadeOut.Deactivate();
		m_endAnim.enabled = true;
		if (!m_endAnim.IsAutoPlay)
		{
			m_endAnim.Play();
		}
		// The delay equals the move's length, so the popup appears when the move has finished.
		Invoke("_ShowPopup", m_endAnim.TotalAnimationTimeS);
	}

	private void _ShowPopup()
	{
		m_sailPopup.Show();
	}
}
