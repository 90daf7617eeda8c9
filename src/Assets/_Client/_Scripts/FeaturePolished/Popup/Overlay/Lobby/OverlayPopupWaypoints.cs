/*
 * Waypoints overlay. Opening closes the world map's player-info popup, showing refreshes the
 * waypoint display once, and hiding clears the waypoint control selection.
 */
using UnityEngine;

public class OverlayPopupWaypoints : OverlayPopupBase
{
    [SerializeField]
    private WaypointsDisplay m_wpDisplay = null;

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
        // Repeated Show calls while already shown skip both base Show and the refresh.
        if (IsShown)
        {
            return;
        }

        base.Show(callback, data);
        m_wpDisplay.Refresh(false);
    }

    public override void Hide(bool shouldForce)
    {
        base.Hide(shouldForce);

        WaypointsControlManager wpControl = Singleton<WaypointsControlManager>.Instance;
        if (wpControl != null)
        {
            // -1 leaves no waypoint selected after hiding.
            wpControl.SelectionIndex = -1;
        }
    }
}
