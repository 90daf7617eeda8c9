// The helpers' namespace that RefreshManager and RequestGetFleetImage import; none of its members are called from the
// first commit, so it is declared empty (a namespace needs a declaration for "using Utils;" to compile).
namespace Utils
{
}
