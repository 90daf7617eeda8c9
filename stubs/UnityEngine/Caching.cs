// Stand-in for UnityEngine.Caching (Unity cannot run here): no asset bundle is kept on disk here.
namespace UnityEngine
{
    public static partial class Caching
    {
        /// <summary>Nothing is cached here: clearing always succeeds.</summary>
        public static bool ClearCache() { return true; }
    }
}
