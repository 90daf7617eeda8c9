/*
 * Resets the scene each time the step is enabled. It shows the tutorial boat and places it at the
 * checkpoint position for index -1. It turns the compass to m_startHeading, 135 degrees by
 * default, and sets the sail label, falling back to "Spi".
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepStart : TutorialStepBase
{
	[SerializeField]
	private Text m_labelSail;

	[SerializeField]
	private int m_startHeading = 135;

	protected override void OnEnable()
	{
		base.OnEnable();
		if (Singleton<TutorialBoat>.Instance != null)
		{
			Singleton<TutorialBoat>.Instance.gameObject.SetActive(true);
			Singleton<TutorialBoat>.Instance.Position = Singleton<TutorialCheckpoints>.Instance.GetPosition(-1);
		}
		if (Singleton<TutorialCompassController>.Instance != null)
		{
			Singleton<TutorialCompassController>.Instance.AngleDegrees = m_startHeading;
		}
		m_labelSail.text = ((Game.Instance != null && Game.Instance.Localizator != null) ? Game.Instance.Localizator.GetLoc($"vro.app.general.SailNameSpi", string.Empty) : "Spi");
	}
}
