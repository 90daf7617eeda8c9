/*
 * Opens a localized link when clicked. Start hooks the click onto a ButtonScaleOnMouse if one is
 * found, else onto a Button, and fills in the link. It refills the link each time localization
 * finishes loading. The link is looked up with m_tagAndroid, with m_defaultAndroid passed as the
 * default, and m_defaultAndroid is used directly when no localizer exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnCGUs : MonoBehaviour {

	[SerializeField]
	private ButtonScaleOnMouse m_buttonScale;
	[SerializeField]
	private Button m_button;

	private string m_link;

	[SerializeField]
	private string m_tagWebGL = "vro.app.information.linkCGU";
	[SerializeField]
	private string m_tagiOS = "vro.app.information.linkCGU";
	[SerializeField]
	private string m_tagAndroid = "vro.app.information.linkCGU";
	[SerializeField]
	private string m_tagDefault = "vro.app.information.linkCGU";

	[SerializeField]
	private string m_defaultWebGL = "https://static.sailgame.example/ressources/CGU.htm?v=20181024";
	[SerializeField]
	private string m_defaultiOS = "https://static.sailgame.example/ressources/CGU.htm?v=20181024";
	[SerializeField]
	private string m_defaultAndroid = "https://static.sailgame.example/ressources/CGU.htm?v=20181024";
	[SerializeField]
	private string m_defaultDefault = "https://static.sailgame.example/ressources/CGU.htm?v=20181024";

	/// <summary>
	/// Like _Button below, falls back to a component on the same object when the field is not
	/// assigned in the inspector.
	/// </summary>
	private ButtonScaleOnMouse _ButtonScale {
		get {
			if (m_buttonScale == null) {
				m_buttonScale = GetComponent<ButtonScaleOnMouse>();
			}
			return m_buttonScale;
		}
	}

	private Button _Button {
		get {
			if (m_button == null) {
				m_button = GetComponent<Button>();
			}
			return m_button;
		}
	}

	void Start() {
		var buttonScale = _ButtonScale;
		if (buttonScale != null) {
			// Removing before adding keeps _OnClick registered only once on that component.
			buttonScale.RemoveClickListener(_OnClick);
			buttonScale.AddClickListener(_OnClick);
		} else {
			var button = _Button;
			if (button != null) {
				button.onClick.RemoveListener(_OnClick);
				button.onClick.AddListener(_OnClick);
			}
		}

		_SetLink();
		// Subscribed so the link takes the localized value once localization data arrives.
		Localizator.OnLocalizationLoaded += _SetLink;
	}

	void _SetLink() {
		m_link = (Game.Instance == null || Game.Instance.Localizator == null) ? m_defaultAndroid : Game.Instance.Localizator.GetLoc(m_tagAndroid, m_defaultAndroid);
	}

	void _OnClick() {
		// With an empty link, a click only logs a warning.
		if (string.IsNullOrEmpty(m_link)) {
			Debug.LogWarning("[BtnCGUs] No proper link set".ColorTo("ffce00ff"));
			return;
		}

		Constants.OpenURL(m_link, false, string.Empty, string.Empty, "_blank");
	}
}
