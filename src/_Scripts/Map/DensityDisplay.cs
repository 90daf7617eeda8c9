using Services.GameSparks;
using UnityEngine;

/// <summary>
/// The fleet density layer of the map: asks the server for the boats' density in the viewed area (Game_GetFleetImage)
/// once the map stops, and paints it on its texture, one pixel a grid point
/// </summary>
public class DensityDisplay : Singleton<DensityDisplay>
{
    [SerializeField] private MapDisplayGrid m_grid;
    [SerializeField] private Renderer m_renderer;
    [SerializeField] private Color m_color = Color.white;

    private Texture2D m_texture;
    private bool m_wasMapMoving = true;

    public void SetResolution(int width, int height)
    {
        m_texture = new Texture2D(width, height);
        if (m_renderer != null)
            m_renderer.material.mainTexture = m_texture;
        m_wasMapMoving = true;
    }

    void Update()
    {
        if (m_grid == null)
            return;
        if (m_wasMapMoving && m_grid.IsMapStill)
            Refresh();
        m_wasMapMoving = m_grid.IsMapMoving;
    }

    public void Refresh()
    {
        StateInGame state = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
        if (state == null || state.EnterRaceData == null || m_grid.Projection == null || m_texture == null)
            return;

        // The viewed area, normalised as the request expects (x, z : longitudes; y, w : projected latitudes)
        Vector2 start = m_grid.Projection.GetCoordFromWorldPosVec2(-MapDisplayGrid.Width * 0.5f - m_grid.WorldOffset.x, -MapDisplayGrid.Height * 0.5f - m_grid.WorldOffset.z);
        Vector2 end = m_grid.Projection.GetCoordFromWorldPosVec2(MapDisplayGrid.Width * 0.5f - m_grid.WorldOffset.x, MapDisplayGrid.Height * 0.5f - m_grid.WorldOffset.z);
        Vector4 pos = new Vector4((start.x + 180f) / 360f, (m_grid.Projection.Projection(start.y) + 180f) / 360f,
                                  (end.x + 180f) / 360f, (m_grid.Projection.Projection(end.y) + 180f) / 360f);
        Game.Instance.GameSparksManager.GetFleetImage(_OnFleetImage, state.EnterRaceData.RaceId, state.EnterRaceData.LegNum, m_grid.Resolution, pos);
    }

    private void _OnFleetImage(ResponseGetFleetImage response)
    {
        if (response == null || !response.IsValid || response.densityMap == null || m_texture == null)
            return;

        float maxCount = 1f;
        foreach (var row in response.densityMap.Values)
        {
            foreach (float count in row.Values)
                maxCount = Mathf.Max(maxCount, count);
        }

        Color clear = new Color(m_color.r, m_color.g, m_color.b, 0f);
        for (int y = 0; y < m_texture.height; y++)
        {
            for (int x = 0; x < m_texture.width; x++)
                m_texture.SetPixel(x, y, clear);
        }

        float pixelsPerGridX = m_texture.width / (float)MapDisplayGrid.Width;
        float pixelsPerGridY = m_texture.height / (float)MapDisplayGrid.Height;
        foreach (var row in response.densityMap)
        {
            foreach (var cell in row.Value)
            {
                Vector2 world = m_grid.Projection.GetWorldPos2DFromCoord(row.Key, cell.Key, true);
                Vector2 gridPos = m_grid.Projection.GetGridPosFromWorldPos(world.x, world.y);
                int x = Mathf.FloorToInt(gridPos.x * pixelsPerGridX);
                int y = Mathf.FloorToInt(gridPos.y * pixelsPerGridY);
                if (x < 0 || y < 0 || x >= m_texture.width || y >= m_texture.height)
                    continue;
                Color color = m_color;
                color.a = m_color.a * cell.Value / maxCount;
                m_texture.SetPixel(x, y, color);
            }
        }
        m_texture.Apply();
    }
}
