/*
 * Opens the ranking popup for the current race while in game, switching to the records variant for
 * record races.
 */
using UnityEngine;

public class BtnRaceRanking : BtnOpenOverlayPopup 
{
    protected override void OnButtonClicked()
    {
        popupTag = "PopupRanking";

        if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState is StateInGame)
        {
            RaceLegInfos infos = (Game.Instance.FSM.CurrState as StateInGame).RaceInfos;
            // "PopupRanking" becomes "PopupRankingRecords".
            if (infos.raceType == RaceType.record)
                popupTag += "Records";
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(popupTag, infos);
        }
    }
}
