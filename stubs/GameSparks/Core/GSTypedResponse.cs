// Stand-in for the GameSparks SDK's GSTypedResponse (the GameSparks service is gone): one answer of
// the server, read from the JSON object it sent.
namespace GameSparks.Core
{
    public class GSTypedResponse
    {
        protected readonly GSData m_response;

        public GSTypedResponse(GSData response)
        {
            m_response = response ?? new GSData();
        }

        /// <summary>The whole answer.</summary>
        public GSData BaseData { get { return m_response; } }

        public string JSONString { get { return m_response.JSON; } }

        /// <summary>What the server's script added to the answer; null when it added nothing.</summary>
        public GSData ScriptData { get { return m_response.GetGSData("scriptData"); } }

        /// <summary>The server's errors; null when the request succeeded.</summary>
        public GSData Errors { get { return m_response.GetGSData("error"); } }

        public bool HasErrors { get { return Errors != null; } }
    }
}
