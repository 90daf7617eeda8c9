/*
 * Keeps a target control greyed out and non-interactable until every field validator under
 * formRoot reports valid. On enable it gathers the validators, subscribes UpdateValidation to each
 * one's change event and runs one check, so each later field change re-runs IsValid and Toggle.
 * Pressing Return clicks the target button only while the whole form is valid.
 */
using UnityEngine;
using UnityEngine.UI;

public class FormValidator : MonoBehaviour {

    [Header("Validation")]
    [SerializeField] private RectTransform formRoot;
    [SerializeField] private RectTransform toActivate;
    [SerializeField] private Color deactivatedColor = new Color(168f/255f, 168f/255f, 168f/255f, 128f/255f);

    // Inner members.
    private Color originalColor;
    private Button toActivateButton;
    private Image toActivateImage;
    private IFieldValidator[] fieldValidators;

    protected void Awake() {
        // Caching toActive parts
        toActivateImage = toActivate.gameObject.GetComponentInChildren<Image>();
        if (toActivateImage != null) {
            originalColor = toActivateImage.color;
        }
        toActivateButton = toActivate.GetComponent<Button>();
    }

    private void OnEnable() {
        if (formRoot != null) {
            // Find all children in this form and get children input field
            fieldValidators = formRoot.GetComponentsInChildren<IFieldValidator>();
            for (int i = 0; i < fieldValidators.Length; i++) {
                // Add callback to know when something that is validated is updated and so we can update the validation
                fieldValidators[i].onFieldChangedAction += UpdateValidation;
            }

            UpdateValidation();
        }
        else {
            // With no form root the component switches itself off, so Update never reads the unset
            // validator array.
            enabled = false;
        }
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Return)) {
            if (IsValid()) {
                toActivateButton.onClick.Invoke();
            }
        }    
    }

    private void UpdateValidation() {
        Toggle(IsValid());
    }

    private bool IsValid() {
        // An empty validator array leaves the count at zero, so a form with no validators counts
        // as valid.
        int invalid = 0;
        for (int i = 0; i < fieldValidators.Length; i++) {
            if (!fieldValidators[i].isFieldValid()) {
                invalid++;
            }
        }

        return invalid == 0;
    }

    private void Toggle(bool isOn) {
        // Update graphic interactable
        if (toActivateImage != null) {
            toActivateImage.color = (isOn ? originalColor : deactivatedColor);
        }
        else {
            toActivate.gameObject.SetActive(isOn);
        }

        // Update select interactable
        if (toActivateButton != null) {
            toActivateButton.interactable = isOn;
        }
    }

    private void OnDisable() {
        CancelInvoke("UpdateValidation");
    }
}
