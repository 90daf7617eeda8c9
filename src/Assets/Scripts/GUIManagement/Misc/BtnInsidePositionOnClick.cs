/*
 * Gives a pressed look by shifting the RectTransforms found under this object by a fixed offset
 * while the pointer is held down, then putting them back on release. Start records each one's
 * anchored position once, and both pointer handlers work from that saved copy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class BtnInsidePositionOnClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField]
	Vector2 positionOffset = new Vector2(0f, -2f);
	RectTransform[] insideRects;
	Vector2[] originalPositions;

	void Start() {
		insideRects = gameObject.GetComponentsInChildrenOnly<RectTransform>(false);

		if (insideRects.Length > 0) {
			originalPositions = new Vector2[insideRects.Length];
			var index = 0;
			//first child is not the button itself
			foreach (var rect in insideRects) {
				if (rect.gameObject != gameObject) {
					originalPositions[index] = rect.anchoredPosition;
				}
				index++;
			}
		}else{
        // With nothing to move, the component is switched off so the pointer handlers do no work.
        enabled = false;
      }

	}

	#region IPointerDownHandler implementation
	void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
	{
    for (int i=0; i<insideRects.Length; i++) {
      // Starts from the saved position, not the current one, so repeated presses never drift: with
      // the default offset, (5, 10) becomes (5, 8).
      Vector2 newPosition = originalPositions[i];
      newPosition += positionOffset;
      insideRects[i].anchoredPosition = newPosition;
    }
	}
	#endregion

	#region IPointerUpHandler implementation
	void IPointerUpHandler.OnPointerUp (PointerEventData eventData)
	{
    for (int i=0; i<insideRects.Length; i++) {
      insideRects[i].anchoredPosition = originalPositions[i];
    }
	}
	#endregion
}
