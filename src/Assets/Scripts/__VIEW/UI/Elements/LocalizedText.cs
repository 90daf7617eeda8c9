/*
 * Fills the sibling Text with the localized string for localeKey, optionally turning newlines into
 * spaces and uppercasing it. The lookup runs when the component is enabled and again whenever the
 * localization-loaded event fires. Start subscribes to that event only if the component is
 * enabled, a key is set and mobile is true. FormatText sets the formatted flag, which stops
 * OnEnable from overwriting the result until the component is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
	[SerializeField]
	protected string localeKey;

	[SerializeField]
	protected bool uppercase;

	[SerializeField]
	protected bool m_shouldForceOneLine;

	protected Text uiText;

	protected bool formatted;

	[SerializeField]
	protected bool webgl = true;

	[SerializeField]
	protected bool mobile = true;

	protected Text UIText
	{
		get
		{
			if (uiText == null)
			{
				uiText = GetComponent<Text>();
				// Seeding "-" on first access keeps the text non-null, so the check in
				// OnLocalizationLoaded passes and the key can be looked up.
				uiText.text = "-";
			}
			return uiText;
		}
	}

	private void Start()
	{
		if (base.enabled)
		{
			if (localeKey == null)
			{
				base.enabled = false;
				return;
			}
			if (!mobile)
			{
				base.enabled = false;
			}
			else
			{
				Localizator.OnLocalizationLoaded += OnLocalizationLoaded;
			}
		}
	}

	private void OnEnable()
	{
		if (!formatted)
		{
			OnLocalizationLoaded();
		}
	}

	public void FormatText(params string[] replacements)
	{
		OnLocalizationLoaded();
		// The placeholders in the freshly loaded string are filled in order, e.g. "{0} coins" with
		// "5" gives "5 coins".
		UIText.text = string.Format(UIText.text, replacements);
		Debug.LogWarning(UIText.text);
		formatted = true;
	}

	protected virtual void OnLocalizationLoaded()
	{
		Game instance = Game.Instance;
		// Nothing happens until a Game instance exists, so the placeholder stays visible.
		if (instance == null)
		{
			return;
		}
		Localizator localizator = instance.Localizator;
		if (!(localizator == null) && UIText.text != null && localeKey != null)
		{
			UIText.text = localizator.GetLoc(localeKey, string.Empty);
			if (m_shouldForceOneLine)
			{
				UIText.text = UIText.text.Replace("\n", " ");
			}
			if (uppercase)
			{
				UIText.text = UIText.text.ToUpper();
			}
		}
	}

	private void OnDisable()
	{
		// Clearing the flag means the next enable reloads the raw string and drops earlier
		// replacements.
		formatted = false;
	}

	private void OnDestroy()
	{
		Localizator.OnLocalizationLoaded -= OnLocalizationLoaded;
	}
}
