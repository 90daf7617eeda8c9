// The views of the 3D boat that the race preparation switches the viewer's camera to
// (Controllers.CameraSystem.SetCamera): the whole boat, or the part an option changes
public static class CameraTargets
{
    public enum Type
    {
        TPS,            // third person: the whole boat
        FPS_Radio,
        FPS_Winch,
        FPS_Foil,
        FPS_Light,      // light weather sails
        FPS_Heavy,      // heavy weather sails
        FPS_Reach,      // reaching sails
        FPS_Polish      // hull polish
    }
}
