/*
 * Displays the total number of skippers across started race legs, recounted on start and on each
 * race-list refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RaceGlobalCounter : MonoBehaviour 
{

	[SerializeField]
	Text nbBoatsTotal;

	void Start()
	{
		if (Game.Instance != null && Game.Instance.RaceListManager != null)
		{
			Game.Instance.RaceListManager.OnRacesListRefresh += _Refresh;

			_Refresh();
		}
	}

	void _Refresh(bool success = true)
	{
		List<RaceLegInfos> legs = Game.Instance.RaceListManager.Legs;

		int nb = 0;

		foreach (RaceLegInfos infos in legs)
		{
			// Legs in any other status add nothing, e.g. started legs of 120 and 80 skippers give
			// 200.
			if (infos.status == LegStatus.started)
			{
				nb += infos.nbTotalSkippers;
			}
		}

		if (nbBoatsTotal != null)
		{
			nbBoatsTotal.text = nb.ToString("### ### ###");
		}
	}

}
