/// <summary>
/// Buttons of the info popup (OverlayPopupInfos): none, OK, OK and Cancel, or a custom text button
/// </summary>
public enum PopupInfoOptionButtons
{
  None,
  OKOnly,
  OKAndCancel,
  Custom
}
