/*
 * Controls overlay that shows the heading's true wind angle while it is open. Opening closes the
 * map's player-info popup first. Show re-enables the leg and record buttons, subscribes
 * _OnUpdateHeading to the heading manager and only then runs base Show. Hide closes the secondary
 * popups, hides those buttons once the race has started and unsubscribes before base Hide.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OverlayPopupMainControlsPopup : OverlayPopupBase
{
    [SerializeField]
    private WorldMapInputs m_mapInputs = null;

    [SerializeField]
    private GameObject LegButtons = null;

    [SerializeField]
    private GameObject RecordButtons = null;

    [Header("TWA")]

    [SerializeField]
    private Text m_labelTWA = null;

    [SerializeField]
    private Text m_labelTwaSide = null;

    [SerializeField]
    private Transform m_iconTwaTransform = null;

    /// <summary>
    /// Cached in Show and reused by Hide and the heading callback; Hide needs this same instance to
    /// remove the listener it added.
    /// </summary>
    private HeadingControlManager headingControlManager;

    public override void Open(object data, float delayS = 0)
    {
        LobbyPopupManager lobbyPopupManager = Singleton<LobbyPopupManager>.Instance;
        if (lobbyPopupManager != null)
        {
            PlayerInfosPopupManager playerInfosPopup = m_mapInputs != null ? m_mapInputs.PlayerInfosPopup : null;
            if (playerInfosPopup != null)
            {
                playerInfosPopup.Close();
            }
        }
        base.Open(data, delayS);
    }

    public override void Show(System.Action callback = null, object data = null)
    {
        LegButtons.SetActive(true);
        RecordButtons.SetActive(true);

        headingControlManager = Singleton<HeadingControlManager>.Instance;
        // With no heading manager, Show returns before base.Show and before adding a listener, so
        // this call does not show the popup.
        if (headingControlManager == null)
        {
            return;
        }

        headingControlManager.AddUpdateListener(_OnUpdateHeading);
        base.Show(callback, data);
    }

    private void _OnUpdateHeading(BoatAction boatAction)
    {
        // A negative angle is port: -45 gives the port abbreviation and an x scale of -1 that
        // mirrors the icon, while 45 gives starboard and scale 1.
        float twa = headingControlManager.Twa;
        bool isPortTwa = twa < 0;

        m_labelTWA.text = string.Format("{0}°", VRStringUtils.FloatToString(twa, 0, 1));
        m_labelTwaSide.text = isPortTwa ? Game.Instance.Localizator.GetLoc("vro.app.general.BabordAbbrev", "Port.") : Game.Instance.Localizator.GetLoc("vro.app.general.TribordAbbrev", "Strb.");
        m_iconTwaTransform.localScale = new Vector3(isPortTwa ? -1 : 1, 1, 1);
    }

    public override void Hide(bool shouldForce)
    {
        SecondaryControlsPopupManager secondaryControlsPopup = Singleton<SecondaryControlsPopupManager>.Instance;
        if (secondaryControlsPopup != null)
        {
            secondaryControlsPopup.CloseAllPopups();
        }

        // Once the leg status is started or later, hiding also hides the leg and record buttons;
        // Show turns them back on every time.
        if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState != null && (Game.Instance.FSM.CurrState.RaceInfos.status >= LegStatus.started))
        {

            LegButtons.SetActive(false);
            RecordButtons.SetActive(false);
        }

        // Hide likewise skips base.Hide when Show never cached a heading manager.
        if (headingControlManager == null)
        {
            return;
        }
        headingControlManager.RemoveUpdateListener(_OnUpdateHeading);
        base.Hide(shouldForce);
    }
}
