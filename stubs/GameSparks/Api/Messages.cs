// Stand-in for the GameSparks SDK's message classes (the GameSparks service is gone): what the server
// pushes on the connection, handed to each type's static Listener.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    /// <summary>A message sent by a server script, with an extCode saying what it is about.</summary>
    public class ScriptMessage : GSTypedResponse
    {
        public ScriptMessage(GSData data) : base(data) { }

        public static Action<ScriptMessage> Listener { get; set; }

        public string ExtCode { get { return m_response.GetString("extCode"); } }
    }

    /// <summary>The server ended the player's session (signed in elsewhere, account removed...).</summary>
    public class SessionTerminatedMessage : GSTypedResponse
    {
        public SessionTerminatedMessage(GSData data) : base(data) { }

        public static Action<SessionTerminatedMessage> Listener { get; set; }
    }
}
