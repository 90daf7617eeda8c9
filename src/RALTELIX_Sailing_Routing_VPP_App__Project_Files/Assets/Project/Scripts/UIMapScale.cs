/*
 * Draws a map scale bar whose length stands for a rounded distance measured between two screen
 * anchors on the map grid. Each late update compares zoom, movement and unit settings with the
 * previous frame. It refreshes once zooming settles, or at once when movement or units change.
 * RefreshDisplay converts both anchors to map coordinates and takes the distance from
 * SailUtils.GetDistLoxoMiles. It then rounds that distance down to a readable value and shrinks
 * the bar in proportion.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;


public class UIMapScale : Singleton<UIMapScale>
{
	// Data.
	[SerializeField]
	RectTransform m_anchorLeft;
	[SerializeField]
	RectTransform m_anchorRight;
	[SerializeField]
	MapDisplayGrid m_grid;
	[SerializeField]
	RectTransform m_baseLineTransform;
	[SerializeField]
	Text m_labelDistance;
	[SerializeField]
	GameObject m_zoomButtonsContainer;
	// Internal.
	bool m_wasZooming = false;
	float m_baseLineWidth;
	/// <summary>
	/// Starts at -1; if the first frame's zoom differs from it, that frame counts as zooming and
	/// the bar refreshes on the next.
	/// </summary>
	float m_lastZoomValue = -1;
	bool m_wasUsingMetrics = false;
	bool m_wasMoving;
	
	/*/// Inits.*/
	protected override void OnAwake()
	{
		m_zoomButtonsContainer.SetActive(false);
		base.OnAwake();
	}
	void Start()
	{
		// Full bar width in anchored units, taken once; every refresh scales from it.
		m_baseLineWidth = m_anchorRight.anchoredPosition.x - m_anchorLeft.anchoredPosition.x;
	}

	/*/// Update.*/
	void LateUpdate()
	{
		Game game = Game.Instance;
		PlayerPreferences preferences = game != null ? game.Preferences : null;
		bool isUsingMetrics = preferences != null ? preferences.IsUsingMetric : false;

		bool wasUsingMetrics = m_wasUsingMetrics;
		m_wasUsingMetrics = isUsingMetrics;

		float currZoomValue = m_grid.Zoom;
		float lastZoomValue = m_lastZoomValue;
		m_lastZoomValue = currZoomValue;


		bool wasMoving = m_wasMoving;
		// Counts as moving only when both velocity components are nonzero.
		bool isMoving = m_grid.VelMove.x != 0 && m_grid.VelMove.y != 0;
		m_wasMoving = isMoving;
		// With movement and units unchanged, a refresh is deferred while the zoom keeps changing;
		// the first frame with a stable zoom after a change then refreshes.
		if (wasMoving == isMoving && wasUsingMetrics == isUsingMetrics)
		{
			if (lastZoomValue != currZoomValue)
			{
				m_wasZooming = true;
				return;
			}
			else
			{ 
				if (!m_wasZooming)
				{
					return;
				}
			}
		}

		m_wasZooming = false;
		RefreshDisplay(isUsingMetrics);
		return;
	}

	/*/// Displays.*/
	public void RefreshDisplay(bool? isUsingMetricsNullable = null)
	{ 
		// Data.
		Game game = Game.Instance;
		bool isUsingMetrics = false;
		if (isUsingMetricsNullable == null)
		{
			PlayerPreferences preferences = game != null ? game.Preferences : null;
			isUsingMetrics = preferences != null ? preferences.IsUsingMetric : false;
		}
		else
		{
			isUsingMetrics = (bool)isUsingMetricsNullable;
		}

		// Compute data.
		Vector3 posLeftWorld = m_grid.MapGUIBotCamera.ScreenToWorldPoint(m_anchorLeft.position) - m_grid.WorldOffset;
		Vector2 posLeftCoord = m_grid.GetCoordFromWorldPosVec2(posLeftWorld.x, posLeftWorld.z);
		Vector3 posRightWorld = m_grid.MapGUIBotCamera.ScreenToWorldPoint(m_anchorRight.position) - m_grid.WorldOffset;
		Vector2 posRightCoord = m_grid.GetCoordFromWorldPosVec2(posRightWorld.x, posRightWorld.z);

		float delta = SailUtils.GetDistLoxoMiles(posLeftCoord, posRightCoord);
		if (isUsingMetrics)
		{
			// Miles are converted to km before rounding, so rounding happens in the unit shown.
			delta = delta * 1.852f;
		}
		float deltaContinuous = delta;

		// Rounds down to the leading digit's place, e.g. 347 becomes 300 and 7.8 becomes 7; values
		// below 1 snap to 0.5 or 0.1.
		if (delta >= 1000)
		{
			delta = Mathf.Floor(delta * 0.001f) * 1000;
		}
		else if (delta >= 100)
		{
			delta = Mathf.Floor(delta * 0.01f) * 100;
		}
		else if (delta >= 10)
		{
			delta = Mathf.Floor(delta * 0.1f) * 10;
		}
		else if (delta < 1)
		{
			if (delta < 0.5f)
			{
				delta = 0.1f;
			}
			else
			{
				delta = 0.5f;
			}
		}
		else
		{
			delta = Mathf.Floor(delta);
		}

		// Update graphic.
		m_baseLineTransform.sizeDelta = new Vector2(m_baseLineWidth * (delta/ deltaContinuous), m_baseLineTransform.sizeDelta.y);

		string locName = "raltelix.app.general.DistMille";
		string unitHarcoded = "miles";
		// The singular unit is used when the rounded value is at most 1, e.g. 0.5 mile; metric
		// always shows Km.
		if (delta <= 1)
		{
			locName = "raltelix.app.general.DistMilleSingle";
			unitHarcoded = "mile";
		}

		Localizator localizator = game != null ? game.Localizator : null;
		m_labelDistance.text = $"{delta} {(localizator != null ? (isUsingMetrics ? localizator.GetLoc("raltelix.app.general.DistKm", "Km") : localizator.GetLoc(locName, unitHarcoded)) : (isUsingMetrics ? "Km" : unitHarcoded))}";
	}
}
