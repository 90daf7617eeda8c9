/*
 * Titles the challenge-end popup from the current race state and, when hidden, also hides the
 * end-race message singleton if one exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupEndChallenge : OverlayPopupBase
{
    [SerializeField]
    private Text m_labelTitle;

    public override void Hide(bool shouldForce)
    {
        base.Hide(shouldForce);

        EndRaceMessage endRaceMessage = Singleton<EndRaceMessage>.Instance;
        if (endRaceMessage != null)
        {
            endRaceMessage.Show(false);
        }
    }

    protected override IEnumerator _Setup(object data = null)
    {
        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;
        State state = fsm != null ? fsm.CurrState : null;
        // A missing game, state machine or state selects the arrived title instead of throwing;
        // only an ended leg selects the finished title.
        m_labelTitle.text = Localizator.Get(state != null && state.RaceInfos.status == LegStatus.ended ? "vro.app.information.raceByLegInfoFinished" : "vro.app.information.raceInfoArrivedBis");

        // The title is set before the base setup runs.
        yield return base._Setup(data);
    }
}
