/*
 * Pulses the alpha of an optional Text and an optional Image along separate sine waves, each
 * between a configurable min (x) and max (y). Each target keeps a phase in m_ratioLabel or
 * m_ratioImage that Update advances every frame while flicker is on. Turning flicker off, or
 * disabling the component, snaps both targets to their idle alphas. Turning it on calls
 * _InitAlphas, which derives each starting phase from the target's current alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlphaFlicker : MonoBehaviour
{
	[SerializeField]
	private Text m_label;

	[SerializeField]
	private Image m_image;

	[SerializeField]
	private Vector2 m_alphaRangeLabel = new Vector2(0.5f, 1f);

	[SerializeField]
	private Vector2 m_alphaRangeImage = new Vector2(0.5f, 1f);

	[SerializeField]
	private float m_alphaIdleLabel = 1f;

	[SerializeField]
	private float m_alphaIdleImage = 1f;

	[SerializeField]
	private float m_speedLabel = 1f;

	[SerializeField]
	private float m_speedImage = 1f;

	[SerializeField]
	private bool m_isEnable = true;

	private float m_ratioLabel;

	private float m_ratioImage;

	/// <summary>
	/// Cached 2π, so a ratio in [0,1) covers one full sine period.
	/// </summary>
	private float m_piMult2 = Mathf.PI * 2f;

	public bool IsEnable
	{
		get
		{
			return m_isEnable;
		}
		set
		{
			// Only a real change calls _SetEnable, so repeated assignments neither reset the phase
			// nor snap the alpha.
			if (m_isEnable != value)
			{
				m_isEnable = value;
				_SetEnable(value);
			}
		}
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		_SetEnable(m_isEnable);
	}

	private void OnDisable()
	{
		// m_isEnable is left unchanged, so a later OnEnable resumes flicker if it was on.
		_SetEnable(false);
	}

	private void Update()
	{
		if (m_isEnable)
		{
			// The phase advances by speed cycles per second and wraps at 1; a speed of 1 gives one
			// full fade cycle per second.
			m_ratioLabel = (m_ratioLabel + Time.deltaTime * m_speedLabel) % 1f;
			m_ratioImage = (m_ratioImage + Time.deltaTime * m_speedImage) % 1f;
			// Sine is mapped from [-1,1] to [0,1] and then onto the range; with (0.5,1), the crest
			// gives 1 and the trough gives 0.5.
			_SetAlphaLabel(m_alphaRangeLabel.x + (Mathf.Sin(m_ratioLabel * m_piMult2) * 0.5f + 0.5f) * (m_alphaRangeLabel.y - m_alphaRangeLabel.x));
			_SetAlphaImage(m_alphaRangeImage.x + (Mathf.Sin(m_ratioImage * m_piMult2) * 0.5f + 0.5f) * (m_alphaRangeImage.y - m_alphaRangeImage.x));
		}
	}

	private void _SetEnable(bool value)
	{
		if (!value)
		{
			_SetAlphaLabel(m_alphaIdleLabel);
			_SetAlphaImage(m_alphaIdleImage);
		}
		else
		{
			_InitAlphas();
		}
	}

	private void _InitAlphas()
	{
		if (m_label)
		{
			Color color = m_label.color;
			float alpha = color.a;
			// An alpha outside the range is clamped to the nearest bound and written back.
			if (alpha <= m_alphaRangeLabel.x)
			{
				color.a = m_alphaRangeLabel.x;
				m_ratioLabel = 0f;
				m_label.color = color;
			}
			else if (alpha >= m_alphaRangeLabel.y)
			{
				color.a = m_alphaRangeLabel.y;
				m_ratioLabel = 1f;
				m_label.color = color;
			}
			else
			{
				// Inverts Update's mapping: alpha 0.875 in range (0.5,1) normalizes to 0.5, asin
				// gives π/6, the ratio becomes 1/12, and Update reproduces 0.875; assumes x < y.
				float normalizedAlpha = (alpha - m_alphaRangeLabel.x) / (m_alphaRangeLabel.y - m_alphaRangeLabel.x) * 2f - 1f;
				m_ratioLabel = Mathf.Asin(normalizedAlpha) / m_piMult2;
			}
		}
		if (m_image)
		{
			Color color = m_image.color;
			float alpha = color.a;
			if (alpha <= m_alphaRangeImage.x)
			{
				color.a = m_alphaRangeImage.x;
				m_ratioImage = 0f;
				m_image.color = color;
			}
			else if (alpha >= m_alphaRangeImage.y)
			{
				color.a = m_alphaRangeImage.y;
				m_ratioImage = 1f;
				m_image.color = color;
			}
			else
			{
				float normalizedAlpha = (alpha - m_alphaRangeImage.x) / (m_alphaRangeImage.y - m_alphaRangeImage.x) * 2f - 1f;
				// Same inversion as for the label, applied to the image.
				m_ratioImage = Mathf.Asin(normalizedAlpha) / m_piMult2;
			}
		}
	}

	private void _SetAlphaLabel(float value)
	{
		// An unassigned target is skipped, so either target may be left empty.
		if (!(m_label == null))
		{
			Color color = m_label.color;
			color.a = value;
			m_label.color = color;
		}
	}

	private void _SetAlphaImage(float value)
	{
		if (!(m_image == null))
		{
			Color color = m_image.color;
			color.a = value;
			m_image.color = color;
		}
	}
}
