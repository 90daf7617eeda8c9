/// <summary>
/// Forces the popup parameter to 2, overriding the inspector value, before the base class wires its
/// click listeners.
/// </summary>
public class BtnOpenSubscriptions : BtnOpenOverlayPopupInt {
    protected override void Awake() {
        intPopupParam = 2;
        base.Awake();
    }
}
