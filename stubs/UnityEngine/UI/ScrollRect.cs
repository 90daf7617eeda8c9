// Stand-in for UnityEngine.UI.ScrollRect (Unity cannot run here): the scroll position, held as the
// normalised position (0 bottom/left, 1 top/right) whose changes fire onValueChanged; drags move it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform m_content;
        RectTransform m_viewport;
        Vector2 m_position = new Vector2(0f, 1f);

        public ScrollRectEvent onValueChanged { get; } = new ScrollRectEvent();
        public Vector2 velocity { get; private set; }

        /// <summary>The scrolled content; a blank child stands for the one a prefab would have wired.</summary>
        public RectTransform content { get { return m_content ? m_content : (m_content = Child("Content")); } set { m_content = value; } }
        /// <summary>The visible area; a blank child stands for the one a prefab would have wired.</summary>
        public RectTransform viewport { get { return m_viewport ? m_viewport : (m_viewport = Child("Viewport")); } set { m_viewport = value; } }

        RectTransform Child(string childName)
        {
            var go = new GameObject(childName);
            go.transform.SetParent(transform, false);
            return (RectTransform)go.transform;
        }

        void SetPosition(Vector2 position)
        {
            if (m_position == position) { return; }
            m_position = position;
            onValueChanged.Invoke(position);
        }

        public float horizontalNormalizedPosition { get { return m_position.x; } set { SetPosition(new Vector2(value, m_position.y)); } }
        public float verticalNormalizedPosition { get { return m_position.y; } set { SetPosition(new Vector2(m_position.x, value)); } }

        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }

        /// <summary>Moves the content with the pointer: by the drag over the part of the content that is hidden.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 hidden = content.rect.size - viewport.rect.size;
            float x = hidden.x > 0f ? m_position.x - eventData.delta.x / hidden.x : m_position.x;
            float y = hidden.y > 0f ? m_position.y - eventData.delta.y / hidden.y : m_position.y;
            SetPosition(new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y)));
        }

        /// <summary>Nothing moves by itself here (no inertia): kept for the overrides that call it.</summary>
        protected virtual void LateUpdate() { }
    }
}
