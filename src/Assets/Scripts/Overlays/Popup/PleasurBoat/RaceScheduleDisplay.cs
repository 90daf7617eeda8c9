/*
 * Fills one row of a race schedule list from RaceLegInfos. It clears every text, stripes odd rows,
 * and writes the leg name, the local start time, the estimated duration, the VSR rank and a
 * localized status.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RaceScheduleDisplay : MonoBehaviour
{
	[SerializeField] private Text legName;
	[SerializeField] private Text timeDuration;
	[SerializeField] private Text timeStart;
	[SerializeField] private Text VSRrank;
	[SerializeField] private Text statusSchedule;
	[SerializeField] private GameObject background;

	/// <summary>
	/// Converts seconds since the Unix epoch (UTC) to local time.
	/// </summary>
	System.DateTime UnixTimeStampToDateTime(long unixTimeStamp)
	{
		System.DateTime dtDateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
		return dtDateTime;
	}

	public void Init(RaceLegInfos data, int nb)
	{
		legName.text = string.Empty;
		timeDuration.text = string.Empty;
		timeStart.text = string.Empty;
		VSRrank.text = string.Empty;
		statusSchedule.text = string.Empty;

		background.SetActive(nb % 2 == 1);

		legName.text = data.legName;

		//dateStart

		if (data.StartDateTS > 0)
		{
			// A non-positive timestamp leaves the start column empty; "g" is the general short
			// date and time pattern.
			timeStart.text = TimeUtils.DateTimeToString(UnixTimeStampToDateTime(data.StartDateTS).ToLocalTime(), "g");
		}

		timeDuration.text = VRStringUtils.FormatDurationDay(data.estimatedTime, Game.Instance.Localizator);

		// A rank of 0 or less hides the rank's whole parent container instead of showing 0.
		if (data.vsrRank > 0)
		{
			VSRrank.text = data.vsrRank.ToString();
			this.VSRrank.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			this.VSRrank.transform.parent.gameObject.SetActive(false);
		}

		// Only the exact string "validated" picks the validated key; any other value uses the
		// provisional key. The raw schedule string is the fallback text.
		statusSchedule.text = data.schedule == "validated" ? Game.Instance.Localizator.GetLoc("vro.app.information.archivedRacesStatusValidated", data.schedule) : Game.Instance.Localizator.GetLoc("vro.app.information.archivedRacesStatusProvisional", data.schedule);
	}
}
