/*
 * ScrollRect that reports through IsInUserInteraction whether the user is dragging or has scrolled
 * during this frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OfficialPanelMessageScrollRect : ScrollRect
{
	private bool m_beginDrag;
	private bool m_drag;
	private bool m_scroll;

	public bool IsInUserInteraction { get { return m_beginDrag || m_drag || m_scroll; } }

	public override void OnBeginDrag(PointerEventData eventData)
	{
		m_beginDrag = true;
		base.OnBeginDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		m_drag = true;
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		m_beginDrag = false;
		m_drag = false;
		base.OnEndDrag(eventData);
	}

	public override void OnScroll(PointerEventData data)
	{
		m_scroll = true;
		base.OnScroll(data);
	}

	protected override void LateUpdate()
	{
		// Scroll events have no end callback, so this flag lasts only until this frame's
		// LateUpdate.
		m_scroll = false;
		base.LateUpdate();
	}
}
