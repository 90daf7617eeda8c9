// Stand-in only (no GameSparks API): counts the requests the server received, so that a test can see
// that the game answered a call from its own cache without asking the server.
namespace GameSparks.StandIn
{
    public static partial class Server
    {
        /// <summary>The requests received since the last Reset().</summary>
        public static int RequestsReceived { get; private set; }
    }
}
