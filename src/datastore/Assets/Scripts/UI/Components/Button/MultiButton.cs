/*
 * Shows and hides a container of sub-buttons: the main button toggles it, while choosing a
 * sub-button, Awake and OnDisable all hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiButton : MonoBehaviour
{
  [SerializeField]
  private GameObject subButtonsContainer;

  [SerializeField]
  private Image updatedIcon;

  private Sprite originalSprite;
  private Color originalColor;

  private void Awake()
  {
    HideSubs();
  }

  public void OnMainButtonClicked()
  {
    Toggle();
  }

  private void HideSubs()
  {
    Toggle(false);
  }

  private void Toggle(bool? isExt = null)
  {
    var active = subButtonsContainer != null && subButtonsContainer.activeInHierarchy;
    // With no argument the state flips from activeInHierarchy, so a container under an inactive
    // parent is set active.
    active = isExt == null ? !active : (bool)isExt;

    if (subButtonsContainer != null)
      subButtonsContainer.SetActive(active);
  }

  public void OnSubButtonClicked(Image subButtonIcon)
  {
    HideSubs();
  }

  private void OnDisable()
  {
    HideSubs();
  }
}
