using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Made to be sure that components that have this interface will have these functions available
/// </summary>
public delegate void FieldChangedAction();
public interface IFieldValidator
{
    event FieldChangedAction onFieldChangedAction;
    bool isFieldValid();
}

/// <summary>
/// A validator added to an input field to check if the text is at least min character count.
/// </summary>
[RequireComponent(typeof(InputField))]
public class InputFieldValidator : MonoBehaviour, IFieldValidator {
    private InputField field;

    [SerializeField] private int minCharacters = 3;

    public event FieldChangedAction onFieldChangedAction;

    private void Awake() {
        // If any value has changed, use OnValueChanged to send the signal to the manager that we changed the status of the field
        field = GetComponent<InputField>();
        field.onValueChanged.AddListener(OnValueChanged);
    }

    bool IFieldValidator.isFieldValid() {
        if (field != null && field.text.Trim().Length >= minCharacters) {
            return true;
        }

        return false;
    }

    private void OnValueChanged(string newValue) {
        if (onFieldChangedAction != null) {
            onFieldChangedAction();
        }
    }
}

/// <summary>
/// A validator added to a toggle to check if the toggle has the target state.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class ToggleValidator : MonoBehaviour, IFieldValidator {
    private Toggle toggle;

    [SerializeField] private bool mustBeOn = true;

    public event FieldChangedAction onFieldChangedAction;

    private void Start() {
        // If any value has changed, use OnValueChanged to send the signal to the manager that we changed the status of the field
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    bool IFieldValidator.isFieldValid() {
        if (toggle != null) {
            return toggle.isOn == mustBeOn;
        }

        return false;
    }

    private void OnValueChanged(bool newValue) {
        if (onFieldChangedAction != null) {
            onFieldChangedAction();
        }
    }
}
