/*
 * Loads the list of named map places and keeps one label per place placed over the map grid. Start
 * first reuses a static container that all instances share, if it is filled. Otherwise it uses the
 * local "GeoInfos" file, unless the server reports a newer map-info update. Failing both, it asks
 * GameSparks for the data when authenticated and not in reduced mode; the reply is stamped, saved
 * to that file and loaded. LoadGeoInfos creates one GeoInfoDisplay per entry, and _UpdatePositions
 * shows, hides, moves and scales each one from the grid's zoom, projection and world offset. A
 * finished localization load refreshes every label's name.
 */
using GameSparks.Core;
using Services.GameSparks;
using System;
using UnityEngine;

/// <summary>
/// Plain value for a min/max X and Y range of grid chunks with a set flag and a full-drawn flag;
/// ToString prints every field except IsFullDrawn.
/// </summary>
public struct ProjectionChunckGridBounds
{
	public int MinX;
	public int MaxX;
	public int MinY;
	public int MaxY;
	public bool IsSet;
	public bool IsFullDrawn;

	public ProjectionChunckGridBounds(bool isSet, int minX, int maxX, int minY, int maxY, bool isFullDrawn)
	{
		this.MinX = minX; 
		this.MaxX = maxX; 
		this.MinY = minY; 
		this.MaxY = maxY; 
		this.IsSet = isSet;
		this.IsFullDrawn = isFullDrawn;
	}

	public override string ToString()
	{
		return "{ is set : " + IsSet + ", min x : " + MinX + ", max x : " + MaxX + ", min y : " + MinY + ", max y : " + MaxY + "}" ;
	}
}

public class GeoInfos : MonoBehaviour 
{
	#region public members

	[SerializeField]
	private MapDisplayGrid m_grid;

	[SerializeField]
	private MapDataManager m_mapData;
	#endregion

	#region private members
	/// <summary>
	/// Static, so data loaded by one instance is reused by any later GeoInfos in Start without
	/// reading the file or calling the server again.
	/// </summary>
	private static GeoInfoContainer m_geoInfoContainer = new GeoInfoContainer();

	[SerializeField]
	private float m_defaultYOffset = 9.0f;

	/// <summary>
	/// World offset used by the last position pass; LateUpdate compares its X and Z with the grid's
	/// to detect a pan.
	/// </summary>
	private Vector3 m_currentOffset = Vector3.zero;
	private bool m_isInit = false;

	private GeoInfoDisplay[] m_geoInfoDisplayers;
	#endregion

	#region private properties
	private PlayerPreferences _PlayerPreferences
	{
		get
		{
			if (Game.Instance != null)
			{
				return Game.Instance.Preferences;
			}

			return null;
		}
	}
	#endregion

