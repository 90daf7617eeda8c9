/*
 * Adds a selection index and two extra events on top of ControlManager's boat-action values, so a
 * UI can pick one entry in Values and act on it. SetValues, SetupCoords and both _Setup overloads
 * each end in _UpdateActiveStatus. That method marks the control active when the boat action holds
 * at least one value, disables the compass while active, and sets the toggle phase. Subclasses
 * implement Remove against the current selection and can use the _SanityCheck helpers to validate
 * index, coordinates and timestamps first.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class SelectionIndexChangeEvent : UnityEvent<int> { }

[Serializable]
public class SelectionAndUpdateChangeEvent : UnityEvent<int, BoatAction> { }

public abstract class SelectableControlManager<T> : ControlManager<T> where T : Singleton<T> {
    [SerializeField] protected ToggleScaleWithLabel m_activeToggle;
    [SerializeField] protected SelectionIndexChangeEvent m_eventSelectionIndexChange;
    [SerializeField] protected SelectionAndUpdateChangeEvent m_eventSelectionAndUpdateChange;

    protected bool m_isActive;
    /// <summary>
    /// -1 means no selection; OnAwake resets it to -1 too.
    /// </summary>
    protected int m_selectionIndex = -1;

    public int SelectionIndex {
        get { return m_selectionIndex; }
        // Setting through the property always fires the index-change event; call SetIndex with
        // false to set it quietly.
        set { SetIndex(value, true); }
    }
    public int Count {
        // Zero when Values is null, so it can be read before any values are set.
        get { return Values != null ? Values.Length : 0; }
    }


    protected override void OnAwake() {
        base.OnAwake();
        m_selectionIndex = -1;
    }

    public override void SetValues(BoatAction.Value[] value, bool shouldInvokeUpdate = true, bool shouldSendToServer = true) {
        base.SetValues(value, shouldInvokeUpdate, shouldSendToServer);
        _UpdateActiveStatus();
    }

    public virtual void SetIndex(int value, bool shouldInvokeUpdate) {
        // Values above Values.Length or below -1 collapse to -1; e.g. with 3 values, 7 becomes -1
        // while 2 is kept, and the event receives the adjusted value.
        if(value > Values.Length)
            value = -1;
        if (value < -1)
            value = -1;
        m_selectionIndex = value;
        if(shouldInvokeUpdate) m_eventSelectionIndexChange.Invoke(value);
    }

    public void Set(int index, BoatAction.Value[] values, SelectableEventInvokeType invokeType = SelectableEventInvokeType.Both) {
        // Update lets SetValues raise the update event, and Selection lets SetIndex raise the
        // index event. Both silences each of them so the combined event below reports index and
        // boat action in one call.
        SetValues(values, invokeType == SelectableEventInvokeType.Update);
        SetIndex(index, invokeType == SelectableEventInvokeType.Selection);
        if(invokeType == SelectableEventInvokeType.Both) {
            m_eventSelectionAndUpdateChange.Invoke(m_selectionIndex, m_boatAction);
        }
    }

    public override void SetupCoords(Vector2 coords, bool shouldInvokeUpdate = false) {
        // The base call stays silent so the update event fires only after _UpdateActiveStatus, and
        // listeners see the refreshed active state.
        base.SetupCoords(coords, false);
        _UpdateActiveStatus();
        if(shouldInvokeUpdate) m_eventUpdate.Invoke(m_boatAction);
    }

    #region Listeners
    public void AddSelectIndexEventListener(UnityAction<int> listener) {
        if(listener != null)
            m_eventSelectionIndexChange.AddListener(listener);
    }

    public void AddSelectAndUpdateEventListener(UnityAction<int, BoatAction> listener) {
        if(listener != null)
            m_eventSelectionAndUpdateChange.AddListener(listener);
    }

    public void RemoveSelectIndexEventListener(UnityAction<int> listener) {
        if(listener != null)
            m_eventSelectionIndexChange.RemoveListener(listener);
    }

    public void RemoveSelectAndUpdateEventListener(UnityAction<int, BoatAction> listener) {
        if(listener != null)
            m_eventSelectionAndUpdateChange.RemoveListener(listener);
    }

    public void RemoveAllSelectAndUpdateEventListener() {
        m_eventSelectionAndUpdateChange.RemoveAllListeners();
    }

    public void RemoveAllSelectIndexChangeListeners() {
        m_eventSelectionIndexChange.RemoveAllListeners();
    }

    public override void RemoveAllListeners() {
        base.RemoveAllListeners();
        m_eventSelectionIndexChange.RemoveAllListeners();
        m_eventSelectionAndUpdateChange.RemoveAllListeners();
    }

    #endregion
    #region OVERRIDES

    protected override void _Setup([Optional] [DefaultParameterValue(true)] bool shouldInvokeUpdate, [Optional] bool? autoTwa, [Optional] [DefaultParameterValue(float.NaN)] float value, BoatAction.Value[] values) {
        base._Setup(shouldInvokeUpdate, autoTwa, value, values);
        _UpdateActiveStatus();
    }

    protected override void _Setup(Vector2 coords, [Optional] [DefaultParameterValue(true)] bool shouldInvokeUpdate, [Optional] bool? autoTwa, [Optional] [DefaultParameterValue(float.NaN)] float value, BoatAction.Value[] values) {
        base._Setup(coords, shouldInvokeUpdate, autoTwa, value, values);
        _UpdateActiveStatus();
    }
    #endregion
    public abstract bool Remove();

    public virtual bool Remove(int index) {
        // Goes through the property, so the index-change event fires before the subclass's Remove
        // acts on the new selection.
        SelectionIndex = index;
        return Remove();
    }
    #region protected
    /// <summary>
    /// Checks run in order: index, coordinates, timestamp. The first failure logs a warning naming
    /// methodName and returns false; a null coords or timestamp skips that check.
    /// </summary>
    protected virtual bool _SanityCheck(string methodName, Vector2? coordsNullable = null, long? timestampNullable = null, bool shouldCheckIndex = true) {
        if(shouldCheckIndex && !_SanityCheckIndex(methodName))
            return false;
        if(coordsNullable != null) {
            Vector2 coords = coordsNullable.Value;
            if(float.IsNaN(coords.x) || float.IsNaN(coords.y)) {
                Debug.LogWarningFormat(this, "[{0}] invalid passed coordinates".ColorTo("ffce00ff"), methodName);
                return false;
            }
        }
        if(timestampNullable != null && !_SanityCheckTimestamp(methodName, timestampNullable.Value))
            return false;
        return true;
    }

    protected virtual bool _SanityCheckIndex(string methodName) {
        // Only 0 to Values.Length-1 passes, so the -1 no-selection marker fails here.
        if(m_selectionIndex < 0 || m_selectionIndex >= Values.Length) {
            Debug.LogWarningFormat(this, "[{0}] selection index {1} is out of bounds".ColorTo("ffce00ff"), methodName, m_selectionIndex);
            return false;
        }
        return true;
    }

    protected virtual bool _SanityCheckTimestamp(string methodName, long timestamp) {
        if(timestamp <= 0) {
            Debug.LogWarningFormat(this, "[{0}] invalid passed timestamp".ColorTo("ffce00ff"), methodName);
            return false;
        }
        return true;
    }
    protected virtual void _UpdateActiveStatus() {
        // E.g. two values make the control active, which disables the compass and sets the toggle
        // to Phase1; null or empty values re-enable the compass and set it Idle.
        m_isActive = m_boatAction.values != null && m_boatAction.values.Length > 0;

        CompassController compassController = Singleton<CompassController>.Instance;
        if(compassController != null)
            compassController.IsEnabled = !m_isActive;

        if(m_activeToggle != null) {
            m_activeToggle.SetPhase(m_isActive ? TogglePhase.Phase1 : TogglePhase.Idle);
        }
    }

    #endregion
}
