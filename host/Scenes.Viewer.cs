// The Unity project's content for the 3D boat viewer (the boatSimulation scene), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterViewer()
        {
        }
    }
}
