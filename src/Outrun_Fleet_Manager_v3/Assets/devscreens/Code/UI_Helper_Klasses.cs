/*
 * Declares a serializable Unity event type carrying a ScaleGameObjectOnMouse argument.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[System.Serializable]
public class ScaleGameObjectOnMouseClickEvent : UnityEvent<ScaleGameObjectOnMouse> { }
