/*
 * Button handler that makes the current viewer state leave the viewer, and does nothing in any
 * other state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloseViewer : MonoBehaviour
{
    public void OnButtonPressed()
    {
        StateInViewer state = Game.Instance.FSM.CurrState as StateInViewer;
        if (state == null) {
            return;
        }

        state.LeaveViewer ();
    }
}
