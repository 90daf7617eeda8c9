/*
 * Fills and shows the bubble with a race title and the player's overall rank, or with a localized
 * error message when no rank is known.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiLegBubble : MonoBehaviour {
    [SerializeField]
    private Text raceTitle;
    [SerializeField]
    private Text raceRanking;
    [SerializeField]
    private Text descLabel;

    public void Setup(string _raceTitle, int playerRanking, int nbPlayers, bool temporaryRank) {
        // A rank or player count of zero or less, as in Setup(String.Empty, 0, 0, false), takes
        // the error branch; rank 12 of 340 shows "12 / 340".
        if (playerRanking > 0 && nbPlayers > 0) {
            raceTitle.text = _raceTitle;
            descLabel.text = Game.Instance.Localizator.GetLoc(temporaryRank ? "vro.app.ranking.rankingGeneralProvisory" : "vro.app.ranking.rankingGeneral");
            raceRanking.text = playerRanking.ToString() + " / " + nbPlayers.ToString();
        } else {
            raceTitle.text = string.Empty;
            descLabel.text = Game.Instance.Localizator.GetLoc("gamesparks.errors.ERR000");
            raceRanking.text = string.Empty;
        }
        gameObject.SetActive(true);
    }
}
