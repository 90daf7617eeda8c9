/*
 * Drives one waypoint marker on the map: its label, selection look, scale and idle animation.
 * OnEnable finds the MapDisplayGrid by tag, sizes the marker from the grid's resolution ratio and
 * forces the unselected look. Update then keeps the scale in step with m_parentTransform every
 * frame and animates the model. m_isSelected gates the pulsing colour, the growing upper renderer
 * and the sway of the model. Turning selection off clears the drag offset recorded by OnDrag.
 */
using UnityEngine;
using TMPro;
using Services.GameSparks;
using System;
using GameSparks.Core;
using Vectrosity;

public class WaypointMoverController : MonoBehaviour
{
	#region content
	[SerializeField]
	private Transform m_parentTransform;
	[SerializeField]
	private SphereCollider m_collider1;
	[SerializeField]
	private SphereCollider m_collider2;
	[SerializeField]
	private MeshRenderer m_rendererUpper;
	[SerializeField]
	private MeshRenderer m_rendererDown;
	[SerializeField]
	private TextMeshPro m_textMesh;
	[SerializeField]
	private Color m_textColor = new Color(1f, 1f, 1f, 0.7f);
	private MapDisplayGrid m_grid;

	private int m_index;
	private bool m_isSelected;

	public int Index
	{
		get { return m_index; }
		set
		{
			m_index = value;
			// The label is one-based: index 0 shows W1 and index 2 shows W3.
			m_textMesh.text = "W" + (value + 1);
		}
	}

    [SerializeField] private MeshRenderer[] waypointRenderer;
	[SerializeField] private Transform waypointModelTr;

	private Vector3 rendererUpperRealScale;
	public float windAngle;
	private float seed;
	private float prevScale;

	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			// Setting the same value does nothing, so colours and scale are reset only on a real
			// change. OnEnable relies on this by forcing m_isSelected to true before it assigns
			// false.
			if (m_isSelected == value)
				return;
			m_isSelected = value;
			Color textColor = m_textColor;
			if (!value)
				textColor.a *= 0.4f;
			m_textMesh.color = textColor;
			m_rendererUpper.material.color = new Color(1f, 1f, 1f, value ? 0.5f : 0.2f);
			m_rendererDown.material.color = new Color(1f, 1f, 1f, value ? 0.5f : 0.2f);
			// Restores the upper renderer to the scale captured in OnEnable, undoing the pulse
			// that Update applies while selected.
			m_rendererUpper.transform.localScale = rendererUpperRealScale;

			if (value)
			{
				// BumpObject is switched on here when the marker is selected; this setter never
				// switches it off.
				waypointModelTr.GetComponent<BumpObject>().IsEnabled = value;
			}

			for (int i = -1; ++i < waypointRenderer.Length;)
			{
				waypointRenderer[i].material.color = Color.white;
			}

			if (!m_isSelected)
			{
				m_dragOffset = Vector3.zero;
			}
		}
	}

	private Vector3 m_dragOffset = Vector3.zero;
	public Vector3 DragOffset
	{
		get { return m_dragOffset; }
		private set { m_dragOffset = value; }
	}

	public bool IsControlEnabled
	{
		set
		{
			m_collider1.enabled = value;
			m_collider2.enabled = value;
			m_rendererUpper.enabled = value;
			m_rendererDown.enabled = value;
			m_textMesh.gameObject.SetActive(value);

			if (!value)
				IsSelected = false;
		}
	}
	
	

	private void OnEnable()
	{
		if (m_grid == null)
			m_grid = GameObject.FindWithTag("MapDisplay").GetComponent<MapDisplayGrid>();

		transform.parent.localScale = Vector3.one * m_grid.ResolutionRatioMultiplier;
		// The local scale is m_parentTransform's scale times 60 over the ratio: with a parent
		// scale of 1 and a ratio of 2, it becomes 30.
		transform.localScale = m_parentTransform.localScale * 60f / m_grid.ResolutionRatioMultiplier;
		// seed offsets the phase of the sway cosine in Update, so markers enabled at the same
		// moment do not sway in sync.
		seed = UnityEngine.Random.Range(0f, 10f);
		rendererUpperRealScale = m_rendererUpper.transform.localScale;

		// Forcing true first lets the IsSelected = false below pass its early-return check and
		// apply the unselected colours and scale.
		m_isSelected = true;
		IsSelected = false;
	}

	private void Update()
	{
		prevScale = transform.localScale.x;
		transform.localScale = m_parentTransform.localScale * 60f / m_grid.ResolutionRatioMultiplier;
		if (prevScale != transform.localScale.x)
		{
			// Each trigger flag is flipped and flipped back, so it ends at its original value;
			// this runs only on frames where the recomputed scale differs from the last one.
			m_collider1.isTrigger = !m_collider1.isTrigger;
			m_collider1.isTrigger = !m_collider1.isTrigger;
			m_collider2.isTrigger = !m_collider2.isTrigger;
			m_collider2.isTrigger = !m_collider2.isTrigger;
		}

		// t runs from 0 to 1. While selected, it maps to an angle from -10 to 10 degrees;
		// otherwise the angle stays 0 and only windAngle turns the model.
		float t = (Mathf.Cos(Time.time + seed) + 1f) * 0.5f;
		float oscAngle = 0f;
		if (IsSelected)
		{
			if (waypointRenderer != null)
			{
				float t2 = (Mathf.Cos(Time.time * 5f) + 1f) * 0.5f;
				Color newColor = Color.Lerp(Color.white, Color.grey, t2);

				for (int i = -1; ++i < waypointRenderer.Length;)
				{
					waypointRenderer[i].material.color = newColor;
				}
			}
			float scaleT = (Mathf.Cos(Time.time * 2f) + 1f) * 0.5f;
			m_rendererUpper.transform.localScale = Vector3.Lerp(rendererUpperRealScale, rendererUpperRealScale * 1.5f, scaleT);
			oscAngle = Mathf.Lerp(-10f, 10f, t);
		}
		waypointModelTr.localRotation = Quaternion.Euler(oscAngle, windAngle + oscAngle, -oscAngle);
	}

	public void OnDrag(Vector3 fromPosition) {
		// Records the offset from the parent to the grab point. Clearing y keeps the offset in the
		// XZ plane.
		m_dragOffset = fromPosition - transform.parent.position;
		m_dragOffset.y = 0f;
	}

	#endregion
}
