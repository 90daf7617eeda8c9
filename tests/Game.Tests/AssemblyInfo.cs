// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    static class StaticFiles
    {
        /// <summary>
        /// The game reads its static files' base (GAME_CDN_URL) once, when it first touches Constants: any test
        /// may be the first, so the host's setting is made when the tests load, before any of them runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void PointAtTheServerData() { Host.Boot.Configure(); }
    }
}
