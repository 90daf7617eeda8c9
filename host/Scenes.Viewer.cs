// The Unity project's content for the 3D boat viewer (the boatSimulation scene), as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterViewer()
        {
            // the boats of the "zennoza" bundle (BoatInfos' default bundle), by boat name: the viewer's model and the
            // in-game one that the lobby's screens and the race's loading show
            foreach (string name in new[] { "imoca", "figaro" })
            {
                Engine.RegisterPrefab("zennoza/" + name + "_InViewer", () =>
                {
                    GameObject boat = Obj(name + "_InViewer", null, typeof(TextureContainer), typeof(ShipOptions));
                    // the options' parts on the boat, each a mesh shown when on board or tried
                    foreach (string part in new[] { "foil", "winch", "winchPro", "radio", "reach", "lightt", "heavy", "foc_moyen", "spi_fix", "hull_reflet" })
                    {
                        Field<GameObject>(boat.GetComponent<ShipOptions>(), part).AddComponent<MeshRenderer>();
                    }
                    return boat;
                });
                Engine.RegisterPrefab("zennoza/" + name + "_InGame", () => Obj(name + "_InGame", null, typeof(TextureContainer), typeof(MeshRenderer)));
            }
            Engine.RegisterPrefab("ocean_hd/ocean_hd", () => new Texture2D(2, 2));
            Engine.RegisterScene("BoatSimulation", ViewerScene);
        }

        static void ViewerScene()
        {
            // the 3D scene: the boat's root, the cameras, the weather, the fleet
            GameObject world = Obj("BoatSimulation", null);
            Controllers.CameraSystem cameras = Child(world, "CameraSystem", null, typeof(Controllers.CameraSystem)).GetComponent<Controllers.CameraSystem>();
            Set(cameras, "m_cameras", new[] { Child(cameras.gameObject, "Camera", "MainCamera", typeof(Camera)) });
            Helper.SceneIndex index = Child(world, "SceneIndex", null, typeof(Helper.SceneIndex)).GetComponent<Helper.SceneIndex>();
            Transform boatRoot = Child(world, "BoatRoot", null, typeof(FakeBuoyancy)).transform;
            Set(index, "m_boatRoot", boatRoot);
            Set(index, "m_cameraSystem", cameras);
            GeoController geo = Child(world, "GeoController", null, typeof(GeoController)).GetComponent<GeoController>();
            GameObject sky = Child(world, "Weather", null);
            Child(sky, "Particles", null, typeof(Natural.WeatherParticleSystem));
            Natural.Weather weather = sky.AddComponent<Natural.Weather>();
            Object.DestroyImmediate(Field<Natural.Weather>(geo, "m_weather").gameObject);
            Set(geo, "m_weather", weather);
            Child(world, "Fleet", null, typeof(Fleet));
            // the ocean, its texture downloaded from the game's static files as a bundle, its progress on the loading screen
            Controllers.TextureLoader ocean = Child(world, "Ocean", null, typeof(MeshRenderer), typeof(MeshFilter), typeof(Controllers.TextureLoader), typeof(Rendering.DisableFrustumCulling), typeof(FollowBoat)).GetComponent<Controllers.TextureLoader>();
            Set(ocean, "rootURL", Constants.CDN_BASE_URL);
            Set(ocean, "textureURL_Android", "ocean");
            Set(ocean, "textureName", "ocean_hd");
            // the ocean's nearest mesh and its material (PerfManager's), given the reflections and the boat's place (MaterialManager) and the sky's cubemap (CustomProbe); the earth's camera drawn into its image
            Child(ocean.gameObject, "Ocean_LOD0", null, typeof(MeshRenderer));
            Controllers.PerfManager perf = Child(world, "PerfManager", null, typeof(Controllers.PerfManager)).GetComponent<Controllers.PerfManager>();
            object level = Field<object>(perf, "data");
            Set(level, "SD0", new Material((Shader)null));
            Set(perf, "data", level);
            Own(Child(world, "MaterialManager", null, typeof(Rendering.MaterialManager)).GetComponent<Rendering.MaterialManager>(), "boatTransform", boatRoot);
            Child(world, "CustomProbe", null, typeof(Rendering.CustomProbe));
            Set(Child(world, "EarthFixer", null, typeof(Helper.EarthFixer)).GetComponent<Helper.EarthFixer>(), "earthTexture", new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32));
            // the boat's polar beside it, drawn for a 15 knots wind
            PolarDisplayer polar = Child(world, "Polar", null, typeof(PolarDisplayer)).GetComponent<PolarDisplayer>();
            polar.windSpeedKnt = 15f;
            polar.maxRadius = 1f;
            polar.fakeGain = 1f;
            polar.fakeSailGain = 1f;

            // the screen: the watched boat's figures and the way out
            GameObject canvas = Obj("Viewer", null, typeof(Canvas));
            Child(canvas, "Loading", null, typeof(GUIHelper.Loading));
            ViewerUserController hud = Child(canvas, "ViewerUserController", null, typeof(ViewerUserController), typeof(TextEmptyOnEnable)).GetComponent<ViewerUserController>();
            Set(hud, "m_cameraSystem", cameras);
            ViewerFleet(world.GetComponentInChildren<Fleet>(), hud);
            // the boat that a fleet boat's card shows, as the race's and the lobby's cards show theirs
            Child(canvas, "BoatPrep3D", "BoatPrep3D", typeof(Boat3DDisplay));
            GameObject close = Child(canvas, "BtnClose", null, typeof(Button), typeof(CloseViewer));
            OnClick(close, close.GetComponent<CloseViewer>().OnButtonPressed);
            GameObject popups = Child(canvas, "Popups", null);
            PopupsManager<ViewerPopupManager>(popups);
            PrepRace(popups);
        }

        /// <summary>The race preparation: the boat's options (seven places, the first holding the option that the others copy), one option's page, the skins, the credits and the validation.</summary>
        static void PrepRace(GameObject popups)
        {
            OverlayPopupPrepRace prep = Popup<OverlayPopupPrepRace>(popups, "PopupPrepRace");
            GameObject options = Field<GameObject>(prep, "optionsContainer");
            var places = new System.Collections.Generic.List<Transform>();
            for (int i = 1; i <= 7; i++) { places.Add(Child(options, "Option" + i, null).transform); }
            Set(prep, "optionContainer", places);
            LobbyField(prep, "optionTemplate", Child(places[0].gameObject, "Option", null, typeof(Image), typeof(RacePrepOption)));
            RacePrepOption single = Field<RacePrepOption>(prep, "singleOptionDisplay");
            single.transform.SetParent(Field<GameObject>(prep, "singleOptionContainer").transform, false);
            Under(Field<GameObject>(single, "priceContainer"), Field<Component>(single, "priceLabel"));
            Field<ButtonScaleOnMouse>(prep, "racePrepValidationButton").AddClickListener(prep.RacePrepValidate);
            OnClick(Child(prep.gameObject, "BtnBack", null, typeof(Button)), prep.OnClickBackButton);
            GameObject skinButtons = Field<GameObject>(prep, "skinButtonContainer");
            Under(skinButtons, Field<Component>(prep, "skinButton"), Field<Component>(prep, "skinName"));
            Field<ButtonScaleOnMouse>(prep, "skinButton").AddClickListener(prep.DisplaySkinContainer);
            GameObject fullpack = Child(prep.gameObject, "Fullpack", null, typeof(Button));
            OnClick(fullpack, prep.DisplayFullpackPopup);
            Set(prep, "fullpackContainer", new System.Collections.Generic.List<GameObject> { fullpack });

            // the skins: a tile (copied for each skin), the selected one's name, its price and the buy button
            BoatSkinManager skins = Field<BoatSkinManager>(prep, "boatSkinManager");
            skins.transform.SetParent(Field<GameObject>(prep, "skinContainer").transform, false);
            LobbyField(skins, "skinTileTemplate", Child(Child(skins.gameObject, "Skins", null), "SkinTile", null, typeof(ButtonScaleOnMouse), typeof(SkinTileSelector)));
            GameObject buy = Field<GameObject>(skins, "buyContainer");
            Under(buy, Field<Component>(skins, "costLabel"));
            OnClick(Child(buy, "BtnBuy", null, typeof(Button)), skins.BuyCurrentSkin);
        }
    }
}
