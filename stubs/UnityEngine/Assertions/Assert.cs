// Stand-in for UnityEngine.Assertions (Unity cannot run here): the game imports the namespace and
// calls none of its members, so its Assert class stands empty.
namespace UnityEngine.Assertions
{
    public static partial class Assert { }
}
