using UnityEngine;

/// <summary>
/// A boat rental point (POI) on the map, shown from its zoom on; tapping it (collider tagged "BoatRental") opens the BoatRentalBubble
/// </summary>
public class BoatRentalPointDisplayer : MonoBehaviour
{
    [SerializeField] private GameObject m_model;

    private MapDisplayGrid m_grid;

    public POI Data { get; private set; }

    public void Set(POI poi, MapDisplayGrid grid)
    {
        Data = poi;
        m_grid = grid;
        Refresh();
    }

    void Update()
    {
        if (m_grid != null && m_grid.IsMapMoving)
            Refresh();
    }

    public void Refresh()
    {
        if (Data == null || m_grid == null)
            return;
        transform.position = m_grid.GetWorldPos3DFromCoord(Data.lat, Data.lon, 0f, true) + m_grid.WorldOffset;
        if (m_model != null)
            m_model.SetActive(m_grid.ZoomLinear >= Data.zoomTrigger);
    }
}
