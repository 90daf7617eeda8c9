// Stand-in for the strange.extensions.pool.api namespace (StrangeIoC is not part of this source): the game only imports it, so it
// only needs to exist.
namespace strange.extensions.pool.api
{
    internal static class NamespaceMarker { }
}
