/*
 * Shows this InputField's Shadow in errorColor whenever its trimmed text differs from
 * referenceField's trimmed text, and hides the Shadow when they match. The check reruns only when
 * this field changes, because Awake hooks it to this field's value-changed event alone.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
[RequireComponent(typeof(Shadow))]
public class GUIFieldConfirmation : MonoBehaviour
{
	[SerializeField] private InputField referenceField = null;
	private InputField confirmationField = null;
	[SerializeField] private Color errorColor = Color.clear;
	private Shadow fieldShadow = null;

	void Awake()
	{
		if (referenceField == null)
		{
			enabled = false;
		}
		confirmationField = GetComponent<InputField>();

		fieldShadow = GetComponent<Shadow>();
		fieldShadow.enabled = false;
		fieldShadow.effectColor = errorColor;

		// Clears code-added listeners so that the check is registered only once.
		confirmationField.onValueChanged.RemoveAllListeners();
		confirmationField.onValueChanged.AddListener(CheckIfIdentical);
	}

	public void CheckIfIdentical(string confirmatonValue)
	{
		if (referenceField.text.Trim().Equals(confirmatonValue.Trim()))
		{
			fieldShadow.enabled = false;
		}
		else
		{
			fieldShadow.enabled = true;
			fieldShadow.effectColor = errorColor;
		}
	}
}
