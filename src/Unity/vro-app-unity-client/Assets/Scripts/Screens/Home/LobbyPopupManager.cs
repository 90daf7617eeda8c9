using UnityEngine;

public class LobbyPopupManager : OverlayPopupsManager<LobbyPopupManager>
{
    // Panes of the credits shop popup: credits, cards, subscriptions
    public enum PopupPane
    {
        PaneCredits = 0,
        Pane2 = 2
    }
}
