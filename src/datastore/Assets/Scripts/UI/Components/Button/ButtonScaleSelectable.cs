using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button behaviour for buttons that have a selected state.
/// Selection only changes looks: the select image is shown while selected.
/// Disabling the button also unselects it.
/// </summary>
public class ButtonScaleSelectable : ButtonScaleWithLabel
{
	[SerializeField]
	protected Image m_selectImage;

	[SerializeField]
	protected bool m_isSelected;

	public override bool IsEnabled
	{
		get { return base.IsEnabled; }
		set
		{
			base.IsEnabled = value;

			// Unhilight if disabled!
			if (value == false)
				IsSelected = false;
		}
	}

	public virtual bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			m_isSelected = value;

			if (m_selectImage != null)
				m_selectImage.enabled = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Unhilight if disabled!
		if (m_isEnabled == false)
			m_isSelected = false;

		IsSelected = m_isSelected;
	}
}
