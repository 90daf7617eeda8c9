// The race map's content (RACE-MAP) in the InGame scene, as the host registers it: the map's player card, the
// record race's ghosts, the fleet density layer, place names, latitude and longitude lines, the scale bar, the
// race sponsor's logo and the debug panel.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Made once the scene is wired (their objects are no other object's reference), their references set here.</summary>
        static void RaceMap(GameObject map, GameObject hud)
        {
            MapDisplayGrid grid = map.GetComponent<MapDisplayGrid>();
            // a boat tapped on the map opens the player card that the lobby's popups use
            Asset(map.GetComponent<WorldMapInputs>(), "playerInfosPopupPrefab", PlayerCardPrefab());
            // the card's boat is shown by the scene's boat view (found by its tag: RaceEnd gives the scene one)

            // in a record race, the leader's and my best attempts sail again as ghosts
            Singleton<RecordGhostManager>(Obj("RecordGhostManager", null));

            // the fleet density layer: the map sizes it as it wakes, so it wakes first
            GameObject density = Obj("DensityDisplay", null, typeof(MeshRenderer));
            DensityDisplay layer = Singleton<DensityDisplay>(density);
            Asset<Renderer>(layer, "m_renderer", density.GetComponent<MeshRenderer>());
            Asset(layer, "m_grid", grid);
            density.transform.SetAsFirstSibling();

            // place names by zoom, the latitude and longitude lines with their labels, the scale bar
            GeoInfos names = Obj("GeoInfos", null, typeof(GeoInfos)).GetComponent<GeoInfos>();
            Asset(names, "m_grid", grid);
            Asset(names, "m_mapData", Object.FindObjectOfType<MapDataManager>());
            // (the lines wake before the map: they draw from their Start on, once the map has its projection)
            GeoLines lines = Obj("GeoLines", null, typeof(GeoLines)).GetComponent<GeoLines>();
            Asset(lines, "m_grid", grid);
            lines.transform.SetAsFirstSibling();
            // (the map's GUI camera looks straight down on the map, orthographic, as the scale bar reads it)
            grid.MapGUIBotCamera.orthographic = true;
            grid.MapGUIBotCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            UIMapScale scale = Singleton<UIMapScale>(Child(hud, "MapScale", null));
            Asset(scale, "m_grid", grid);
            Field<RectTransform>(scale, "m_anchorRight").anchoredPosition = new Vector2(200f, 0f);
            Field<RectTransform>(scale, "m_anchorLeft").position = new Vector3(60f, 60f, 0f);
            Field<RectTransform>(scale, "m_anchorRight").position = new Vector3(260f, 60f, 0f);

            // the race sponsor's logo, a link to the sponsor's page
            Child(hud, "RaceSponsorLogo", null, typeof(Image), typeof(ButtonScaleOnMouse), typeof(RaceSponsorDisplayer));

            // the debug panel (map data, zoom, frame rate), shown and hidden by its button
            DebugPanel debug = Child(hud, "DebugPanel", null, typeof(DebugPanel)).GetComponent<DebugPanel>();
            GameObject panel = Field<GameObject>(debug, "m_debugPanelGo");
            Under(panel, Field<Text>(debug, "m_debugPanelText"), Field<Dropdown>(debug, "m_qualityLevelDropdown"));
            panel.SetActive(false);
            Asset(debug, "m_grid", grid);
            Asset(debug, "m_data", Object.FindObjectOfType<MapDataManager>());
            Asset(debug, "m_qualityManager", Object.FindObjectOfType<InGameQualityManager>());
            OnClick(Child(hud, "BtnDebug", null, typeof(Button)), debug.TogglePanelVisibility);
        }
    }
}
