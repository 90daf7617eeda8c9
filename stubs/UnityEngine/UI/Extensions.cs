// Stand-in for the namespace of the Unity UI Extensions package (it cannot be had here): the game
// imports UnityEngine.UI.Extensions but uses none of its types, so the namespace only has to exist.
namespace UnityEngine.UI.Extensions
{
    static class NamespaceMarker { }
}
