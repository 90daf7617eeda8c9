// The race map's content (RACE-MAP) in the InGame scene, as the host registers it: the map's player card, the
// record race's ghosts, the fleet density layer, place names, latitude and longitude lines, the scale bar, the
// race sponsor's logo, the debug panel, the course's route, the boats' filters, names and radar, and the winds' displays.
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
            // a zoom button held zooms by half the view a second
            Set(map.GetComponent<WorldMapInputs>(), "m_buttonUpDownVelocity", 0.5f);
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
            // the map's view is the screen: its corners stand at the screen's, in pixels, on the HUD (not on the moving map)
            string[] corners = { "m_viewRectBotLeftTransform", "m_viewRectTopLeftTransform", "m_viewRectBotRightTransform", "m_viewRectTopRightTransform" };
            for (int i = 0; i < 4; i++)
            {
                Under(hud, Field<RectTransform>(grid, corners[i]));
                Field<RectTransform>(grid, corners[i]).position = new Vector3(i / 2 * Screen.width, i % 2 * Screen.height, 0f);
            }
            UIMapScale scale = Singleton<UIMapScale>(Child(hud, "MapScale", null));
            Asset(scale, "m_grid", grid);
            Field<RectTransform>(scale, "m_anchorRight").anchoredPosition = new Vector2(200f, 0f);
            Field<RectTransform>(scale, "m_anchorLeft").position = new Vector3(60f, 60f, 0f);
            Field<RectTransform>(scale, "m_anchorRight").position = new Vector3(260f, 60f, 0f);

            // the map blurs while it zooms
            Asset(Child(hud, "ZoomBlur", null, typeof(Image), typeof(BlurImage)).GetComponent<BlurImage>(), "m_grid", grid);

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

            // the course's route from the race's checkpoints, its arrows running along it (the buoys and gates stand in its container)
            Asset(Obj("RaceCourseTrajectory", null, typeof(RaceCourseTrajectory)).GetComponent<RaceCourseTrajectory>(), "m_grid", grid);
            RaceMapBoats(grid, hud);
            RaceMapWinds(grid, hud);
        }

        /// <summary>The boats' filters (all, friends, mine), their names on or off, and the near-fleet radar.</summary>
        static void RaceMapBoats(MapDisplayGrid grid, GameObject hud)
        {
            GameObject others = GameObject.FindGameObjectWithTag("OtherBoatsContainer"), friends = GameObject.FindGameObjectWithTag("FriendsBoatsContainer");
            ToggleBoatsVisibility filter = Singleton<ToggleBoatsVisibility>(Child(hud, "BoatsFilter", null));
            Asset(grid, "toggleBoatVisibility", filter);
            Asset(filter, "m_boatContainerOthers", others);
            Asset(filter, "m_boatContainerFriends", friends);
            string[] fields = { "m_Alltoggle", "m_Friendtoggle", "m_Selftoggle" };
            UnityEngine.Events.UnityAction[] clicks = { filter.OnAllBoatClick, filter.OnFriendBoatClick, filter.OnSelfBoatClick };
            for (int i = 0; i < 3; i++)
            {
                ToggleScaleWithIcon toggle = Field<ToggleScaleWithIcon>(filter, fields[i]);
                toggle.gameObject.name = new[] { "BtnAll", "BtnFriends", "BtnMine" }[i];
                toggle.IsAutoToggle = false;
                toggle.AddClickListener(clicks[i]);
            }
            // the button that steps through the same three views, its icon showing the view
            BoatsShowHideButton showHide = Child(hud, "BtnBoatsShowHide", null, typeof(Button), typeof(BoatsShowHideButton)).GetComponent<BoatsShowHideButton>();
            Asset(showHide, "m_otherBoatsContainer", others);
            Asset(showHide, "m_friendsBoatContainer", friends);
            Asset(showHide, "m_myBoatContainer", GameObject.FindGameObjectWithTag("MyBoatContainer"));
            foreach (string icon in new[] { "m_boatsAllShownTexture", "m_boatsMeAndFriendsTexture", "m_boatsMeOnlyTexture" }) { Set(showHide, icon, new Texture2D(64, 64)); }
            OnClick(showHide.gameObject, showHide.ToggleOtherBoatsVisibility);
            // the boats' names, on or off
            GameObject names = Child(hud, "BtnBoatNames", null, typeof(ToggleScaleWithIcon), typeof(BoatNameToggle));
            names.GetComponent<ToggleScaleWithIcon>().AddToggleEventListener(phase => names.GetComponent<BoatNameToggle>().OnToggleFire());

            // the radar around my boat: it brings the near fleet in and out as the radar button asks it
            // (it finds the boats' containers by their tags as it wakes)
            GameObject radar = Obj("BoatRadar", null);
            radar.SetActive(false);
            BoatRadarActivated activated = radar.AddComponent<BoatRadarActivated>();
            foreach (string container in new[] { "m_otherBoatsContainer", "m_friendsBoatsContainer", "m_ghostBoatsContainer", "m_nearBoatsContainer" }) { Unset(activated, container); }
            // its activator is the radar's pulse, over the ocean: the boats come in as it passes them, and go out as it starts again
            SpriteRenderer sweep = Field<Transform>(activated, "boatActivator").gameObject.AddComponent<SpriteRenderer>();
            sweep.size = new Vector2(2000f, 2000f);
            RadarPulse(sweep);
            radar.SetActive(true);
        }

        /// <summary>The winds on the map: the fixed wind arrows (shown by a hidden tap), the wind button, the wind lines' drawer.</summary>
        static void RaceMapWinds(MapDisplayGrid grid, GameObject hud)
        {
            WindsListController list = hud.GetComponentInChildren<WindsListController>(true);
            FixedWindDisplay arrows = Obj("FixedWindDisplay", null, typeof(FixedWindDisplay)).GetComponent<FixedWindDisplay>();
            Asset(arrows, "grid", grid);
            Asset(arrows, "m_windListController", list);
            Set(arrows, "windArrowsNb", 16);
            Engine.RegisterPrefab("Prefabs/Winds/FixedWindArrow", () => Obj("WindArrow", null, typeof(SpriteRenderer)));
            Asset(arrows, "windArrowClone", Resources.Load<GameObject>("Prefabs/Winds/FixedWindArrow"));
            arrows.gameObject.SetActive(false);
            // five taps on the wind's figure, then one more, show the fixed arrows; six more hide them
            Set(Field<Component>(hud.GetComponentInChildren<NavigationInfosManager>(true), "m_labelWindSpeedValue").gameObject.AddComponent<SpecialWindToggle>(), "windDisplay", arrows.gameObject);
            // the wind button shows or hides the winds on the map and the forecast times' list
            GameObject button = Child(hud, "BtnWinds", null, typeof(Button), typeof(WindButton));
            WindButton winds = button.GetComponent<WindButton>();
            Asset(winds, "m_btnWindsToggle", list.gameObject);
            Asset(winds, "m_windDisplay", Object.FindObjectOfType<WindsDisplay>());
            OnClick(button, winds.ToggleWinds);
            // the wind lines drawn after the map camera renders
            WindDraw draw = grid.GetComponentInChildren<Camera>(true).gameObject.AddComponent<WindDraw>();
            Asset(draw, "m_windsListController", list);
        }
    }
}
