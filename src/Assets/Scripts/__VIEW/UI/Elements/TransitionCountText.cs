/*
 * Counts a UI Text label from a start value to a target, with optional prefix, suffix and number
 * formatting. Awake disables the component and shows zero. Init sets the range and speed and
 * enables it. Update then moves the value toward the target each frame, shaped by the curve. Once
 * the value equals the target, Update calls the callback and disables itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TransitionCountText : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve animationCurve;

	[SerializeField]
	private long currentValue;

	[SerializeField]
	private long targetValue;

	[SerializeField]
	private long startValue;

	[SerializeField]
	private float t;

	[SerializeField]
	private float animRatio = 0.5f;

	private float animSpeed = 100f;

	[SerializeField]
	private bool FormatText = true;

	[SerializeField]
	private string prefix = string.Empty;

	[SerializeField]
	private string suffix = string.Empty;

	private Action doneCallback;

	private Text UIText;

	private void Awake()
	{
		base.enabled = false;
		UIText = GetComponent<Text>();
		UIText.text = prefix + "0" + suffix;
	}

	public void Init(long current, long target, Action callback = null)
	{
		currentValue = current;
		startValue = current;
		targetValue = target;
		doneCallback = callback;
		// Speed in units per second scales with the target, e.g. 1000 * 0.5 = 500/s before the
		// curve.
		animSpeed = Mathf.Abs((float)targetValue) * animRatio;
		base.enabled = true;
	}

	private void Update()
	{
		if (!base.enabled)
		{
			return;
		}
		if (currentValue != targetValue)
		{
			float num = animSpeed;
			if (animationCurve != null)
			{
				// Progress fraction from 0 to 1; start equals target only when current already
				// does, so this branch never divides by zero.
				t = (float)(currentValue - startValue) * 1f / (1f * (float)(targetValue - startValue));
				// The 0.2 floor keeps the count moving where the curve nears zero.
				num *= Mathf.Max(0.2f, animationCurve.Evaluate(t));
			}
			// At least 1 per frame, e.g. 0.016 s * 500 = 8.
			long step = Math.Max(1L, (long)(Time.deltaTime * num));
			if (targetValue > currentValue)
			{
				// Clamped so the value never overshoots the target.
				currentValue = Math.Min(targetValue, currentValue + step);
			}
			else
			{
				currentValue = Math.Max(targetValue, currentValue - step);
			}
			string text = currentValue.ToString();
			if (FormatText)
			{
				text = VRStringUtils.FormatLong(currentValue);
			}
			UIText.text = prefix + text + suffix;
		}
		else
		{
			// Runs on the frame after the target is first shown.
			if (doneCallback != null)
			{
				doneCallback();
			}
			base.enabled = false;
		}
	}
}
