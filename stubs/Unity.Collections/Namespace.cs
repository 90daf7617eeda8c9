// Stand-in for the Unity.Collections namespace (Unity's package cannot run here): the game only
// imports it, so it only needs to exist.
namespace Unity.Collections
{
    internal static class NamespaceMarker { }
}