	#region private methods
	private void Start()
	{
		Localizator.OnLocalizationLoaded += _OnLocalizationLoaded;
		if (m_geoInfoContainer.data.Count > 0)
		{
			LoadGeoInfos(m_geoInfoContainer);
			return;
		}
		if (Game.Instance.LocalStorage.DoesFileExist("GeoInfos", null))
		{
			GeoInfoContainer infos = Game.Instance.LocalStorage.LoadObject<GeoInfoContainer>("GeoInfos", null);
			if (infos != null)
			{
				bool mustReload = false;
				// A cached file older than the server's last map-info update is refetched; equal
				// timestamps keep the cache.
				if(Game.ServerSettings.lastMapInfoUpdate > infos.timestamp)
				{
					mustReload = true;
				}
				if (!mustReload)
				{
					LoadGeoInfos(infos);
					return;
				}
			}
		}
		if (Game.Instance.GameSparksManager != null)
		{
			// In reduced mode nothing is requested, so no labels are created this session.
			if (Game.Instance.ReducedModeManager != null && Game.Instance.ReducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
			{
				return;
			}
			if (GS.Authenticated)
			{
				Game.Instance.GameSparksManager.GetMapInfo(_OnGeoInfos, null, null);
			}
		}
	}

	private void OnEnable()
	{
		if (m_isInit)
		{
			_UpdatePositions();
		}
	}

	private void LateUpdate()
	{
		if (m_grid.IsMapMoving || m_currentOffset.x != m_grid.WorldOffset.x || m_currentOffset.z != m_grid.WorldOffset.z)
		{
			_UpdatePositions();
		}
	}

	private void _OnGeoInfos(ResponseGetMapInfo geoInfos)
	{
		if (geoInfos == null)
		{
			return;
		}
		if (!geoInfos.IsValid)
		{
			return;
		}
		// Stamping with the server's update time is what lets the next Start keep this saved copy
		// instead of fetching again.
		geoInfos.carto.timestamp = Game.ServerSettings.lastMapInfoUpdate;
		Game.Instance.LocalStorage.SaveObject<GeoInfoContainer>(geoInfos.carto, "GeoInfos", null);
		LoadGeoInfos(geoInfos.carto);
	}

	private void LoadGeoInfos(GeoInfoContainer geoInfos)
	{
		// The reply can arrive after this component is destroyed; Unity's overloaded equality
		// makes a destroyed object compare equal to null.
		if(this == null)
		{
			//gameobject has been destroy
			return;
		}
		m_geoInfoContainer = geoInfos;
		m_geoInfoDisplayers = new GeoInfoDisplay[m_geoInfoContainer.data.Count];

		GameObject infoLabel;
		GeoInfoDisplay geoInfoDisplayScript;
		//need to be loaded
		for (int geoInfoIndex = -1; ++geoInfoIndex < m_geoInfoContainer.data.Count;)
		{
			// The loop starts at -1 and pre-increments in its condition, so it visits indices 0 to
			// Count-1. Each entry gets its own prefab instance, parented under this object and
			// stored at the same index as its data.
			var resource = Resources.Load("Prefabs/Map/GeoInfos/InfoCartoDisplay");
			infoLabel = Instantiate(resource) as GameObject;
			infoLabel.transform.SetParent(transform);

			geoInfoDisplayScript = infoLabel.GetComponent<GeoInfoDisplay>();
			geoInfoDisplayScript.SetGeoInfo(m_geoInfoContainer.data[geoInfoIndex]);
			m_geoInfoDisplayers[geoInfoIndex] = geoInfoDisplayScript;
		}

		_UpdatePositions();
		// Set only after the first pass, so OnEnable never repositions before the displayer array
		// exists.
		m_isInit = true;
	}

	private void _UpdatePositions()
	{
		if (m_geoInfoContainer.data == null || m_geoInfoContainer.data.Count == 0)
		{
			//not loaded
			return;
		}

		if (m_geoInfoDisplayers.Length != m_geoInfoContainer.data.Count)
		{
			//not init, wait next frame
			return;
		}

		m_currentOffset = m_grid.WorldOffset;
		float lat, lon;

		//set the right position + represent text value
		Vector3 localScale = Vector3.one * m_grid.ResolutionRatioMultiplier;

		//do not call all projection field if not needed
		float zoomLinear = m_grid.ZoomLinear;

		// The cutoff is 10% beyond the visible half-extent, so labels near the border stay shown;
		// e.g. a width of 100 hides labels only past |x| > 55.
		float halfProjectionWidth = MapDisplayGrid.Width * 0.55f;
		float halfProjectionHeight = MapDisplayGrid.Height * 0.55f;

		float zoomOff;
		float zoomOn;
		Vector3 worldPos;
		for (int geoInfoIndex = -1; ++geoInfoIndex < m_geoInfoDisplayers.Length;)
		{
			// Outside the linear zoom range from zoomOn to zoomOff the label is hidden, and its
			// projection is never computed.
			zoomOff = m_geoInfoContainer.data[geoInfoIndex].zoomOff;
			zoomOn = m_geoInfoContainer.data[geoInfoIndex].zoomOn;

			//try to not update if not needed
			if (zoomLinear > zoomOff || zoomLinear < zoomOn)
			{
				if (m_geoInfoDisplayers[geoInfoIndex].gameObject.activeSelf)
					m_geoInfoDisplayers[geoInfoIndex].gameObject.SetActive(false);
				continue;
			}

			lat = m_geoInfoContainer.data[geoInfoIndex].lat;
			lon = m_geoInfoContainer.data[geoInfoIndex].lon;
			// The bounds test uses this value as returned, while the label itself is placed at
			// this value plus the grid's world offset.
			worldPos = m_grid.GetWorldPos3DFromCoord(lat, lon, m_defaultYOffset, true);

			//hiding out of display geoInfos
			if (Mathf.Abs(worldPos.x) > halfProjectionWidth || Mathf.Abs(worldPos.z) > halfProjectionHeight)
			{
				if (m_geoInfoDisplayers[geoInfoIndex].gameObject.activeSelf)
					m_geoInfoDisplayers[geoInfoIndex].gameObject.SetActive(false);
				continue;
			}

			if (!m_geoInfoDisplayers[geoInfoIndex].gameObject.activeSelf)
				m_geoInfoDisplayers[geoInfoIndex].gameObject.SetActive(true);

			//lat lon is now in world position
			//set position
			m_geoInfoDisplayers[geoInfoIndex].gameObject.transform.position = worldPos + m_grid.WorldOffset;
			// Scale is the grid's resolution multiplier on every axis and is applied only to
			// labels that are visible this pass.
			m_geoInfoDisplayers[geoInfoIndex].transform.localScale = localScale;
		}
	}

	void OnDestroy()
	{
		// The event is static, so without this a destroyed instance would still receive
		// localization callbacks.
		Localizator.OnLocalizationLoaded -= _OnLocalizationLoaded;
	}

	void _OnLocalizationLoaded()
	{
		if (m_geoInfoDisplayers == null)
		{
			return;
		}
		foreach (var geoInfoDisplay in m_geoInfoDisplayers)
		{
			geoInfoDisplay.RefreshName();
		}
	}
	#endregion
}
