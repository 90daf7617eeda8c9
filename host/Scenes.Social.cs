// The Unity project's content for the social, ranking and teams popups, as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsSocial(GameObject popups)
        {
        }
    }
}
