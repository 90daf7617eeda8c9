using UnityEngine;

public class LobbyPopupManager : OverlayPopupsManager<LobbyPopupManager>
{
}
