/*
 * Toggles windDisplay after repeated clicks: with clickToToggle at 5, five clicks raise the count
 * to 5 and the sixth toggles and resets the count, first showing the display and then hiding it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SpecialWindToggle : MonoBehaviour, IPointerClickHandler
{
  [SerializeField]
  private GameObject windDisplay;
  private bool toggleValue;
  private int clickCount;
  [SerializeField]
  private int clickToToggle = 5;

  void Start()
  {
    clickCount = 0;
    toggleValue = true;
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if(clickCount == clickToToggle)
    {
      windDisplay.SetActive(toggleValue);
      toggleValue = !toggleValue;
      clickCount = 0;
    }
    else
      clickCount++;
  }

}
