/*
 * Programs overlay. Opening closes the world map's player-info popup, showing also shows the
 * prediction display, and hiding clears the program control selection.
 */
using UnityEngine;

public class OverlayPopupPrograms : OverlayPopupBase
{
    public override void Open(object data, float delayS = 0)
    {
        PlayerInfosPopupManager playerInfosPopup = Singleton<WorldMapInputs>.Instance != null ? Singleton<WorldMapInputs>.Instance.PlayerInfosPopup : null;
        if (playerInfosPopup != null)
        {
            playerInfosPopup.Close();
        }

        base.Open(data, delayS);
    }

    public override void Show(System.Action callback, object data)
    {
        // A repeated Show while already shown returns early, so base Show and the prediction call
        // run once per opening.
        if (IsShown)
        {
            return;
        }

        base.Show(callback, data);
        Game game = Game.Instance;
        PredictionManager predictionManager = game != null ? game.PredictionManager : null;
        if (predictionManager != null)
        {
            predictionManager.Show(true);
        }
    }

    public override void Hide(bool shouldForce)
    {
        base.Hide(shouldForce);

        ProgramControlManager programControl = Singleton<ProgramControlManager>.Instance;
        if (programControl != null)
        {
            // -1 leaves no program selected once the popup has hidden.
            programControl.SelectionIndex = -1;
        }
    }
}
