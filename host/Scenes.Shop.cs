// The Unity project's content for the shop's popups (credits shop, purchases, card packs, fullpack, pilot boat, rating), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsShop(GameObject popups)
        {
        }
    }
}
