// Stand-in for UnityEngine.UI.Selectable (Unity cannot run here): whether a control takes input (its
// own flag and its CanvasGroups'), its selection, and finding the next control of a form.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>The Image on the control's object, which a prefab wires as the control's graphic.</summary>
        public Image image { get { return GetComponent<Image>(); } }

        /// <summary>Interactable, and no CanvasGroup above it forbids input.</summary>
        public bool IsInteractable()
        {
            return interactable && GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.interactable);
        }

        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }

        /// <summary>The next active, interactable control below this one. No layout is computed here, so "below"
        /// is the next one in hierarchy order, as a vertical form lists its fields.</summary>
        public Selectable FindSelectableOnDown()
        {
            List<Selectable> all = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Selectable>()).ToList();
            return all.Skip(all.IndexOf(this) + 1).FirstOrDefault(s => s.isActiveAndEnabled && s.IsInteractable());
        }
    }
}
