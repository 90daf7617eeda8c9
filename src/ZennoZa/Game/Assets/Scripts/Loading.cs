// The loading screens' namespace that StateInGameLoading imports; none of its members are called from the first commit,
// so it is declared empty (a namespace needs a declaration for "using Loading;" to compile).
namespace Loading
{
}
