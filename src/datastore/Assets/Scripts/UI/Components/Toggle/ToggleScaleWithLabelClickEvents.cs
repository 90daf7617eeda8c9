/*
 * Concrete, serializable UnityEvent types that carry the new toggle phase, and in the second type
 * also the toggle.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ToggleScaleWithLabelClickEvent : UnityEvent<TogglePhase>
{
}

[System.Serializable]
public class ToggleScaleWithLabelClickEventWithObj : UnityEvent<TogglePhase, ToggleScaleWithLabel>
{
}
