/*
 * Shows a tooltip bubble for one boat option. Show toggles: calling it again for the option
 * already tracked hides the bubble. Otherwise it looks up that option's sprites in the inspector
 * list, fills the localized title and description based on whether the option is equipped, and
 * activates the object. While shown, Update hides the bubble when the left mouse button is
 * released outside the button that opened it. OnDisable clears the labels and icon.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ProfileOptionBubble : MonoBehaviour
{
	#region Internal Types
	[System.Serializable]
	public struct OptionData
	{
		public Sprite SpriteOn;
		public Sprite SpriteOff;
		public BoatOptionType BoatOptionType;
	}
	#endregion Internal Types

	#region Inspector and Exposed Fields
	[SerializeField]
	private Text m_titleLabel = null;

	[SerializeField]
	private Text m_descLabel = null;
	
	[SerializeField]
	private Image m_icon = null;

	[SerializeField]
	private Image m_check = null;

	[SerializeField]
	private List<OptionData> m_optionsData = new List<OptionData>();
	#endregion Inspector and Exposed Fields

	#region Internal Fields
	private BoatOptionType m_boatOptionType;
	private ButtonScaleOnMouse m_button = null;
	#endregion Internal Fields

	#region Public Methods & Properties
	public bool IsShown
	{
		// Unity's overloaded null check also treats a destroyed object as null.
		get { return null != gameObject && gameObject.activeSelf; }
	}	
	#endregion Public Methods & Properties
	
	#region MonoBehaviour Implementation
	private void OnDisable()
	{
		// Clearing on disable means the next Show starts from empty labels and no icon override.
		m_titleLabel.text = null;
		m_descLabel.text = null;
		m_icon.overrideSprite = null;
	}
	#endregion MonoBehaviour Implementation

	#region Public Methods
	/// <summary>
	/// Shows a tooltip explaining a boat option in the store.
	/// </summary>
	/// <param name="_boatOptionType">Type of option (e.g. battery or wind)</param>
	/// <param name="button">Button from which the tooltip is shown.</param>
	public void Show(BoatOptionType _boatOptionType, ButtonScaleOnMouse button)
	{
		// Hide resets the stored type to NONE, so showing the same option a third time opens the
		// bubble again.
		if (m_boatOptionType == _boatOptionType)
		{
			Hide();
			return;
		}

		m_boatOptionType = _boatOptionType;
		m_button = button;

		// The button's state picks three things: the description key suffix ("2" when equipped,
		// "1" when not), the on or off sprite, and whether the check mark shows. For example, an
		// equipped option X uses the key "vro.app.store.X_desc2".
		bool equipped = button.IsEnabled;

		OptionData? data = _GetOptionData(m_boatOptionType);

		// The type and button are already stored at this point, but the bubble is not activated.
		if (!data.HasValue)
		{
			Debug.LogErrorFormat(this, "[ProfileOptionBubble][Show] Could not find data for option {0}".ColorTo("ff4000ff"), m_boatOptionType);
			return;
		}

		Game game = Game.Instance;
		Localizator localizator = null != game ? game.Localizator : null;

		if (null == localizator)
		{
			Debug.LogError("[ProfileOptionBubble][Show] localizator could not be found".ColorTo("ff4000ff"), this);
			return;
		}

		m_titleLabel.text = localizator.GetLoc(string.Format("vro.app.store.{0}_title", m_boatOptionType.ToString()), string.Empty);
		m_descLabel.text = localizator.GetLoc(string.Format("vro.app.store.{0}_desc{1}", m_boatOptionType.ToString(), equipped ? "2" : "1"), string.Empty);
		m_icon.overrideSprite = equipped ? data.Value.SpriteOn : data.Value.SpriteOff;
		m_check.enabled = equipped;

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides the tooltip display if it is shown.
	/// </summary>
	public void Hide()
	{
		m_boatOptionType = BoatOptionType.NONE;
		m_button = null;

		if (IsShown)
		{
			gameObject.SetActive(false);
		}
	}
	#endregion Public Methods

	#region MonoBehaviour Methods
	private void Update()
	{
		if (!IsShown)
			return;

		// The button is null after Hide, so there is no rectangle to test against.
		if (null == m_button)
			return;

		// Releases inside the originating button's rectangle are ignored here.
		if (Input.GetMouseButtonUp(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_button.GetComponent<RectTransform>(), Input.mousePosition))
		{
			Hide();
		}
	}
	#endregion MonoBehaviour Methods

	#region Internal Methods
	/// <summary>
	/// Retrieves the display data for the given boat option.
	/// </summary>
	/// <param name="boatOptionType">Boat option type.</param>
	/// <returns>Retrieved <see cref="OptionData"/> if found, <c>null</c> otherwise.</returns>
	private OptionData? _GetOptionData(BoatOptionType boatOptionType)
	{
		// A null list counts as empty. With duplicate entries, the first one that matches wins.
		int count = m_optionsData?.Count ?? 0;

		for (int i = 0; i < count; i++)
		{
			if (m_optionsData[i].BoatOptionType == boatOptionType)
			{
				return m_optionsData[i];
			}
		}
		
		return null;
	}
	#endregion Internal Methods
}
