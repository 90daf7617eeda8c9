/*
 * Raises OnVisible when this element enters or leaves a vertical band set by parentTransform's
 * position and maskTransform's height. Update tests the position every frame, and SetVisibility
 * raises the event only when the result changes.
 */
using System;
using UnityEngine;

public class ActiveWhenVisible : MonoBehaviour {

    /// <summary>
    /// Raised with true on entering the band and with false on leaving it; it is not raised while
    /// the state stays the same.
    /// </summary>
    public Action<bool> OnVisible;

    [SerializeField]
    private RectTransform maskTransform;
    [SerializeField]
    private RectTransform parentTransform;

    private RectTransform currentTransform;
    private float maskHeight;

    private float localPositionY;
    private float parentLocalPositionY;

    private bool isVisible;

    /// <summary>
    /// The mask height is read only here, so later resizes of the mask are not seen until the
    /// component is enabled again. Without a mask, the component disables itself.
    /// </summary>
    void OnEnable() {
        currentTransform = GetComponent<RectTransform>();

        if (maskTransform == null) {
            enabled = false;
            return;
        }

        maskHeight = maskTransform.rect.height;
    }

    void Update() {
        localPositionY = -currentTransform.localPosition.y;
        parentLocalPositionY = parentTransform.localPosition.y;

        // Visible when the negated local y lies strictly between the parent's local y and that
        // value plus the mask height. Example: a 500 mask, parent y 200 and own y -300 give 300,
        // which is inside 200 to 700, so the element is visible.
        if (localPositionY > parentLocalPositionY && localPositionY < (parentLocalPositionY + maskHeight)) {
            SetVisibility(true);
        } else {
            SetVisibility(false);
        }
    }

    /// <summary>
    /// isVisible starts false, so an element that is outside the band on the first frame raises
    /// nothing.
    /// </summary>
    void SetVisibility(bool visible) {
        if (visible != isVisible) {
            if (OnVisible != null) {
                OnVisible(visible);
            }
            isVisible = visible;
        }
    }
}
