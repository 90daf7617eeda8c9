/*
 * Keeps a boolean in step with two ToggleScaleWithLabel buttons, one for on and one for off. After
 * each update the on button is past Idle exactly when the value is true, and the off button
 * exactly when it is false. Button listeners are added on enable and removed on disable. A phase
 * change on either button writes Value, which drives both buttons' phases again.
 * OnValueChangeEvent is raised only if some phase actually changed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Behaviour that behaves similarly to a Unity 'Toggle' object but uses ToggleScaleWithLabel objects instead of Toggle for enabled/disabled/ect.
/// </summary>
public class TwoButtonsToggle : MonoBehaviour {

    // ----------------------------------------------
    // PUBLIC MEMBERS
    // ----------------------------------------------

    /// <summary>
    /// The value we want the toggle to be.
    /// </summary>
    public bool Value { 
        get { return m_isOn; }
        set {
            // No equality check is made here; _UpdateValue decides from the button phases whether
            // anything changed.
            m_isOn = value;
            _UpdateValue();
        } 
    }
    public bool interactable { 
        get {
            // This reads true only when both buttons are enabled.
            return m_toggleOn.IsEnabled && m_toggleOff.IsEnabled;
        }
        set {
            m_toggleOn.IsEnabled = m_toggleOff.IsEnabled = value;
        }
    }
    public Action<bool> OnValueChangeEvent;

    // ----------------------------------------------
    // UNITY METHODS
    // ----------------------------------------------

    void  OnEnable() {
        _SetListeners();
        // Re-applying the stored value on enable shows the serialized m_isOn and may raise the
        // event.
        _UpdateValue();
    }

    void  OnDisable() {
		_ClearListeners();
    }

    // ----------------------------------------------
    // INTERNAL METHODS
    // ----------------------------------------------

    void _UpdateValue() {
        bool updated = false;
        // Only an Idle button is moved, so a button already at Phase1 or later keeps its phase.
        if( m_isOn && m_toggleOn.Phase == TogglePhase.Idle ) {
            m_toggleOn.SetPhase(TogglePhase.Phase1);
            updated = true;
        } else if (!m_isOn && m_toggleOn.Phase > TogglePhase.Idle) {
            m_toggleOn.SetPhase(TogglePhase.Idle);
            updated = true;
        }

        if ( m_isOn && m_toggleOff.Phase > TogglePhase.Idle ) {
            m_toggleOff.SetPhase(TogglePhase.Idle);
            updated = true;
        } else if( !m_isOn && m_toggleOff.Phase == TogglePhase.Idle ) {
            m_toggleOff.SetPhase(TogglePhase.Phase1);
            updated = true;
        }

        // Setting the same value twice fires once, because the second call finds both phases
        // already matching.
        if( updated && OnValueChangeEvent != null ) {
            OnValueChangeEvent(m_isOn);
        }
    }

    void _SetListeners() {
        m_toggleOn.AddToggleEventListener(_OnToggleOnValueChange);
        m_toggleOff.AddToggleEventListener(_OnToggleOffValueChange);
    }

    void _ClearListeners() {
        m_toggleOn.RemoveToggleEventListener(_OnToggleOnValueChange);
        m_toggleOff.RemoveToggleEventListener(_OnToggleOffValueChange);
    }

    void _OnToggleOnValueChange(TogglePhase phase) {
		// The on button counts as on in any phase past Idle.
		bool isOn = (phase > TogglePhase.Idle);
        Value = isOn;
    }

    void _OnToggleOffValueChange(TogglePhase phase) {
		// The off button reads inverted: when it returns to Idle, Value becomes true.
		bool isOff = (phase == TogglePhase.Idle);
        Value = isOff;
    }

    // ----------------------------------------------
    // PRIVATE MEMBER VARIABLES
    // ----------------------------------------------

    [SerializeField] bool m_isOn = true;
    [SerializeField] ToggleScaleWithLabel m_toggleOn;
    [SerializeField] ToggleScaleWithLabel m_toggleOff;
}
