using UnityEngine;

/// <summary>
/// Waypoints list of the waypoints popup: one button a waypoint, and the selected one's ETA, bearing and distance
/// </summary>
public class WaypointsControlListManager : OptionControlListManager<WaypointsControlManager, WaypointsControlListManager>
{
    [SerializeField]
    private WaypointsInfosController m_infosController;
    [SerializeField]
    private WaypointsDisplay m_waypointsDisplay;

    private WaypointsETAsHelper? m_etas;

    protected override void Start()
    {
        m_btnTextPrefix = "W";
        base.Start();
    }

    /// <summary>
    /// Bearing and distance from the previous point (boat or waypoint) to the selected waypoint, before its ETA is known
    /// </summary>
    public void RefreshBasicInfo(Vector2 currentCoords, Vector2 prevCoords)
    {
        int index = m_controlManager.SelectionIndex;
        if (index < 0 || m_infosController == null)
            return;
        WaypointsETAsHelper helper = new WaypointsETAsHelper(index + 1);
        helper.Angles[index] = SailUtils.GetAngleOrthoDegrees(prevCoords, currentCoords);
        helper.Distances[index] = SailUtils.GetDistOrthoMiles(prevCoords, currentCoords);
        m_infosController.Refresh(helper, index);
    }

    /// <summary>
    /// ETAs computed by the prediction (null while the winds load)
    /// </summary>
    public void RefreshETAs(WaypointsETAsHelper? helper)
    {
        m_etas = helper;
        OnDisplayInfoContainer();
    }

    /// <summary>
    /// Recomputes the ETAs (new winds loaded)
    /// </summary>
    public void RefreshInfos()
    {
        if (m_waypointsDisplay != null && m_controlManager.Count > 0)
            m_waypointsDisplay.RefreshETAs();
    }

    /// <summary>
    /// Called on the waypoint card's purchase: the new waypoint stands at the map's centre, from where it is dragged
    /// </summary>
    public void OnPurchaseWaypointClick()
    {
        CardsManager.Instance.PurchaseAction(_OnWaypointPurchased, BoatCardType.WP, m_controlManager.Count + 1, true);
    }

    private void _OnWaypointPurchased(bool response)
    {
        if (response && MapDisplayGrid.Instance != null && _Add(MapDisplayGrid.Instance.GetViewCenterCoord()) && m_waypointsDisplay != null)
            m_waypointsDisplay.Refresh(true);
    }

    /// <summary>
    /// The map's waypoints follow their control: a waypoint dragged stands where the finger is, and is dropped there
    /// </summary>
    protected override void _OnUpdate(BoatAction boatAction)
    {
        base._OnUpdate(boatAction);
        if (m_waypointsDisplay != null)
            m_waypointsDisplay.Refresh(false, true);
    }

    /// <summary>
    /// The map shows the selected waypoint, from which its bearing and distance are read
    /// </summary>
    protected override void _UpdateSelection()
    {
        base._UpdateSelection();
        if (m_waypointsDisplay != null)
            m_waypointsDisplay.SetSelected(m_controlManager.SelectionIndex);
    }

    protected override bool _Add(object value)
    {
        if (!(value is Vector2))
            return false;
        return m_controlManager.Add((Vector2)value);
    }

    protected override void OnDisplayInfoContainer()
    {
        int index = m_controlManager.SelectionIndex;
        if (m_infosController != null && m_etas.HasValue && index >= 0)
            m_infosController.Refresh(m_etas.Value, index);
    }
}
