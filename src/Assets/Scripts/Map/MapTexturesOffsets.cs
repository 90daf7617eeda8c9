/*
 * Turns lighthouse movement and the grid's world offset into a wrapped 2D texture offset exposed
 * as CurrentOffset. LateUpdate finds the lighthouse by tag, start first, then finish. It adds the
 * lighthouse's X and Z change, scaled by m_offsetMultiplier over the resolution multiplier, into a
 * running offset and wraps it with % 1. It then adds the world offset, scaled the same way, and
 * wraps again.
 */
using UnityEngine;

public class MapTexturesOffsets : MonoBehaviour 
{
	#region public members
	[SerializeField]
	private MapDisplayGrid m_grid;

	[SerializeField]
	private MeshRenderer m_renderer;

	[SerializeField]
	private GameObject m_lightHouseGameObject;

    #endregion


    #region public properties
    public Vector2 CurrentOffset { get; private set; }
    #endregion

    #region private members
    private Vector3 m_previousAnchorPosition;
	private Vector3 m_anchorPositionDiff;
	[SerializeField]
	private float m_offsetMultiplier = 1.0f / 9.0f;
	private Vector2 m_offset = Vector2.zero;
	#endregion

	#region private methods
	private void LateUpdate()
	{
		//update anchor position
		if (m_lightHouseGameObject == null)
		{
			m_lightHouseGameObject = GameObject.FindGameObjectWithTag("LightHouseStart");
			if (m_lightHouseGameObject == null)
			{
				m_lightHouseGameObject = GameObject.FindGameObjectWithTag("LightHouseFinish");
				if (m_lightHouseGameObject == null)
				{
					return;
				}
			}

			m_previousAnchorPosition = m_lightHouseGameObject.transform.localPosition;
		}
		Vector3 anchorPos = m_lightHouseGameObject.transform.localPosition;
		// The difference is previous minus current, so moving the anchor toward +x lowers the
		// offset. Nothing, not even the world-offset part, is recomputed until the anchor moves in
		// X or Z.
		m_anchorPositionDiff = m_previousAnchorPosition - anchorPos;

		if (m_anchorPositionDiff.x == 0 && m_anchorPositionDiff.z == 0)
		{
			return;
		}

		m_anchorPositionDiff *= m_offsetMultiplier / m_grid.ResolutionRatioMultiplier;

		m_previousAnchorPosition = m_lightHouseGameObject.transform.localPosition;

		//update texture offsets
		Vector3 worldOffset = m_grid.WorldOffset * m_offsetMultiplier / m_grid.ResolutionRatioMultiplier;
		// Example: 0.9 plus a change of 0.3 gives 1.2 % 1 = 0.2; a negative sum stays negative,
		// because C# % takes the dividend's sign.
		m_offset.x = (m_offset.x + m_anchorPositionDiff.x) % 1.0f;
		m_offset.y = (m_offset.y + m_anchorPositionDiff.z) % 1.0f;

		Vector2 finalOffset = m_offset;
		finalOffset.x = (finalOffset.x + worldOffset.x) % 1.0f;
		finalOffset.y = (finalOffset.y + worldOffset.z) % 1.0f;

		CurrentOffset = finalOffset;
	}
	#endregion

}
