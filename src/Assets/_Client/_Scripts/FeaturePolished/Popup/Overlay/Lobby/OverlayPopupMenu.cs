/*
 * Lobby menu popup that sets its buttons on show from the local player's race state and the
 * current leg status. It falls back to none and ended when the game, player or in-game state is
 * missing.
 */
using System.Collections;
using UnityEngine;

public class OverlayPopupMenu : OverlayPopupBase
{
    [SerializeField]
    private ButtonScaleOnMouse profileButton = null;

    [SerializeField]
    private ButtonScaleOnMouse m_btnMyCards = null;

    [SerializeField]
    private ButtonScaleOnMouse m_btnRankings = null;

    [SerializeField]
    private ButtonScaleOnMouse m_btnBrandingCode = null;

    protected override IEnumerator _Show(System.Action callback = null, object data = null)
    {
        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;
        PlayerMe me = playersManager != null ? playersManager.Me : null;
        StateInRace stateInRace = me != null ? me.State : StateInRace.none;

        FSM fsm = game != null ? game.FSM : null;
        StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
        LegStatus legStatus = stateInGame != null && stateInGame.EnterRaceData != null ? stateInGame.EnterRaceData.RaceInfos.status : LegStatus.ended;

        // State is read before waiting one frame, and the buttons are then set from those captured
        // values.
        yield return null;

        m_btnRankings.IsEnabled = stateInRace > StateInRace.none;
        // My Cards needs Rankings enabled, a race state before finished and a leg status before
        // currentRankedLeg; the branding-code button uses the last two tests alone.
        m_btnMyCards.IsEnabled = m_btnRankings.IsEnabled && stateInRace < StateInRace.finished && legStatus < LegStatus.currentRankedLeg;

        m_btnBrandingCode.gameObject.SetActive(stateInRace < StateInRace.finished && legStatus < LegStatus.currentRankedLeg);

        yield return base._Show(callback, data);
    }
}
