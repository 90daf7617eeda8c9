/*
 * Shows a boat's name on a background plate and gives it a box collider, both sized from the
 * measured text. Init must run first, because it stores the boat and assigns the collider that
 * GetBounds reads. Each LateUpdate keeps the label upright and shows it only when this label's
 * flag, the shared BoatNameToggle.visible flag and the boat's model container are all on.
 */
using UnityEngine;
using TMPro;

public class BoatNameDisplay : MonoBehaviour {
    [SerializeField] private TextMeshPro nameLabel;
    [SerializeField] private Transform bg;
    private BoatDisplay boatDisplay;
    private bool isVisible = false;
    private BoxCollider boxCollider;

    public Bounds GetBounds() {
        return boxCollider.bounds;
    }

    private void LateUpdate() {
        if(boatDisplay == null) {
            gameObject.SetActive(false);
            return;
        }
        transform.rotation = Quaternion.identity;

        bool shouldLabelBeActive = isVisible && boatDisplay.ModelContainer.activeSelf && BoatNameToggle.visible;
        if(shouldLabelBeActive != nameLabel.gameObject.activeSelf) {
            nameLabel.gameObject.SetActive(shouldLabelBeActive);
        }


        // Dividing by the parent's scale cancels it out. For example, a ratio of 1 under a parent
        // scaled 2 gives 0.5, so the parent's scale doesn't change the label's size.
        float multiplier = MapDisplayGrid.Instance.ResolutionRatioMultiplier / transform.parent.localScale.x;
        transform.localScale = new Vector3(multiplier, multiplier, multiplier);
        GetComponent<BoxCollider>().center = nameLabel.transform.localPosition;
    }

    public void Init(BoatDisplay _boatDisplay, string _name) {
        if (string.IsNullOrEmpty(_name)) {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        boatDisplay = _boatDisplay;
        nameLabel.text = _name;
        // This forces textBounds to measure the new text before the plate and collider are sized
        // from it.
        nameLabel.ForceMeshUpdate();
        Bounds bounds = nameLabel.textBounds;

        bg.GetComponent<SpriteRenderer>().size = new Vector2(bounds.size.x + 2, bounds.size.y + 1.5f);

        boxCollider = GetComponent<BoxCollider>();
        boxCollider.size = new Vector3(bounds.size.x + 1, 20, bounds.size.y + 0.75f);
        isVisible = BoatNameToggle.visible;
    }

    public void OnToggleNameVisibility(bool visibility) {
        isVisible = visibility;
    }
}
