/*
 * Draws the boat's path as a red Vectrosity line. Every point is shifted by m_offsetZ.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class TutorialTrajectory : Singleton<TutorialTrajectory>
{
	private VectorLine m_vectorLine;

	[SerializeField]
	private List<Vector3> m_points = new List<Vector3>();

	[SerializeField]
	private float m_offsetZ = 5f;

	private IEnumerator Start()
	{
		// The first point comes from TutorialCheckpoints, so the line is built only after that
		// singleton exists.
		yield return new WaitUntil(() => Singleton<TutorialCheckpoints>.Instance != null);
		m_vectorLine = new VectorLine("Trajectory", m_points, 4f, LineType.Continuous);
		m_vectorLine.color = Color.red;
		AddPoint(Singleton<TutorialCheckpoints>.Instance.GetPosition());
	}

	public void AddPoint(Vector3 point)
	{
		point.z += m_offsetZ;
		m_points.Add(point);
		// The list is reassigned after each change so that the line picks up the new points.
		m_vectorLine.points3 = m_points;
	}

	public void ReplaceLastPoint(Vector3 point)
	{
		point.z += m_offsetZ;
		// The first point is never replaced, so the starting position always stays in the path.
		if (m_points.Count >= 2)
		{
			m_points.RemoveAt(m_points.Count - 1);
		}
		m_points.Add(point);
		m_vectorLine.points3 = m_points;
	}

	private void Update()
	{
		// A single point cannot form a segment, so drawing waits until there are two.
		if (m_points.Count >= 2)
		{
			m_vectorLine.Draw3D();
		}
	}
}
