// Stand-in for the Prime31 namespace (the Prime31 plugins is not part of this source): the game only imports it, so it
// only needs to exist.
namespace Prime31
{
    internal static class NamespaceMarker { }
}
