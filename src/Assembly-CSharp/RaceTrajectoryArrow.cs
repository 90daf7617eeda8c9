/*
 * Animates an arrow that loops along one row of trajectory curves. Each frame it advances a global
 * ratio in [0,1) by m_speed per second. The helper maps that ratio to a curve column and a local
 * ratio. The arrow is placed at that point, hidden when outside the grid margin, turned along the
 * curve and scaled to the grid resolution. LateUpdate does nothing until Setup supplies a row
 * index and a grid.
 */
using Vectrosity;
using UnityEngine;
using UnityEngine.UI;

public class RaceTrajectoryArrow : MonoBehaviour
{
    #region Exposed and Serialized Fields
    [SerializeField]
    private float m_speed = 1.0f;
	#endregion Exposed and Serialized Fields

	#region Internal Fields
	/// <summary>
	/// A value of -1 marks the arrow as not set up. Otherwise it is the first index into the
	/// helper's Curves array.
	/// </summary>
	private int m_curveIndex = -1;

	private float m_currentRatio = 0.0f;
	private RaceCourseTrajectoryHelper m_raceCourseTrajectoryHelper = default;
	private MapDisplayGrid m_grid = null;
	private GameObject m_arrowChild;

	private Vector3 m_currentRotationEuler = Vector3.zero;
	private Vector3 m_currentScale = Vector3.one;
	[SerializeField]
	private float m_scaleMultiplier = 2.0f;
	#endregion Internal Fields
	#region Methods
	private void Awake()
	{
       
        // The object needs at least one child, which serves as the visible arrow.
        m_arrowChild = transform.GetChild(0).gameObject;
	}

	private float _ScaleValue
	{
		get { return m_grid.ResolutionRatioMultiplier * m_scaleMultiplier; }
	}

	private void LateUpdate()
	{
		if (-1 == m_curveIndex || null == m_grid)
			return;

		float relativeRatio = 0.0f;
		// The ratio wraps around. With a ratio of 0.95, deltaTime 0.1 and speed 1, the sum is
		// 1.05, which becomes 0.05.
		m_currentRatio = (m_currentRatio + Time.deltaTime * m_speed) % 1.0f;

		int curveIndex = m_raceCourseTrajectoryHelper.GetCurveIndex(m_currentRatio, out relativeRatio);
		if (curveIndex < 0)
			return;

		VectorLine curve = m_raceCourseTrajectoryHelper.Curves[m_curveIndex, curveIndex];

		Vector3 position = curve.GetPoint3D01(relativeRatio);
		// The limits are 0.6 of the full width and height, which gives a margin beyond the grid's
		// half-extents.
		float gridWidthHalf = MapDisplayGrid.Width * 0.6f;
		float gridHeightHalf = MapDisplayGrid.Height * 0.6f;

        	if (position.x < -gridWidthHalf || position.x > gridWidthHalf || position.z < -gridHeightHalf || position.z > gridHeightHalf)
		{
            		if (m_arrowChild.activeSelf)
                		m_arrowChild.SetActive(false);
			return;
		}
        	else
        	{
                if (m_arrowChild.activeSelf == false)
                    m_arrowChild.SetActive(true);
        	}

		position.y += 0.3f;
		transform.position = position;

		// At the end of a curve (relativeRatio 1), nextRatio is also 1. The method then returns
		// early and keeps the previous rotation and scale.
		float nextRatio = Mathf.Min(relativeRatio + 0.01f, 1.0f);
		if (relativeRatio == nextRatio)
			return;

		Vector3 direction = curve.GetPoint3D01(nextRatio) - position;
		// The angle is negated to suit Unity's Y rotation. A direction along +x gives 0°, and one
		// along +z gives -90°.
		m_currentRotationEuler.y = -Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
		transform.localEulerAngles = m_currentRotationEuler;

		m_currentScale.x = m_currentScale.y = m_currentScale.z = _ScaleValue;
		transform.localScale = m_currentScale;
	}
	#endregion Methods

	#region Setup Functions
	public void Setup(RaceCourseTrajectoryHelper trajectoryHelper, int index, MapDisplayGrid grid, float startRatio = float.NaN)
	{
		m_curveIndex = index;
		m_raceCourseTrajectoryHelper = trajectoryHelper;
		m_grid = grid;

		// A NaN or out-of-range start keeps the current ratio.
		if (false == float.IsNaN(startRatio) && 0.0f <= startRatio && 1.0f >= startRatio)
		{
			m_currentRatio = startRatio;
		}
	}
	#endregion Setup Functions
}
