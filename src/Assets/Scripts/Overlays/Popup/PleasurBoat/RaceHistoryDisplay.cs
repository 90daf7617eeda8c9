/*
 * Fills one row of a race history list from a RaceHistoryStruct. Every text is cleared first, so a
 * reused row keeps nothing from earlier data. Fields that are absent stay blank, and the
 * price-level container is hidden when there is no price level.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceHistoryDisplay : MonoBehaviour
{
	[SerializeField] private Text legName;
	[SerializeField] private Text ranking;
	[SerializeField] private Text time;
	[SerializeField] private Text priceLevel;
	[SerializeField] private Text vsrPoints;
	[SerializeField] private GameObject background;

	public GameObject multiLegButton;

	[HideInInspector] public Services.GameSparks.RaceHistoryStruct data;

	public void Init(Services.GameSparks.RaceHistoryStruct _data, int nb)
	{
		data = _data;
		legName.text = string.Empty;
		ranking.text = string.Empty;
		time.text = string.Empty;
		priceLevel.text = string.Empty;
		vsrPoints.text = string.Empty;
		// Odd row indices show the background, which stripes the list: rows 1, 3, 5 are shaded.
		background.SetActive(nb % 2 == 1);

		legName.text = data.legName;
		multiLegButton.SetActive(true);

		// The time is divided by 1000 before formatting; a value whose quotient is not positive
		// leaves the time column blank.
		if (data.time.HasValue && data.time.Value / 1000 > 0)
		{
			time.text = VRStringUtils.FormatDuration(data.time.Value / 1000, Game.Instance.Localizator);
		}

		if (data.rank.HasValue && data.nbPlayers.HasValue)
		{
			if (data.rank.Value <= data.nbPlayers.Value)
			{
				ranking.text = data.rank.Value.ToString() + " / " + data.nbPlayers.Value.ToString();
			}
			else
			{
				// A rank above the player count writes "dsq." into the time column, replacing any
				// formatted time.
				time.text = "dsq.";
			}
		}

		if (data.priceLevel.HasValue)
		{
			priceLevel.text = data.priceLevel.Value.ToString();
			this.priceLevel.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			this.priceLevel.transform.parent.gameObject.SetActive(false);
		}

		if (data.vsrPoints.HasValue)
		{
			if (data.vsrPoints.Value > 0)
			{
				vsrPoints.color = ColorExtensions.PositiveGreen;
				vsrPoints.text = "+ ";
			}
			else if (data.vsrPoints.Value < 0)
			{
				vsrPoints.color = ColorExtensions.NegativeRed;
				vsrPoints.text = "- ";
			}
			else
			{
				vsrPoints.color = Color.black;
			}
			// The magnitude follows the sign prefix, so -12 shows "- 12" in red, and 0 shows "0"
			// in black.
			vsrPoints.text += Mathf.Abs(data.vsrPoints.Value);
		}
	}
}
