/*
 * Runs one tutorial step. Once the display object's fade-in time has passed, it shows and arms a
 * help button and sets IsRunning to true. A click on the button hides the pointer arrow, jumps any
 * earlier move animation to its end and plays the closing move. The popup opens once that move's
 * full duration has elapsed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TutorialStepHelper0 : TutorialStepBase
{
	[SerializeField]
	private ButtonScaleOnMouse m_buttonHelp;

	[SerializeField]
	private TutorialPopup m_popupHelper;

	[SerializeField]
	private MoveUIElementTo m_prevEndAnim;

	[SerializeField]
	private MoveUIElementTo m_endAnim;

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
		m_buttonHelp.transform.parent.gameObject.SetActive(true);
		m_buttonHelp.IsEnabled = true;
		// Removing before adding keeps Begin from stacking a second handler on the button if the
		// step starts again.
		m_buttonHelp.RemoveClickListener(new UnityAction(_OnClickOnHelp));
		m_buttonHelp.AddClickListener(new UnityAction(_OnClickOnHelp));
		IsRunning = true;
	}

	private void _OnClickOnHelp()
	{
		m_buttonHelp.RemoveClickListener(new UnityAction(_OnClickOnHelp));
		m_arrowFadeOut.Deactivate();
		if (m_prevEndAnim != null)
		{
			m_prevEndAnim.AdvanceToFinish();
		}
		m_endAnim.enabled = true;
		if (!m_endAnim.IsAutoPlay)
		{
			m_endAnim.Play();
		}
		// Invoke finds the method by its name, so renaming _ShowPopup means changing this string
		// too.
		Invoke("_ShowPopup", m_endAnim.TotalAnimationTimeS);
	}

	private void _ShowPopup()
	{
		m_popupHelper.Show();
	}
}
