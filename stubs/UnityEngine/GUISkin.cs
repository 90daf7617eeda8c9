// Stand-in for UnityEngine.GUISkin (Unity cannot run here): an asset the game only holds a reference to.
namespace UnityEngine
{
    public sealed partial class GUISkin : Object { }
}
