// Stand-in for UnityEngine.UI.Graphic (Unity cannot run here): the base of the UI elements shown, with
// their colour and raycast flag held and read back; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }
}
