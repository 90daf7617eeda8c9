// The Unity project's content for the 3D boat viewer (the boatSimulation scene), as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterViewer()
        {
            // the boats that the viewer loads from the "zennoza" bundle (BoatInfos' default bundle), by boat name
            Engine.RegisterPrefab("zennoza/imoca_InViewer", () => Obj("imoca_InViewer", null, typeof(TextureContainer)));
            Engine.RegisterScene("BoatSimulation", ViewerScene);
        }

        static void ViewerScene()
        {
            // the 3D scene: the boat's root, the cameras, the weather, the fleet
            GameObject world = Obj("BoatSimulation", null);
            Controllers.CameraSystem cameras = Child(world, "CameraSystem", null, typeof(Controllers.CameraSystem)).GetComponent<Controllers.CameraSystem>();
            Set(cameras, "m_cameras", new[] { Child(cameras.gameObject, "Camera", "MainCamera", typeof(Camera)) });
            Helper.SceneIndex index = Child(world, "SceneIndex", null, typeof(Helper.SceneIndex)).GetComponent<Helper.SceneIndex>();
            Set(index, "m_boatRoot", Child(world, "BoatRoot", null).transform);
            Set(index, "m_cameraSystem", cameras);
            GeoController geo = Child(world, "GeoController", null, typeof(GeoController)).GetComponent<GeoController>();
            GameObject sky = Child(world, "Weather", null);
            Child(sky, "Particles", null, typeof(Natural.WeatherParticleSystem));
            Natural.Weather weather = sky.AddComponent<Natural.Weather>();
            Object.DestroyImmediate(Field<Natural.Weather>(geo, "m_weather").gameObject);
            Set(geo, "m_weather", weather);
            Child(world, "Fleet", null, typeof(Fleet));

            // the screen: the watched boat's figures and the way out
            GameObject canvas = Obj("Viewer", null, typeof(Canvas));
            ViewerUserController hud = Child(canvas, "ViewerUserController", null, typeof(ViewerUserController)).GetComponent<ViewerUserController>();
            Set(hud, "m_cameraSystem", cameras);
            GameObject close = Child(canvas, "BtnClose", null, typeof(Button), typeof(CloseViewer));
            OnClick(close, close.GetComponent<CloseViewer>().OnButtonPressed);
            Singleton<ViewerPopupManager>(Child(canvas, "Popups", null));
        }
    }
}
