/*
 * Waits for the checkpoint singleton, copies its positions, shifts the interior ones away from the
 * checkpoints, and draws a half-transparent white 3D spline through them every frame once it is
 * built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class TutorialRaceTrajectory : Singleton<TutorialRaceTrajectory>
{
    // params
    [SerializeField] private Vector3 m_checkPointOffset = new Vector3(0.0f, 4.0f, 10.0f);

    // members
    VectorLine m_curve;
    [SerializeField] private List<Vector3> m_points = new List<Vector3>();

    // unity

    IEnumerator Start()
    {
        yield return new WaitUntil(() => {
            return TutorialCheckpoints.Instance != null; });

        // get points
        m_points = TutorialCheckpoints.Instance.GetAllPositions();

        // apply offset
        int numPoints = m_points.Count;
        // The first and last points keep their positions; with the default offset (0, 4, 10),
        // point 1 gets y + 4 and z + 10, point 2 gets y − 4 and z + 10, alternating above and
        // below.
        for (int i = 1; i < numPoints - 1; i++)
        {
            Vector3 point = m_points[i];
            point.x += m_checkPointOffset.x;
            point.y += (i % 2 == 0 ? -m_checkPointOffset.y : m_checkPointOffset.y);
            point.z += m_checkPointOffset.z;
            m_points[i] = point;
        }

        // spline curve
        m_curve = new VectorLine("RaceTrajectory", new List<Vector3>(100), 6.0f);
        m_curve.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        m_curve.MakeSpline(m_points.ToArray());
    }

    void Update()
    {
        if (m_curve != null)
            m_curve.Draw3D();
    }
}
