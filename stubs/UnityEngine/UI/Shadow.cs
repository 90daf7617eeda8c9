// Stand-in for UnityEngine.UI.Shadow (Unity cannot run here): the effect's colour, held and read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}
