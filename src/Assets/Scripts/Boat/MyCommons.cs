// The shared helpers' namespace that BoatTrajectoryLine imports; none of its members are called from the first commit,
// so it is declared empty (a namespace needs a declaration for "using MyCommons;" to compile).
namespace MyCommons
{
}
