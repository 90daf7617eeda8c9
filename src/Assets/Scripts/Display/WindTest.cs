/*
 * Moves a trail-drawing marker across the map by the wind at its own Lat and Lon. Each frame it is
 * placed through the map grid and its coordinates are stepped by the wind's angle and speed.
 */
using UnityEngine;

public class WindTest : MonoBehaviour
{
    public float Lat;
    public float Lon;

    [SerializeField]
    private MapDisplayGrid m_grid;
    [SerializeField]
    private TrailRenderer m_trail;
    [SerializeField]
    private float m_defaultTimeS = 5;

    private void Awake()
    {
        if (m_grid == null)
        {
            m_grid = GameObject.FindGameObjectWithTag("MapDisplay").GetComponent<MapDisplayGrid>();
        }
        m_trail.time = m_defaultTimeS;
    }
    void Update()
    {
        if (m_grid.IsMapMoving)
        {
            // A trail time of 0 keeps the trail from streaking while the map moves.
            m_trail.time = 0;
            return;
        }

        m_trail.time = m_defaultTimeS;

        Vector3 v = m_grid.GetWorldPos3DFromCoord(Lat, Lon, 5);
        transform.position = v;

        // Wind data may arrive at once or later through the callback; both paths run the same
        // step.
        System.Nullable<WindData> val = Game.Instance.WindsManager.GetWindData(Lat, Lon, 0, _onGetWindData);
        if (val != null)
            _onGetWindData(val.Value, Lat, Lon);
    }

    private void _onGetWindData(WindData windData, float lat, float lon)
    {
        // Drops replies for a position the marker has since left.
        if (lat != Lat || lon != Lon)
            return;
        if (float.IsNaN(windData.AngleDegree) || float.IsNaN(windData.SpeedKmh))
            return;
        // For example, 20 km/h over a 0.02 s frame gives 20 * 0.1 * 0.02 = 0.04 km.
        float d = windData.SpeedKmh * 0.1f * Time.deltaTime;
        Vector2 v = SailUtils.GetNextCoordFromKm(new Vector2(Lon, Lat), (int)windData.AngleDegree, d);
        Lat = v.y;
        Lon = v.x;
    }
}
