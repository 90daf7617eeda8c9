// Stand-in for UnityEngine.Canvas, CanvasGroup and UnityEngine.UI.CanvasScaler (Unity cannot run
// here): a group's alpha and input flags, the scaler's settings, held and read back; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>Nothing is drawn or laid out here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;

        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
        /// <summary>When false, the controls under the group take no input (Selectable.IsInteractable).</summary>
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }
}
