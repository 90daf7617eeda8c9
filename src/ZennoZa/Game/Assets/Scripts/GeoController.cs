using UnityEngine;

/// <summary>
/// Sets the viewer scene from the watched boat: the boat's heading, the wind's direction and the weather
/// </summary>
public class GeoController : MonoBehaviour
{
    [SerializeField] private Natural.Weather m_weather;
    [SerializeField] private Transform m_windTransform;

    private PlayerViewerData m_player;

    public PlayerViewerData Player
    {
        get { return m_player; }
    }

    public void ReceivePlayerData(PlayerViewerData player)
    {
        m_player = player;
    }

    /// <summary>
    /// Applies the player's data to the scene (and its weather when shouldApplyWeather)
    /// </summary>
    public void RefreshBoatAnimationData(bool shouldApplyWeather)
    {
        Transform boat = Helper.SceneIndex.boat;
        if (boat != null)
            boat.rotation = Quaternion.Euler(0f, m_player.heading, 0f);
        if (m_windTransform != null)
            m_windTransform.rotation = Quaternion.Euler(0f, m_player.twd, 0f);

        if (!shouldApplyWeather || m_weather == null)
            return;
        switch (m_player.weather)
        {
            case 1: m_weather.SetCloudy(); break;
            case 2: m_weather.SetRainy(); break;
            case 3: m_weather.SetSnowy(); break;
            default: m_weather.SetSunny(); break;
        }
    }
}
