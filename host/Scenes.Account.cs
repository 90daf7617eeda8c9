// The Unity project's content for the account and settings popups, as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsAccount(GameObject popups)
        {
        }
    }
}
