/*
 * Copies one axis of a two-dimensional scroll value into the Slider on this object: x when
 * isHorizontal is set, otherwise y.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class FakeScrollBar : MonoBehaviour
{
	[SerializeField]
	private bool isHorizontal;

	private Slider slider;

	private void Awake()
	{
		slider = GetComponent<Slider>();
	}

	public void UpdateValue(Vector2 newValue)
	{
		slider.value = (isHorizontal ? newValue.x : newValue.y);
	}
}
