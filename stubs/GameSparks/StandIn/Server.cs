// Stand-in for the game's GameSparks server (the GameSparks service is gone), in process: it answers
// each request on a later frame of the engine loop, keeps the accounts in memory (StandIn/Accounts.cs)
// and answers the other events from the JSON files of its data folder. Not an SDK API: the test API
// for the host and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.StandIn
{
    public static partial class Server
    {
        static string s_dataFolder;
        static int s_nextMessage;

        /// <summary>Where the answers' JSON files are: this setting, else $GAMESPARKS_DATA, else GameSparks/server beside the program.</summary>
        public static string DataFolder
        {
            get { return s_dataFolder ?? Environment.GetEnvironmentVariable("GAMESPARKS_DATA") ?? Path.Combine(AppContext.BaseDirectory, "GameSparks", "server"); }
            set { s_dataFolder = value; }
        }

        /// <summary>The device id that DeviceAuthenticationRequest sends (a test may play another device).</summary>
        public static string DeviceId = "stand-in-device";

        /// <summary>Connects GS to the server, as the GameSparksUnity component does when it starts.</summary>
        public static void Start()
        {
            GS.Connect();
        }

        /// <summary>Forgets the accounts, the session, the mails and GS's connection and listeners.</summary>
        public static void Reset()
        {
            ResetAccounts();
            s_nextMessage = 0;
            RequestsReceived = 0;
            GS.ResetState();
        }

        /// <summary>Pushes a ScriptMessage to the connected player: extCode and its data as JSON.</summary>
        public static void PushScriptMessage(string extCode, string dataJson)
        {
            var message = new Dictionary<string, object>
            {
                { "@class", ".ScriptMessage" },
                { "extCode", extCode },
                { "messageId", (++s_nextMessage).ToString("x24") },
                { "playerId", s_session?.Id },
                { "data", GSJson.Parse(dataJson) },
            };
            Push(message);
        }

        /// <summary>Ends the player's session and tells the game so.</summary>
        public static void PushSessionTerminated()
        {
            s_session = null;
            Push(new Dictionary<string, object> { { "@class", ".SessionTerminatedMessage" } });
        }

        static void Push(Dictionary<string, object> message)
        {
            string json = GSJson.Write(message);
            Engine.RunLater(() => GS.Deliver(json));
        }

        /// <summary>A request arrives; its answer goes back on a later frame.</summary>
        internal static void Receive(string json, Action<string> reply)
        {
            RequestsReceived++;
            var request = GSJson.Parse(json) as Dictionary<string, object> ?? new Dictionary<string, object>();
            string type = Text(request, "@class")?.TrimStart('.') ?? "";
            Dictionary<string, object> answer;
            try
            {
                answer = Answer(type, request);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                answer = Error("error", e.Message);
            }
            var response = new Dictionary<string, object> { { "@class", "." + type.Replace("Request", "Response") } };
            foreach (KeyValuePair<string, object> field in answer)
            {
                response[field.Key] = field.Value;
            }
            string text = GSJson.Write(response);
            Engine.RunLater(() => reply(text));
        }

        static Dictionary<string, object> Answer(string type, Dictionary<string, object> request)
        {
            switch (type)
            {
                case "AuthenticationRequest":
                    return Authenticate(Text(request, "userName"), Text(request, "password"));
                case "DeviceAuthenticationRequest":
                    return AuthenticateDevice(Text(request, "deviceId"));
            }
            if (s_session == null)
            {
                return Error("authentication", "NOTAUTHORIZED");
            }
            switch (type)
            {
                case "LogEventRequest":
                    return LogEvent(Text(request, "eventKey") ?? "", request);
                case "AccountDetailsRequest":
                    return AccountDetails();
                case "ChangeUserDetailsRequest":
                    return ChangeUserDetails(request);
                case "PushRegistrationRequest":
                    return RegisterPush(Text(request, "pushId"));
            }
            return ReadData(type) as Dictionary<string, object> ?? Error("error", "unknown request " + type);
        }

        /// <summary>An event: an account event is run on the accounts; any other answers its file's scriptData
        /// (the file for one of its attribute values, <EventKey>.<value>.json, when there is one).</summary>
        static Dictionary<string, object> LogEvent(string eventKey, Dictionary<string, object> attributes)
        {
            if (s_accountEvents.TryGetValue(eventKey, out Func<Dictionary<string, object>, Dictionary<string, object>> run))
            {
                return run(attributes);
            }
            // an answer kept for one value of the event's attributes (<EventKey>.<value>.json) comes first
            object scriptData = null;
            foreach (KeyValuePair<string, object> attribute in attributes)
            {
                if (scriptData == null && attribute.Key != "eventKey" && attribute.Value is string value && value.Length > 0 && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    scriptData = ReadData(eventKey + "." + value);
                }
            }
            scriptData = scriptData ?? ReadData(eventKey);
            return scriptData != null ? Script(scriptData) : Error("error", "unknown event " + eventKey);
        }

        /// <summary>The JSON kept in the data folder under that name; null when there is none.</summary>
        static object ReadData(string name)
        {
            string path = Path.Combine(DataFolder, name + ".json");
            if (!File.Exists(path))
            {
                return null;
            }
            object data = GSJson.Parse(File.ReadAllText(path));
            if (data == null)
            {
                Debug.LogError("GameSparks stand-in: " + path + " is not JSON");
            }
            return data;
        }

        static string Text(Dictionary<string, object> data, string key)
        {
            return data != null && data.TryGetValue(key, out object value) && value != null ? value.ToString() : null;
        }

        static Dictionary<string, object> Script(object scriptData)
        {
            return new Dictionary<string, object> { { "scriptData", scriptData } };
        }

        static Dictionary<string, object> Error(string key, string value)
        {
            return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { key, value } } } };
        }
    }
}
