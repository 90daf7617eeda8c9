using System;
using UnityEngine.Events;

[Serializable]
public class BoatActionEvent : UnityEvent<BoatAction> { }
