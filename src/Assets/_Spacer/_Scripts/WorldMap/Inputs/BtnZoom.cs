using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Map zoom button: held down, WorldMapInputs keeps zooming
/// </summary>
public class BtnZoom : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public bool IsDown { get; private set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsDown = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsDown = false;
    }

    private void OnDisable()
    {
        IsDown = false;
    }
}
