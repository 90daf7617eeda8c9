/*
 * Draws a race course line over a map grid through a RaceCourseTrajectoryHelper. The helper is
 * rebuilt when a new coordinate list is set and refreshed whenever the map moves or its world
 * offset changes.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class RaceCourseTrajectory : MonoBehaviour
{

    RaceCourseTrajectoryHelper m_trajectoryHelper;

    Vector2[] m_linesCoords;

    [SerializeField]
    MapDisplayGrid m_grid;

    [SerializeField]
    Transform m_trajectoriesContainer;

    public Transform Container
    {
        get
        {
            return m_trajectoriesContainer;
        }
    }

    [SerializeField]
    Texture m_lineTexture;

    bool m_isReady;

    [SerializeField]
    Color m_color = new Color32(180, 220, 230, 255);
    
    Vector3 m_currentOffset = Vector3.zero;

    void Update()
    {

        // Skips the refresh when not ready, or when the map is still and its X/Z offset matches
        // the last one applied.
        if (!m_isReady || m_grid.IsMapStill && m_currentOffset.x == m_grid.WorldOffset.x && m_currentOffset.z == m_grid.WorldOffset.z)
        {
            return;
        }

        m_currentOffset = m_grid.WorldOffset;

        m_trajectoryHelper.Update(m_grid);

    }

    public bool ForceUpdate()
    {

        if (!m_isReady)
        {
            return false;
        }

        m_trajectoryHelper.Update(m_grid);

        return true;
    }

    public bool Reset(List<Vector2> coords)
    {

        m_isReady = false;

        int numCoords = coords != null ? coords.Count : 0;
        // With fewer than two points this returns false and leaves m_isReady false, so updates
        // stop and the old helper is kept.
        if (numCoords < 2)
        {
            return false;
        }

        m_trajectoryHelper.Destroy();
        m_trajectoryHelper = new RaceCourseTrajectoryHelper (m_grid, coords, m_trajectoriesContainer, m_color, m_lineTexture, 3f );

        m_isReady = true;

        return true;
    }

}
