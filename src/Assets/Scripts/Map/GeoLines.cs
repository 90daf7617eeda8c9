/*
 * Draws longitude and latitude lines every 10 degrees across the visible map with Vectrosity, plus
 * two fixed tropic lines, with a degree label beside each grid line. Update redraws only when
 * forced, when the grid's resolution multiplier changed, when the map is not still, or when the
 * world offset moved in X or Z. Lines and labels are pooled in lists indexed by loop position. New
 * ones are created on demand, reused ones are reactivated, and any past the last used index are
 * deactivated. ForceUpdate, also called on enable, sets the force flag and runs Update at once.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

public class GeoLines : MonoBehaviour 
{
	#region public members
	[SerializeField]
	private MapDisplayGrid m_grid;

	[SerializeField]
	private Camera m_mapGuiCamera;

	[SerializeField]
	private Material m_matGeoLinesStandard;

	[SerializeField]
	private Material m_matGeoLinesTropic;

	[SerializeField]
	private Material m_matGeoLinesLatZero;

	#endregion

	#region private members

	/// <summary>
	/// Each line list grows in step with its label list, one of each per loop index, so the disable
	/// loops can index both with the same i.
	/// </summary>
	private List<VectorLine> m_lonLines = new List<VectorLine>();
	private List<VectorLine> m_latLines = new List<VectorLine>();
	private List<GeoLinesInfos> m_linesInfosLat = new List<GeoLinesInfos>();
	private List<GeoLinesInfos> m_linesInfosLon = new List<GeoLinesInfos>();

	private VectorLine m_cancerTropicLine;
	private VectorLine m_capricornTropicLine;

	/// <summary>
	/// Starts true so the first Update draws even when the map is still.
	/// </summary>
	private bool m_shouldForceUpdate = true;
	private float m_previousResolutionMultiplier;
	private Vector3 m_currentWorldOffset = Vector3.zero;
	#endregion

	#region private methods
	private void Start()
	{
		m_currentWorldOffset = m_grid.WorldOffset;
		m_cancerTropicLine = new VectorLine("GeoLineCancerTropic", new List<Vector3>(), 1);
		m_capricornTropicLine = new VectorLine("GeoLineCapricornTropic", new List<Vector3>(), 1);
		_DrawSpecialLines(true);
	}

	private void OnEnable()
	{
		ForceUpdate();
	}

	private void Update()
	{
		float resolutionMultiplier = m_grid.ResolutionRatioMultiplier;

		if (m_previousResolutionMultiplier != resolutionMultiplier)
		{
			m_shouldForceUpdate = true;
			m_previousResolutionMultiplier = resolutionMultiplier;
		}

		if (!m_shouldForceUpdate && m_grid.IsMapStill && m_currentWorldOffset.x == m_grid.WorldOffset.x && m_currentWorldOffset.z == m_grid.WorldOffset.z)
		{
			return;
		}
		m_currentWorldOffset = m_grid.WorldOffset;
		m_shouldForceUpdate = false;

		//half Width & Height min with current resolution
		float halfW = MapDisplayGrid.Width * 0.5f;
		float halfH = MapDisplayGrid.Height * 0.5f;

		// The visible top-left and bottom-right corners are turned into coordinates, with x as
		// longitude and y as latitude. minMin therefore gives the west longitude and north
		// latitude, and maxMax the east longitude and south latitude.
		Vector2 minMinCoord = m_grid.GetCoordFromWorldPosVec2(-halfW + m_currentWorldOffset.x, halfH + m_currentWorldOffset.z);
		Vector2 maxMaxCoord = m_grid.GetCoordFromWorldPosVec2(halfW + m_currentWorldOffset.x, -halfH + m_currentWorldOffset.z);

		//floor / ceil serves as relative to the showed projection
		float minLonFloor = Mathf.Floor(minMinCoord.x);
		float maxLonCeil = Mathf.Ceil(maxMaxCoord.x);

		float maxLatCeil = Mathf.Ceil(minMinCoord.y);
		float minLatFloor = Mathf.Floor(maxMaxCoord.y);

		List<Vector3> points;
		MeshRenderer meshRend;
		VectorLine currentLine;

		//lon + gridlon
		int loopIndex = 0;
		bool addingNewLines = false;

		//vector for loop
		Vector3 posLonLineStart, posLonLineEnd;
		posLonLineEnd = new Vector3();//optimisation : no need to re-create a new vector each iteration

		//alloc
		GameObject geoInfos;
		GeoLinesInfos geoLinesInfos;
		int lon;
		Vector3 textPos = m_grid.TopRightWorldPosition;
		float offsetText = resolutionMultiplier * -10.5f;
		// Starts at the multiple of 10 at or below the west edge. For example, -37.2 floors to
		// -38, and FloorToInt(-3.8) * 10 gives -40, so lines run -40, -30, -20, and so on while
		// below the ceiled east edge.
		for (int i = Mathf.FloorToInt(minLonFloor / 10) * 10; i < maxLonCeil; i += 10, ++loopIndex)
		{
			if (loopIndex >= m_lonLines.Count)
			{
				currentLine = new VectorLine("GeoLineLon_" + loopIndex, new List<Vector3>(2), 1);
				m_lonLines.Add(currentLine);
				addingNewLines = true;
			}
			else
			{
				currentLine = m_lonLines[loopIndex];
				currentLine.active = true;
				addingNewLines = false;
			}

			points = new List<Vector3>();
			// Only X of this projection is kept, because both ends are then set to the top and
			// bottom of the visible area, so each meridian spans the full height.
			posLonLineStart = m_grid.GetWorldPos3DFromCoord(maxLatCeil, i, 0, true) + m_currentWorldOffset;

			posLonLineEnd.x = posLonLineStart.x;
			posLonLineStart.z = halfH + m_currentWorldOffset.z;
			posLonLineEnd.z = -halfH + m_currentWorldOffset.z;

			points.Add(posLonLineStart);
			points.Add(posLonLineEnd);

			currentLine.points3 = points;
			currentLine.Draw3D();

			if (loopIndex >= m_linesInfosLon.Count)
			{
				//need to create new text
				geoInfos = Instantiate(Resources.Load("Prefabs/Map/GeoInfos/GeoLineInfoLon")) as GameObject;
				geoInfos.name = "GeoLineInfoLon_" + loopIndex;
				geoLinesInfos = geoInfos.GetComponent<GeoLinesInfos>();
				m_linesInfosLon.Add(geoLinesInfos);
			}
			else
			{
				geoLinesInfos = m_linesInfosLon[loopIndex];
				geoInfos = geoLinesInfos.gameObject;
			}

			// The label reuses the line's start point with Z moved to the grid's top-right corner,
			// so longitude labels line up along that edge.
			posLonLineStart.z = textPos.z;
			lon = i;
			// Only the printed text goes through ClampLon; the line itself is placed at the
			// unclamped i.
			SailUtils.ClampLon(ref lon);
			geoLinesInfos.Set(resolutionMultiplier, posLonLineStart, lon + "°", true, transform);

			// Material, parent and layer are set once, when the line is created; reused lines keep
			// them.
			if (!addingNewLines)
				continue;

			meshRend = currentLine.rectTransform.GetComponent<MeshRenderer>();

			meshRend.material = m_matGeoLinesStandard;
			currentLine.rectTransform.SetParent(transform, false);
			currentLine.rectTransform.gameObject.layer = 8;
		}

		//disable lon + text not used
		int totalLonLineSize = m_lonLines.Count;
		// Unused pooled lines and labels are hidden rather than destroyed, so a later, wider view
		// can reuse them.
		for (int i = loopIndex; i < totalLonLineSize; ++i)
		{
			m_lonLines[i].active = false;
			m_linesInfosLon[i].gameObject.SetActive(false);
		}

		//lat
		loopIndex = 0;

		// Same stepping as longitude, from the floored south latitude up to below the ceiled north
		// latitude. Latitude 0 gets width 2 and its own material; the others get width 1 and the
		// standard one. Both are set on every pass because a pooled line can hold a different
		// latitude each time.
		for (int i = Mathf.FloorToInt(minLatFloor / 10) * 10; i < maxLatCeil; i += 10, ++loopIndex)
		{
			if (loopIndex >= m_latLines.Count)
			{
				//need to create a new one
				currentLine = new VectorLine("GeoLineLat_" + loopIndex, new List<Vector3>(2), 1);
				m_latLines.Add(currentLine);

				addingNewLines = true;
			}
			else
			{
				currentLine = m_latLines[loopIndex];
				currentLine.active = true;

				addingNewLines = false;
			}

			currentLine.lineWidth = i != 0 ? 1 : 2;

			points = new List<Vector3>();
			// Only Z of this projection is kept; the ends are then set to the left and right
			// edges, so each parallel spans the full width.
			posLonLineStart = m_grid.GetWorldPos3DFromCoord(i, minLonFloor, 0, true) + m_currentWorldOffset;

			posLonLineEnd.z = posLonLineStart.z;
			posLonLineStart.x = -halfW + m_currentWorldOffset.x;
			posLonLineEnd.x = halfW + m_currentWorldOffset.x;

			points.Add(posLonLineStart);
			points.Add(posLonLineEnd);

			currentLine.points3 = points;
			currentLine.Draw3D();

			meshRend = currentLine.rectTransform.GetComponent<MeshRenderer>();

			meshRend.material = i != 0 ? m_matGeoLinesStandard : m_matGeoLinesLatZero;

			//Text for lat
			if (loopIndex >= m_linesInfosLat.Count)
			{
				//need to create new text
				geoInfos = Instantiate(Resources.Load("Prefabs/Map/GeoInfos/GeoLineInfoLat")) as GameObject;
				geoInfos.name = "GeoLineInfoLat_" + loopIndex;
				geoLinesInfos = geoInfos.GetComponent<GeoLinesInfos>();
				m_linesInfosLat.Add(geoLinesInfos);
			}
			else
			{
				geoLinesInfos = m_linesInfosLat[loopIndex];
				geoInfos = geoLinesInfos.gameObject;
			}
			// posLonLineEnd still holds this line's Z, so the label sits on its line, shifted from
			// the right corner by offsetText (resolution multiplier × -10.5).
			posLonLineEnd.x = textPos.x + offsetText;
			geoLinesInfos.Set(resolutionMultiplier, posLonLineEnd, i + "°", true, transform);

			if (!addingNewLines)
				continue;

			currentLine.rectTransform.SetParent(transform, false);
			currentLine.rectTransform.gameObject.layer = 8;
		}
		//disable lat + text not used
		totalLonLineSize = m_latLines.Count;
		for (int i = loopIndex; i < totalLonLineSize; ++i)
		{
			m_latLines[i].active = false;
			m_linesInfosLat[i].gameObject.SetActive(false);
		}

		// The tropic lines are redrawn on each refresh so they follow the current offset.
		_DrawSpecialLines();
	}

	public void ForceUpdate()
	{
		// Update converts coordinates through the grid's projection, so nothing is forced until
		// both exist.
		if (m_grid == null || m_grid.Projection == null)
		{
			return;
		}
		m_shouldForceUpdate = true;
		Update();
	}

	private void _DrawSpecialLines(bool isInit = false)
	{
		float halfW = MapDisplayGrid.Width * 0.5f;
		// Both lines are drawn at fixed latitudes of ±23.437222 with the tropic material across
		// the full width.
		_DrawSpecialLine(m_cancerTropicLine, 23.437222f, halfW, m_matGeoLinesTropic, isInit);
		_DrawSpecialLine(m_capricornTropicLine, -23.437222f, halfW, m_matGeoLinesTropic, isInit);
	}

	private void _DrawSpecialLine(VectorLine line, float lat, float halfW, Material mat, bool isInit = false)
	{
		Vector3 posLonLineStart = m_grid.GetWorldPos3DFromCoord(lat, 0, 0, true) + m_currentWorldOffset;
		Vector3 posLonLineEnd = new Vector3(0, 0, posLonLineStart.z);
		posLonLineStart.x = -halfW + m_currentWorldOffset.x;
		posLonLineEnd.x = halfW + m_currentWorldOffset.x;

		List<Vector3> points = new List<Vector3>();
		points.Add(posLonLineStart);
		points.Add(posLonLineEnd);

		line.points3 = points;
		line.Draw3D();

		// Material, parent and layer are applied only on the first draw, the one made from Start.
		if (!isInit)
			return;

		MeshRenderer meshRend = line.rectTransform.GetComponent<MeshRenderer>();

		meshRend.material = mat;
		line.rectTransform.SetParent(transform, false);
		line.rectTransform.gameObject.layer = 8;
	}
	#endregion
}
