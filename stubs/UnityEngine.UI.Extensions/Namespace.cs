// Stand-in for the UnityEngine.UI.Extensions namespace (the Unity UI Extensions library is not part of this source): the game only imports it, so it
// only needs to exist.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceMarker { }
}
