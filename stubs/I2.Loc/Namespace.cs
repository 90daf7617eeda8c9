// Stand-in for the I2.Loc namespace (I2 Localization is not part of this source): the game only imports it, so it
// only needs to exist.
namespace I2.Loc
{
    internal static class NamespaceMarker { }
}
