// Stand-in for UnityEngine.EventSystems.EventSystem (Unity cannot run here): the selected object, and
// the host's taps, holds and drags delivered as pointer events the way Unity's input module sends them.
// A UI object gets them through the nearest handler at or above it. An object of the world (a collider
// and no UI handler above it) is touched at its screen point (Camera.main), with the finger (Input's
// touch and mouse) there, and the events go to the screen's own handlers: those on the scene's root
// objects, which take what no UI element stands over (the map's inputs). An exception thrown in a
// handler is logged and the gesture goes on, as Unity's ExecuteEvents does.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        GameObject m_selected;
        /// <summary>Frames a drag takes from its start to its end.</summary>
        const int DragFrames = 10;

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

        /// <summary>A tap on an object: pointer down, up and click, each to the nearest handler at or above it
        /// (or the screen's, for an object of the world); false when none handles them, or when a CanvasGroup
        /// above lets rays through.</summary>
        internal static bool Tap(GameObject go)
        {
            if (IsWorldObject(go)) { return Gesture(go, Vector2.zero, 0f); }
            if (go == null || !go.activeInHierarchy) { return false; }
            if (go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) { return false; }
            EventSystem system = current;
            var data = new PointerEventData(system) { position = go.transform.position };
            Input.MoveMouse(data.position);   // the pointer is where the finger taps
            UI.Selectable pressed = go.GetComponentInParent<UI.Selectable>();
            if (pressed == null || pressed.gameObject != system.currentSelectedGameObject) { system.SetSelectedGameObject(null); }
            bool down = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            bool up = Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            bool click = Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            return down || up || click;
        }

        /// <summary>A finger put on an object, held there for some simulated seconds or moved by some screen
        /// pixels over a few frames (with the begin-drag, drag and end-drag events), then lifted; false when
        /// nothing there takes the pointer.</summary>
        internal static bool Gesture(GameObject go, Vector2 move, float holdSeconds)
        {
            if (go == null || !go.activeInHierarchy) { return false; }
            if (go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) { return false; }
            bool world = IsWorldObject(go);
            if (world && Camera.main == null) { return false; }
            GameObject[] targets = world ? Engine.Roots().Where(r => r.activeInHierarchy && Handles<IPointerDownHandler>(r)).ToArray() : new[] { go };
            if (targets.Length == 0 || (!world && Handler<IPointerDownHandler>(go) == null && Handler<IDragHandler>(go) == null)) { return false; }
            Vector2 start = world ? (Vector2)Camera.main.WorldToScreenPoint(WorldCenter(go)) : (Vector2)go.transform.position;
            var data = new PointerEventData(current) { position = start };
            Finger(start, Vector2.zero, TouchPhase.Began);
            foreach (GameObject t in targets) { Send<IPointerDownHandler>(t, h => h.OnPointerDown(data)); }
            Engine.Step();
            if (move != Vector2.zero)
            {
                foreach (GameObject t in targets) { Send<IBeginDragHandler>(t, h => h.OnBeginDrag(data)); }
                for (int i = 1; i <= DragFrames; i++)
                {
                    Vector2 at = start + move * i / DragFrames;
                    data.delta = at - data.position;
                    data.position = at;
                    Finger(at, data.delta, TouchPhase.Moved);
                    foreach (GameObject t in targets) { Send<IDragHandler>(t, h => h.OnDrag(data)); }
                    Engine.Step();
                }
                foreach (GameObject t in targets) { Send<IEndDragHandler>(t, h => h.OnEndDrag(data)); }
            }
            if (holdSeconds > 0f)
            {
                Finger(data.position, Vector2.zero, TouchPhase.Stationary);
                Engine.Run(holdSeconds);
            }
            Finger(data.position, Vector2.zero, TouchPhase.Ended);
            Input.SetMouseButton(0, false);
            foreach (GameObject t in targets) { Send<IPointerUpHandler>(t, h => h.OnPointerUp(data)); }
            if (move == Vector2.zero) { foreach (GameObject t in targets) { Send<IPointerClickHandler>(t, h => h.OnPointerClick(data)); } }
            Engine.Step();
            Input.SetTouches();
            return true;
        }

        // the finger on the screen: one touch, and the mouse with its button down
        static void Finger(Vector2 at, Vector2 delta, TouchPhase phase)
        {
            Input.SetTouches(new Touch { fingerId = 0, position = at, deltaPosition = delta, phase = phase });
            Input.MoveMouse(at);
            Input.SetMouseButton(0, true);
        }

        /// <summary>An object of the world: it (or a child) has a collider, and no UI handler at or above it takes the
        /// pointer (but the screen's own, on its root).</summary>
        static bool IsWorldObject(GameObject go)
        {
            return go != null && go.activeInHierarchy && go.GetComponentInChildren<Collider>() != null
                && ScreenOrNone<IPointerDownHandler>(go) && ScreenOrNone<IPointerClickHandler>(go) && ScreenOrNone<IDragHandler>(go);
        }

        static bool ScreenOrNone<T>(GameObject go) where T : class, IEventSystemHandler
        {
            GameObject at = Handler<T>(go);
            return at == null || (at != go && at.transform.parent == null);
        }

        static Vector3 WorldCenter(GameObject go) { return go.GetComponentInChildren<Collider>().bounds.center; }

        static bool Handles<T>(GameObject go) where T : class, IEventSystemHandler
        {
            return go.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }

        static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent) { if (Handles<T>(t.gameObject)) { return t.gameObject; } }
            return null;
        }

        static bool Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            GameObject at = Handler<T>(go);
            if (at == null) { return false; }
            foreach (T h in at.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray()) { Execute(() => call(h)); }
            return true;
        }

        /// <summary>Runs an event's handler; an exception it throws is logged, and the program goes on.</summary>
        internal static void Execute(Action handler)
        {
            try { handler(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
