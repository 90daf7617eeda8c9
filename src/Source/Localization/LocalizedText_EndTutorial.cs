/*
 * Swaps a localized label between its base key and an alternate key, reapplying the text whenever
 * that choice changes.
 */
using UnityEngine;

public class LocalizedTextEndTutorial : LocalizedText 
{
	[SerializeField] private string m_altLocaleKey = null;
	private bool m_shouldUseAltKey = false;
	public bool ShouldUseAltKey 
	{ 
		get 
		{ 
			// An empty alternate key falls back to the base text even when the flag is set.
			return m_shouldUseAltKey && !string.IsNullOrEmpty(m_altLocaleKey);
		} 
		set
		{
			// Only a real change re-renders the text.
			if (m_shouldUseAltKey == value) return;
			m_shouldUseAltKey = value;
			OnLocalizationLoaded();
		}
	}

	protected override void OnLocalizationLoaded()
	{
		if (ShouldUseAltKey)
		{
			Game game = Game.Instance;
			if (game == null) return;

			Localizator localizator = game.Localizator;
			if (localizator == null) return;

			UIText.text = localizator.GetLoc(m_altLocaleKey, string.Empty);
			if (m_shouldForceOneLine)
			{
				UIText.text = UIText.text.Replace("\n", " ");
			}
			if (this.uppercase)
			{
				UIText.text = UIText.text.ToUpper();
			}
		}
		else
		{
			base.OnLocalizationLoaded();
		}
	}
}
