using UnityEngine;
using UnityEngine.UI;

public abstract class BasicForm : MonoBehaviour {

    [Header("Basic fields")]
    [SerializeField] private Button confirmButton;
    [SerializeField] private ButtonScaleOnMouse confirmButtonScale;

    private InputField[] fields;
    [SerializeField] private Text errorText;
    Color errorColor = Color.red;
    Color validationColor = Color.green;

    protected abstract void OnConfirmFormClicked();

    protected void Awake() {
        // Awake instead of OnEnable because, in case
        // of a pasted text, we want all fields to react.
        fields = GetComponentsInChildren<InputField>(true);
    }

    protected void Start() {
        if (confirmButton != null) {
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(OnConfirmFormClicked);
        }
        if (confirmButtonScale != null) {
            confirmButtonScale.RemoveAllClickListeners();
            confirmButtonScale.AddClickListener(OnConfirmFormClicked);
        }
        SetErrorText(string.Empty);
    }

    /// <summary>
    /// Set a text as error or as validation.
    /// </summary>
    /// <param name="errorMsg">A string.</param>
    /// <param name="isError">If false, the text will be displayed as a
    /// validation message.</param>
    public void SetErrorText(string errorMsg, bool isError = true) {
        errorText.color = (isError ? errorColor : validationColor);
        errorText.text = errorMsg;
    }

    private void Update() {
        // Enter.
        if (Input.GetKeyDown(KeyCode.Return)) {
            // Preferred way to confirm a form, using standard controls.
            if (confirmButton != null && confirmButton.gameObject.activeInHierarchy && confirmButton.interactable) {
                confirmButton.onClick.Invoke();
            }
            // Legacy way to confirm a form, using scalable buttons.
            else if (confirmButtonScale != null && confirmButtonScale.gameObject.activeInHierarchy && confirmButtonScale.IsEnabled) {
                OnConfirmFormClicked();
            }
        }
    }

    /// <summary>
    /// Sets the given content at the focused input field.
    /// </summary>
    public virtual bool Paste(string pastedText = null) {
        InputField focusedField = null;

        // Find a focusable input field.
        foreach (InputField field in fields) {
            if (field.isActiveAndEnabled && field.interactable) {
                focusedField = field;

                // If the field is focused, prefer it to the others.
                if (field.isFocused) {
                    break;
                }
            }
        }

        // Set the text at this field.
        if (focusedField != null) {
            focusedField.text = pastedText;
            return true;
        }
        return false;
    }
}
