/*
 * Holds an object's rotation fixed: on Start, Setup builds a target Euler rotation, and each
 * Update applies it again.
 */
using UnityEngine;

public class ForceTransformRotation : MonoBehaviour
{
	[SerializeField] private Setup m_setup = null;

	void Start ()
	{
		m_setup.Init(transform);
	}
	
	void Update ()
	{
		m_setup.Update();
	}

	[System.Serializable]
	public class Setup
	{
		[SerializeField] private bool m_axisX = true;
		[SerializeField] private bool m_axisY = true;
		[SerializeField] private bool m_axisZ = true;
		[SerializeField] private Vector3 m_targetEuler = Vector3.zero;

		private Vector3 m_euler;
		private Transform m_transform;

		public void Init(Transform transform)
		{
			m_transform = transform;
			// Unselected axes keep their starting angles; for example, a start of (10,20,30) with
			// only m_axisY set and a target of (0,90,0) is held at (10,90,30).
			m_euler = transform.eulerAngles;
			if (m_axisX)
			{
				m_euler.x = m_targetEuler.x;
			}
			if (m_axisY)
			{
				m_euler.y = m_targetEuler.y;
			}
			if (m_axisZ)
			{
				m_euler.z = m_targetEuler.z;
			}
		}

		public void Update()
		{
			// Init must run first, or m_transform is still null.
			m_transform.eulerAngles = m_euler;
		}
	}
}
