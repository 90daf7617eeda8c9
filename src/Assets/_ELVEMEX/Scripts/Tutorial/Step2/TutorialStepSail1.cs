/*
 * Runs the best-sail step. It fills the current and best speed labels from the tutorial wind,
 * waits for the display fade-in, and then waits for a click on the best-sail button. That click
 * hides the sail popup and sets IsInFoc on the wind. It also swaps in the jib icon and a localized
 * name. After a set delay it moves on with Next.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialStepSail1 : TutorialStepBase
{
	[SerializeField]
	private Sprite m_spriteFoc;

	[SerializeField]
	private Text m_labelSail;

	[SerializeField]
	private Text m_labelCurrentSpeed;

	[SerializeField]
	private Text m_labelBestSpeed;

	[SerializeField]
	private Image m_iconSail;

	[SerializeField]
	private ButtonScaleOnMouse m_buttonBestSail;

	[SerializeField]
	private TutorialPopup m_sailPopup;

	[SerializeField]
	private FadeOutToDeactivate m_arrowFadeOut;

	[SerializeField]
	private float m_nextStepDelayS = 1f;

	public override IEnumerator Begin()
	{
		Localizator localizator = ((!(Game.Instance != null)) ? null : Game.Instance.Localizator);
		// Both speed labels are filled before the object is activated, so they already show values
		// when the fade-in starts. They use the same markup and differ only in the arguments
		// passed to GetSpeed.
		m_labelBestSpeed.text = string.Format("<b>{0}</b> <color=#{2}>{1}</color>", VRStringUtils.FloatToString(Singleton<TutorialWind>.Instance.GetSpeed(float.NaN, true)), (localizator != null) ? localizator.GetLoc("vro.app.general.Nds", "Kts") : "Kts", "c1d4ebff");
		m_labelCurrentSpeed.text = string.Format("<b>{0}</b> <color=#{2}>{1}</color>", VRStringUtils.FloatToString(Singleton<TutorialWind>.Instance.GetSpeed()), (localizator != null) ? localizator.GetLoc("vro.app.general.Nds", "Kts") : "Kts", "c1d4ebff");
		// IsRunning stays false during the fade-in wait and becomes true once the button is armed.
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
		m_buttonBestSail.RemoveClickListener(new UnityAction(_OnBestSailChosen));
		m_buttonBestSail.AddClickListener(new UnityAction(_OnBestSailChosen));
		IsRunning = true;
	}

	private void _OnBestSailChosen()
	{
		m_buttonBestSail.RemoveClickListener(new UnityAction(_OnBestSailChosen));
		m_sailPopup.Hide();
		// IsInFoc is set on the shared wind singleton, so any later code that reads it sees the
		// jib selection.
		Singleton<TutorialWind>.Instance.IsInFoc = true;
		m_iconSail.overrideSprite = m_spriteFoc;
		Localizator localizator = ((!(Game.Instance != null)) ? null : Game.Instance.Localizator);
		// Without a Localizator the label falls back to the literal "Foc".
		m_labelSail.text = ((localizator != null) ? localizator.GetLoc($"vro.app.general.SailNameJib", string.Empty) : "Foc");
		m_arrowFadeOut.Deactivate();
		// Next is looked up by name. It runs m_nextStepDelayS seconds later, with a default of one
		// second.
		Invoke("Next", m_nextStepDelayS);
	}
}
