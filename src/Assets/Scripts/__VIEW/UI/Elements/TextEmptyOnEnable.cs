/*
 * Resets every child Text, found once in Awake, to the placeholder string each time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextEmptyOnEnable : MonoBehaviour
{
	private Text[] allTexts;

	[SerializeField]
	private string defaultString = "-";

	private void Awake()
	{
		allTexts = GetComponentsInChildren<Text>();
	}

	private void OnEnable()
	{
		for (int i = 0; i < allTexts.Length; i++)
		{
			allTexts[i].text = defaultString;
		}
	}
}
