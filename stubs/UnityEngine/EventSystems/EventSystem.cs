// Stand-in for UnityEngine.EventSystems.EventSystem (Unity cannot run here): the selected object, and
// the host's taps delivered as pointer events the way Unity's input module sends them.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        GameObject m_selected;

        /// <summary>The scene's event system; one is made when the scene has none (a UI scene always has one).</summary>
        public static EventSystem current
        {
            get
            {
                if (!s_current) { s_current = FindObjectOfType<EventSystem>(); }
                if (!s_current) { s_current = new GameObject("EventSystem").AddComponent<EventSystem>(); }
                return s_current;
            }
        }

        public GameObject currentSelectedGameObject { get { return m_selected ? m_selected : null; } }

        public void SetSelectedGameObject(GameObject selected) { m_selected = selected; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { m_selected = selected; }

        /// <summary>A tap on an object: pointer down, up and click, each to the nearest handler at or above it;
        /// false when none handles them, or when a CanvasGroup above lets rays through.</summary>
        internal static bool Tap(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) { return false; }
            if (go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) { return false; }
            EventSystem system = current;
            var data = new PointerEventData(system) { position = go.transform.position };
            UI.Selectable pressed = go.GetComponentInParent<UI.Selectable>();
            if (pressed == null || pressed.gameObject != system.currentSelectedGameObject) { system.SetSelectedGameObject(null); }
            bool down = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            bool up = Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            bool click = Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            return down || up || click;
        }

        static bool Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T[] handlers = t.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) { continue; }
                foreach (T h in handlers) { call(h); }
                return true;
            }
            return false;
        }
    }
}
