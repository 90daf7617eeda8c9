/*
 * Animates wind trails over the map by drawing GL lines after the camera renders. Setup sizes a
 * grid of trail start points, and Reset walks each point along the local wind to precompute a
 * fixed-length trajectory. OnPostRender then draws one segment per trail each frame. Update
 * rebuilds the trajectories once the map stops moving, and Reset runs again when the wind manager
 * reports late-loaded data.
 */
using UnityEngine;
 
public class WindDraw : MonoBehaviour {

	int m_numTrailsHorizontal = 40;
	int m_numTrailsVertical = 20;
	int m_numSegmentsPerTrail = 10;

	int m_segmentIndex;

	private Vector3[,][] m_trajectories;

	[SerializeField] float m_speedMult = 0.01f;

	MapDisplayGrid m_grid;

	bool m_isSetup;

    [SerializeField] private Material m_mat;
    [SerializeField] private WindsListController m_windsListController;

	private bool						m_wasMapMoving;

	// Will be called after all regular rendering is done
	void OnPostRender()
	{
		// Nothing is drawn until Reset has completed at least once, or while the map is panning.
		if (!m_isSetup || m_grid.IsMapMoving) return;

		// ***

		if (m_segmentIndex == 0) m_segmentIndex++;			// the segment from 0 to 1 is destroyed on loops, because they're not taken in account.

		// ***

		m_mat.SetPass(0);

		for (int i1 = 0; i1 < m_numTrailsVertical; i1++)
		{
			for (int j = 0; j < m_numTrailsHorizontal; j++)
			{
				// Each segment joins point index-1 to point index. This is why index 0 is skipped,
				// since it has no previous point.
				Vector3			prev		= m_trajectories[j, i1][m_segmentIndex - 1];
				Vector3			next		= m_trajectories[j, i1][m_segmentIndex];

				// ***

				GL.Begin(GL.LINES);
				GL.Color(Color.white);
				GL.Vertex(prev);
				GL.Vertex(next);

				GL.End();

				// ***

				m_segmentIndex++;
				// The index advances per trail and wraps to 1. With 10 segments, neighbouring
				// trails show consecutive segments 1..9 instead of the same one, which staggers
				// the animation.
				if (m_segmentIndex >= m_numSegmentsPerTrail) m_segmentIndex = 1;
			}
		}

		// The extra step after the loops moves the whole pattern forward by one for the next
		// frame. Wrapping to 0 is corrected to 1 at the start of the next draw.
		m_segmentIndex++;
		if (m_segmentIndex >= m_numSegmentsPerTrail) m_segmentIndex = 0;
	}

	void Update()
	{
		if (!m_isSetup) return;

		// A rebuild happens only on the frame the map goes from moving to still, not on every
		// still frame.
		if (m_wasMapMoving && m_grid.IsMapStill)
		{
			m_wasMapMoving		= false;

			Reset();
		}

		m_wasMapMoving			= m_grid.IsMapMoving;
	}

	public void				Setup			(int numTrailsVertical, int numSegmentsPerTrails, MapDisplayGrid grid, float speedMult = 0.01f)
	{
		m_numTrailsVertical			= numTrailsVertical;
		// Twice as many columns as rows. For example, 20 rows gives 40 columns and 800 trails.
		m_numTrailsHorizontal		= numTrailsVertical * 2;
		m_speedMult					= speedMult;
		m_grid						= grid;

		m_trajectories				= new Vector3[m_numTrailsHorizontal, m_numTrailsVertical][];
		Reset();
	}

	public void				Reset			()
	{
		if (m_trajectories == null)
		{
			m_isSetup					= false;
			return;
		}

		int					i, j, k;
		Vector2				coord;
		Vector3[]			path;
		Vector3				pos3;

		float				worldWidthHalf		= (float)MapDisplayGrid.Width * 0.5f;
		float				worldHeightHalf		= (float)MapDisplayGrid.Height * 0.5f;

		IWindManager		windManager			= Game.Instance.WindsManager;

		// The selected forecast time is truncated to whole hours before being added to the start
		// offset.
		float				deltaHours			= windManager.StartDeltaHours + (int) m_windsListController.PrevisionTimeSelection;

		// The step length shrinks as zoom increases. Zoom 0 gives m_speedMult × 1.0 and zoom 1
		// gives m_speedMult × 0.1, both divided by 1.852.
		float				totalSpeedMult		= m_speedMult * ((1f - m_grid.Zoom) * 0.9f + 0.1f) / 1.852f;

		float				numTrailsHorizontalFloat	= (float) m_numTrailsHorizontal;
		float				numTrailsVerticalFloat		= (float) m_numTrailsVertical;

		// Start points are spaced Width/columns apart, starting one spacing in from the edge
		// rather than at 0.
		float				x					= (float) MapDisplayGrid.Width / numTrailsHorizontalFloat;
		float				y					= (float) MapDisplayGrid.Height / numTrailsVerticalFloat;

		float				ix					= x;
		float				iy					= y;

		for (j = 0; j < m_numTrailsVertical; j++)
		{
			for (i = 0; i < m_numTrailsHorizontal; i++)
			{
				m_trajectories[i, j]		= new Vector3[m_numSegmentsPerTrail];

				// ***

				pos3						= new Vector3(ix - m_grid.WorldOffset.x - worldWidthHalf, 0, iy - m_grid.WorldOffset.z - worldHeightHalf);
				// Every later step works in map coordinates: x is used as longitude and y as
				// latitude.
				coord						= m_grid.GetCoordFromWorldPosVec2(pos3.x, pos3.z);

				m_trajectories[i, j][0]		= pos3;

				// ***

				for (k = 1; k < m_numSegmentsPerTrail; k++)
				{
					WindData?	windData	= windManager.GetWindData(coord.y, coord.x, deltaHours, _OnWindDataLoaded);
					// If wind data is not yet loaded, the rebuild stops here and m_isSetup keeps
					// its previous value. The callback passed above reruns Reset when the data
					// arrives.
					if (windData == null) return;

					WindData	wd			= windData.Value;

					// Each point moves wd.SpeedKmh × totalSpeedMult in the direction opposite to
					// wd.AngleDegree.
					coord					= SailUtils.GetNextCoordFromMiles(coord, wd.AngleDegree - 180f, wd.SpeedKmh * totalSpeedMult, false);

					m_trajectories[i, j][k] = m_grid.GetWorldPos3DFromCoord(coord.y, coord.x) + m_grid.WorldOffset;
				}

				ix							+= x;
			}

			ix					= x;
			iy					+= y;
		}

		// ***

		m_segmentIndex						= 0;
		m_isSetup							= true;
	}

	private void			_OnWindDataLoaded	(WindData windData, float lat, float lon)
	{
		// This rebuilds all trajectories from scratch, not only the one whose data loaded.
		Reset();
	}
}
