// Stand-in for the GameSparks SDK's GS entry point (the GameSparks service is gone): the connection
// to the in-process stand-in server (GameSparks.StandIn.Server), the player's session and the
// messages the server pushes.
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.StandIn;
using UnityEngine;

namespace GameSparks.Core
{
    /// <summary>The connected player as the SDK knows it.</summary>
    public class GSPlatform
    {
        public string UserId { get; set; }
    }

    public static class GS
    {
        static bool s_connecting;

        /// <summary>True while connected to the server.</summary>
        public static bool Available { get; private set; }

        /// <summary>True once a player is authenticated on this connection.</summary>
        public static bool Authenticated { get; private set; }

        public static GSPlatform GSPlatform { get; } = new GSPlatform();

        /// <summary>Raised when the connection comes up (true) or goes down (false).</summary>
        public static event Action<bool> GameSparksAvailable;

        /// <summary>Drops the connection and the session, then connects again.</summary>
        public static void Reset()
        {
            Disconnect();
            Connect();
        }

        /// <summary>Connects to the server; the connection is up a frame later.</summary>
        internal static void Connect()
        {
            if (Available)
            {
                return;
            }
            s_connecting = true;
            Engine.RunLater(() =>
            {
                if (!s_connecting || Available || Server.NetworkDown)
                {
                    return; // a connection asked while the network is down comes up with it (NetworkUp)
                }
                s_connecting = false;
                Available = true;
                GameSparksAvailable?.Invoke(true);
            });
        }

        /// <summary>The network went down (Server.SetNetwork): the connection drops and waits for it.</summary>
        internal static void NetworkLost()
        {
            bool wanted = Available || s_connecting;
            Disconnect();
            s_connecting = wanted;
        }

        /// <summary>The network is back: the connection wanted comes up a frame later.</summary>
        internal static void NetworkBack()
        {
            if (s_connecting)
            {
                s_connecting = false;
                Connect();
            }
        }

        static void Disconnect()
        {
            bool was = Available;
            s_connecting = false;
            Available = false;
            EndSession();
            Server.EndSession();
            if (was)
            {
                GameSparksAvailable?.Invoke(false);
            }
        }

        static void EndSession()
        {
            Authenticated = false;
            GSPlatform.UserId = null;
        }

        /// <summary>Forgets the connection and its listeners (Server.Reset calls it).</summary>
        internal static void ResetState()
        {
            s_connecting = false;
            Available = false;
            EndSession();
            GameSparksAvailable = null;
            ScriptMessage.Listener = null;
            SessionTerminatedMessage.Listener = null;
        }

        /// <summary>Sends a request; the answer comes on a later frame ("timeout" when not connected).</summary>
        internal static void Send(GSData request, Action<GSData> onAnswer)
        {
            string json = request.JSON;
            if (!Available)
            {
                var timeout = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "error", "timeout" } } } };
                Engine.RunLater(() => onAnswer(new GSData(timeout)));
                return;
            }
            Server.Receive(json, answer =>
            {
                var data = new GSData(GSJson.Parse(answer) as Dictionary<string, object>);
                if (data.GetString("authToken") != null)
                {
                    Authenticated = true;
                    GSPlatform.UserId = data.GetString("userId");
                }
                onAnswer(data);
            });
        }

        /// <summary>A message the server pushed on this connection.</summary>
        internal static void Deliver(string json)
        {
            if (!Available)
            {
                return;
            }
            var data = new GSData(GSJson.Parse(json) as Dictionary<string, object>);
            switch (data.GetString("@class"))
            {
                case ".ScriptMessage":
                    ScriptMessage.Listener?.Invoke(new ScriptMessage(data));
                    break;
                case ".SessionTerminatedMessage":
                    EndSession();
                    SessionTerminatedMessage.Listener?.Invoke(new SessionTerminatedMessage(data));
                    break;
            }
        }
    }
}
