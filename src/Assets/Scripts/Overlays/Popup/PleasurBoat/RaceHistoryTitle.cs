/*
 * Sets up a section header for the race history list. The title is a localized archive label or
 * the month and year. Labels or the separator are shown, and the height grows by margin when the
 * labels are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RaceHistoryTitle : MonoBehaviour
{
	[SerializeField] private Text date;
	[SerializeField] private GameObject labels;
	[SerializeField] private GameObject separator;
	[SerializeField] private float margin;

	private float height;

	public void Init(bool displayLabels, DateTime dt, bool vro2 = false)
	{
		if (vro2)
		{
			date.text = Game.Instance.Localizator.GetLoc("vro.app.information.archivedRaces", "Race Archives");
		}
		else
		{
			date.text = TimeUtils._GetMonthNameByIndex(dt.Month) + " " + dt.Year.ToString();
		}

		RectTransform rt = GetComponent<RectTransform>();
		// The first call caches the original height, so repeated calls never add margin twice.
		// With height 40 and margin 10, the header is 50 without labels and 40 with them.
		if(height == 0f)
		{
			height = GetComponent<RectTransform>().sizeDelta.y;
		}
		labels.SetActive(displayLabels);
		separator.SetActive(!displayLabels);
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, height + (displayLabels ? 0 : margin));
	}
}
