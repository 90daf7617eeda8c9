/*
 * Keeps one static name-visibility flag shared by every label and in step with a
 * ToggleScaleWithIcon: Awake sets its phase from the flag, and a toggle reads Phase1 as hidden and
 * any other phase as visible.
 */
using UnityEngine;

public class BoatNameToggle : MonoBehaviour {
    public static bool visible = false;

    private void Awake() {
        ToggleScaleWithIcon toggleScale = GetComponent<ToggleScaleWithIcon>();
        if(toggleScale != null) {
            toggleScale.SetPhase(visible ? TogglePhase.Phase2 : TogglePhase.Phase1);
        }
    }

    public void OnToggleFire() {
        ToggleScaleWithIcon toggleScale = GetComponent<ToggleScaleWithIcon>();
        if (toggleScale != null) {
            visible = toggleScale.Phase == TogglePhase.Phase1 ? false : true;
        }
    }
}
