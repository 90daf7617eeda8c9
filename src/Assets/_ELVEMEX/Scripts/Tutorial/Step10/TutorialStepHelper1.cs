/*
 * Runs one tutorial step as a coroutine. It shows a purchase panel, waits for the purchase button,
 * then holds a fake loading delay. Next it computes a heading from the tutorial boat toward a
 * target transform and fills the suggestion panel with heading, TWA, side and speed, asking
 * TutorialWind for the speed and for the suggested route drawing. After the validate button it
 * applies that heading to the compass, switches TutorialWind out of foc mode, shows the spi sail,
 * and advances TutorialController. Click listeners are cleared before use and right after each
 * click, so no handler from an earlier pass stays attached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialStepHelper1 : TutorialStepBase
{
	[SerializeField]
	private ButtonScaleOnMouse m_buttonPurchase;

	[SerializeField]
	private ButtonScaleOnMouse m_buttonValidate;

	[SerializeField]
	private GameObject m_purchaseContainer;

	[SerializeField]
	private GameObject m_loadingContainer;

	[SerializeField]
	private GameObject m_suggestionContainer;

	[SerializeField]
	private Text m_labelSpeed;

	[SerializeField]
	private Text m_labelHeading;

	[SerializeField]
	private Text m_labelTwaAngle;

	[SerializeField]
	private Text m_labelTwaSide;

	[SerializeField]
	private Transform m_iconTwaTransform;

	[SerializeField]
	private GameObject m_arrow1;

	[SerializeField]
	private GameObject m_arrow2;

	[SerializeField]
	private TutorialPopup m_popupHelp;

	[SerializeField]
	private Transform m_nextTargetTransform;

	[SerializeField]
	private Sprite m_spriteSpi;

	[SerializeField]
	private Text m_labelSail;

	[SerializeField]
	private Image m_iconSail;

	[SerializeField]
	private ButtonScaleOnMouse m_btnHelp;

	[SerializeField]
	private float m_fakeLoadingTimeS = 2f;

	/// <summary>
	/// IsRunning stays false until the optional fade-in wait below has finished.
	/// </summary>
	public override IEnumerator Begin()
	{
		m_purchaseContainer.SetActive(value: true);
		m_loadingContainer.SetActive(value: false);
		m_suggestionContainer.SetActive(value: false);
		m_arrow1.SetActive(value: false);
		m_arrow2.SetActive(value: false);
		m_buttonPurchase.RemoveAllClickListeners();
		m_buttonValidate.RemoveAllClickListeners();
		IsRunning = false;
		base.gameObject.SetActive(value: true);
		m_arrow1.SetActive(value: true);
		// Flag captured by the click lambda; the WaitUntil further down polls it every frame.
		bool isPurchasedClicked = false;
		m_buttonPurchase.AddClickListener(delegate ()
		{
			isPurchasedClicked = true;
		});
		// The purchase listener is attached before this wait, so a click made while the panel is
		// still fading in is already recorded.
		if (m_displayGameObject != null)
		{
			FadeInOnEnable list;
			FadeInOnEnable fadeInOnEnable = (list = m_displayGameObject.GetComponent<FadeInOnEnable>());
			if (list != null)
			{
				yield return new WaitForSeconds(fadeInOnEnable.TotalTimeS);
			}
		}
		IsRunning = true;
		yield return new WaitUntil(() => isPurchasedClicked);
		m_buttonPurchase.RemoveAllClickListeners();
		m_purchaseContainer.SetActive(value: false);
		m_loadingContainer.SetActive(value: true);
		m_suggestionContainer.SetActive(value: false);
		// Fades the first arrow out through its component when it has one, otherwise hides it at
		// once.
		FadeOutToDeactivate fadeOutToDeactivate = m_arrow1.GetComponent<FadeOutToDeactivate>();
		if (fadeOutToDeactivate != null)
		{
			fadeOutToDeactivate.Deactivate();
		}
		else
		{
			m_arrow1.SetActive(value: false);
		}
		yield return new WaitForSeconds(m_fakeLoadingTimeS);
		Vector3 boatPosition = Singleton<TutorialBoat>.Instance.Position;
		Vector3 targetPosition = m_nextTargetTransform.position;
		targetPosition.z = boatPosition.z;
		// Atan2(dx, dy) measures the angle clockwise from the +y axis. For example, a target
		// straight right (dx=1, dy=0) gives 90, straight down gives 180, and straight left gives
		// -90, which the loops below turn into 270.
		float heading = Mathf.Atan2(targetPosition.x - boatPosition.x, targetPosition.y - boatPosition.y) * Mathf.Rad2Deg;
		// These two loops wrap the heading into the range [0, 360).
		while (heading < 0f)
		{
			heading += 360f;
		}
		while (heading >= 360f)
		{
			heading -= 360f;
		}
		m_labelHeading.text = $"{VRStringUtils.FloatToString(heading, 0u, 1u, isZeroDisplayable: false, isForceFract: false, isNegativeDisplayable: false)}°";
		float twa = SailUtils.GetTWA180(Singleton<TutorialWind>.Instance.WindAngleDegrees, heading);
		// A negative TWA is shown as port, anything else as starboard.
		bool isNeg = twa < 0f;
		m_labelTwaAngle.text = $"{VRStringUtils.FloatToString(twa, 0u, 1u, isZeroDisplayable: false, isForceFract: false, isNegativeDisplayable: true)}°";
		Localizator localizator = ((!(Game.Instance != null)) ? null : Game.Instance.Localizator);
		m_labelTwaSide.text = (isNeg ? ((localizator != null) ? localizator.GetLoc("vro.app.general.BabordAbbrev", "Port.") : "Port.") : ((localizator != null) ? localizator.GetLoc("vro.app.general.TribordAbbrev", "Strb.") : "Strb."));
		// Mirrors the TWA icon horizontally for port.
		m_iconTwaTransform.localScale = new Vector3((float)(isNeg ? (-1) : 1), 1f, 1f);
		// Passing false selects the spi curve, which matches the suggestion drawn below and the
		// spi sail applied after validation.
		float speed = Singleton<TutorialWind>.Instance.GetSpeed(twa, false);
		m_labelSpeed.text = VRStringUtils.FloatToString(speed, 1u, 1u, isZeroDisplayable: false, isForceFract: false, isNegativeDisplayable: false);
		m_purchaseContainer.SetActive(value: false);
		m_loadingContainer.SetActive(value: false);
		m_suggestionContainer.SetActive(value: true);
		Singleton<TutorialWind>.Instance.DrawSuggestion(twa, heading, isInFoc: false);
		m_arrow2.SetActive(value: true);
		bool isValidateClicked = false;
		m_buttonValidate.AddClickListener(delegate ()
		{
			isValidateClicked = true;
		});
		yield return new WaitUntil(() => isValidateClicked);
		m_buttonValidate.RemoveAllClickListeners();
		Singleton<TutorialWind>.Instance.ClearSuggestion();
		// After validation the compass takes the suggested heading. IsInFoc is set to false so the
		// live prediction in TutorialWind uses the spi curve, in line with the sail icon and label
		// set next.
		Singleton<TutorialCompassController>.Instance.AngleDegrees = heading;
		Singleton<TutorialWind>.Instance.IsInFoc = false;
		m_iconSail.overrideSprite = m_spriteSpi;
		m_labelSail.text = ((Game.Instance != null && Game.Instance.Localizator != null) ? Game.Instance.Localizator.GetLoc($"vro.app.general.SailNameSpi", string.Empty) : "Spi");
		m_popupHelp.Hide();
		m_btnHelp.IsEnabled = false;
		if (Singleton<TutorialController>.Instance != null)
		{
			Singleton<TutorialController>.Instance.Next();
		}
	}
}
