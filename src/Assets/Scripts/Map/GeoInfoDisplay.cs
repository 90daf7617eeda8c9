/*
 * Shows one map label for a place entry. SetGeoInfo stores the entry's name key and turns on the
 * single icon object that matches its type. RefreshName then writes the localized name into the
 * text label, and it can be called again later to re-localize without touching the icons.
 */
using UnityEngine;
using TMPro;

public class GeoInfoDisplay : MonoBehaviour 
{
	#region public members

	[SerializeField]
	private TextMeshPro nameLabel;

	[SerializeField]
	private GameObject city;

	[SerializeField]
	private GameObject country;

	[SerializeField]
	private GameObject sea;

	[SerializeField]
	private GameObject landmark;

	[SerializeField]
	private GameObject ice;

	#endregion

	#region private members

	/// <summary>
	/// Kept so RefreshName can localize again later; while it is null, before SetGeoInfo has run,
	/// RefreshName does nothing.
	/// </summary>
	private string nameKey;
	#endregion

	#region private methods
	public void SetGeoInfo(GeoInfo info)
	{
		nameKey = info.name;
		// Every icon is switched off first, so exactly one stays on for a known type; an unlisted
		// type leaves all five off and logs a warning.
		city.SetActive(false);
		country.SetActive(false);
		sea.SetActive(false);
		landmark.SetActive(false);
		ice.SetActive(false);

		switch (info.type)
		{
		case GeoInfoType.CITY:
			city.SetActive(true);
			break;
		case GeoInfoType.COUNTRY:
		case GeoInfoType.ISLAND:
		case GeoInfoType.CONTINENT:
			country.SetActive(true);
			break;
		case GeoInfoType.SEA:
		case GeoInfoType.OCEAN:
			sea.SetActive(true);
			break;
		case GeoInfoType.POINT:
			landmark.SetActive(true);
			break;
		case GeoInfoType.ICELIMIT:
			ice.SetActive(true);
			break;
		default:			
			Debug.LogWarning("Unknow geoInfo type: " + info.type);
			break;
		}
		RefreshName();
	}

	/// <summary>
	/// Refreshs the name. Some convenient replaces has been implemented
	/// </summary>
	public void RefreshName ()
	{
		if (nameKey != null && Game.Instance != null && Game.Instance.Localizator != null)
		{
			string name = Game.Instance.Localizator.GetLoc("vr.game.carto." + nameKey, nameKey);
			// Newlines become spaces, then one pass merges double spaces, so "New\nYork" shows as
			// "New York".
			nameLabel.text = name.Replace("\n", " ").Replace("  ", " ");
		}
	}
	#endregion
}
