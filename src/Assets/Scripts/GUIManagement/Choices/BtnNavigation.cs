/*
 * Steps through the children found under transformRoot using up and down buttons, wrapping around
 * at both ends. In activate mode only the current child is shown; otherwise the current child's
 * first Selectable is selected and its Button is clicked. When transformRoot has a ScrollRect
 * parent, transformRoot is shifted so the new current child sits at the scroll rect's origin.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BtnNavigation : MonoBehaviour {

	[SerializeField]
	private RectTransform transformRoot;

	[SerializeField]
	private Button navUpButton;
	[SerializeField]
	private Button navDownButton;
    
    /// <summary>
    /// Number of children moved per press; the down button adds it and the up button subtracts it.
    /// </summary>
    [SerializeField]
    private int step = 1;

	/// <summary>
	/// When true, navigation shows and hides children instead of selecting and clicking them.
	/// </summary>
	[SerializeField]
	private bool activate;

	private int currentIdx;

	RectTransform[] siblings;
	private ScrollRect parentScrollRect;

	/// <summary>
	/// Listeners added here are all removed in OnDisable, so enabling again does not stack
	/// duplicates, and currentIdx restarts at 0 on each enable. With no children found, the
	/// component disables itself.
	/// </summary>
	void OnEnable () {
		siblings = gameObject.GetComponentsInChildrenOnly<RectTransform>(transformRoot.gameObject, true);
		if (siblings.Length == 0) {
			this.enabled = false;
			return;
		}
		if(navUpButton != null){
			navUpButton.onClick.AddListener(() => { NavigationTo(-step);});
		}
		if(navDownButton != null){
			navDownButton.onClick.AddListener(() => { NavigationTo(step);});
		}

		currentIdx = 0;

		if (activate) {
			for (int i = 0; i < siblings.Length; i++) {
				siblings[i].gameObject.SetActive(i == 0);
			}
		}

		parentScrollRect = transformRoot.GetComponentInParent<ScrollRect>();
	}

	/// <summary>
	/// Wraps the index. With 4 children, index 3 plus 1 gives 4 % 4 = 0, and index 0 minus 1 gives
	/// -1 + 4 = 3.
	/// </summary>
	void NavigationTo(int navStep){
		var lastIdx = currentIdx;
		currentIdx += navStep;
		if (currentIdx >= siblings.Length) {
			currentIdx = currentIdx % siblings.Length;
		}
		else if (currentIdx < 0) {
			currentIdx += siblings.Length;
		}

		RectTransform toActive = siblings[currentIdx];
		if (activate) {
			siblings[lastIdx].gameObject.SetActive(false);
			siblings[currentIdx].gameObject.SetActive(true);
		} else {
			Selectable selectableChild = toActive.GetComponentInChildren<Selectable>();
			if(selectableChild != null){
                selectableChild.Select();
			}

			var btn = toActive.GetComponent<Button>();
			if(btn != null){
				btn.onClick.Invoke();
			}
		}

		if (parentScrollRect != null) {
			// Canvases are updated first so the positions read below are current. The new position
			// is transformRoot's position minus the target's, both in scroll rect space, which
			// moves the target onto the scroll rect's origin.
			Canvas.ForceUpdateCanvases();
			transformRoot.anchoredPosition = (Vector2)parentScrollRect.transform.InverseTransformPoint(transformRoot.position)
				- (Vector2)parentScrollRect.transform.InverseTransformPoint(toActive.position);
		}
	}

	void OnDisable(){
		if(navUpButton != null){
			navUpButton.onClick.RemoveAllListeners();
		}
		if(navDownButton != null){
			navDownButton.onClick.RemoveAllListeners();
		}
	}
}
