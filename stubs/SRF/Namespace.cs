// Stand-in for the SRF namespace (the SRF library is not part of this source): the game only imports it, so it
// only needs to exist.
namespace SRF
{
    internal static class NamespaceMarker { }
}
