// Stand-in for the Coffee.UIExtensions namespace (the Coffee UI effects library is not part of this source): the game only imports it, so it
// only needs to exist.
namespace Coffee.UIExtensions
{
    internal static class NamespaceMarker { }
}
