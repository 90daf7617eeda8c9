// The Unity project's content for the tutorial slides and race (the Tutorial scene), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterTutorial()
        {
        }
    }
}
