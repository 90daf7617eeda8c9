/// <summary>
/// What a popup asks of the manager owning it (OverlayPopupsManager of each layer)
/// </summary>
public interface IOverlayPopupManager
{
  bool IsPopupOpen(OverlayPopupBase popup);

  void OpenPopup(OverlayPopupBase popup, object data, float delayS = 0f);

  void ClosePopup(OverlayPopupBase popup);

  void CloseAllPopups();
}
