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
        static readonly List<string> s_eventsReceived = new List<string>();   // the session's event keys, the latest first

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
            s_eventsReceived.Clear();
            RequestsReceived = 0;
            NetworkDown = false;
            GS.ResetState();
            UnityEngine.Networking.WebFetch.InProcess = Callback;
        }

        /// <summary>Pushes a ScriptMessage to the connected player: extCode and its data as JSON.</summary>
        public static void PushScriptMessage(string extCode, string dataJson)
        {
            PushScript(extCode, GSJson.Parse(dataJson));
        }

        static void PushScript(string extCode, object data)
        {
            var message = new Dictionary<string, object>
            {
                { "@class", ".ScriptMessage" },
                { "extCode", extCode },
                { "messageId", (++s_nextMessage).ToString("x24") },
                { "playerId", s_session?.Id },
                { "data", data },
            };
            Push(message);
        }

        /// <summary>The frames an answer takes over the network (a round trip of about 0.1 s).</summary>
        const int NetworkFrames = 3;

        /// <summary>True while the network between the game and the server is down (SetNetwork).</summary>
        public static bool NetworkDown { get; private set; }

        /// <summary>Takes the network down (the connection drops, the session with it) or brings it back (the game's connection comes up again, without a session).</summary>
        public static void SetNetwork(bool up)
        {
            NetworkDown = !up;
            if (up) { GS.NetworkBack(); }
            else { GS.NetworkLost(); s_session = null; }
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
            Engine.RunLater(() => reply(text), NetworkFrames);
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
                case "GooglePlayBuyGoodsRequest":
                    // the store's receipt is checked before the goods are given
                    if (!UnityEngine.Purchasing.StandInStore.IsGenuine(Text(request, "signedData"), Text(request, "signature")))
                    {
                        return Error("verificationError", "INVALID_RECEIPT");
                    }
                    break;
            }
            return (Kept(type, request, true) ?? ReadData(type)) as Dictionary<string, object> ?? Error("error", "unknown request " + type);
        }

        /// <summary>An event: an account event is run on the accounts; any other answers its file's scriptData.</summary>
        static Dictionary<string, object> LogEvent(string eventKey, Dictionary<string, object> attributes)
        {
            if (s_accountEvents.TryGetValue(eventKey, out Func<Dictionary<string, object>, Dictionary<string, object>> run))
            {
                return run(attributes);
            }
            if (eventKey == "Shop_ValidateIOSSubscription" && !UnityEngine.Purchasing.StandInStore.IsGenuine(Text(attributes, "signedData"), Text(attributes, "signature")))
            {
                return Script(new Dictionary<string, object> { { "rc", "ERR_RECEIPT" }, { "msg", "Invalid receipt" } }); // the store's receipt is checked first
            }
            if (eventKey == "Team_MessageSend")
            {
                // the server hands a team message to the team's members, the sender among them, as a teamMessage push
                PushScript("teamMessage", new Dictionary<string, object> { { "id", s_session.Id }, { "displayName", s_session.DisplayName }, { "msg", Text(attributes, "text") } });
            }
            // an answer kept for one of the request's values comes first: <EventKey>.<attribute>=<value>.json,
            // and before it the one kept for after another event of the session: <EventKey>.<attribute>=<value>.after.<OtherEventKey>.json
            // (<EventKey>.after.<OtherEventKey>.json whatever the values)
            s_eventsReceived.Remove(eventKey);
            object kept = Kept(eventKey, attributes, false);
            if (kept != null) { s_eventsReceived.Insert(0, eventKey); return Script(kept); }
            foreach (KeyValuePair<string, object> attribute in attributes)
            {
                if (attribute.Key == "eventKey" || attribute.Key.StartsWith("@") || attribute.Value == null) { continue; }
                // (a list of values: its values joined by commas, e.g. Game_GetFleet.filter=nearest.json)
                string name = eventKey + "." + attribute.Key + "=" + (attribute.Value is List<object> values ? string.Join(",", values) : attribute.Value);
                foreach (string earlier in s_eventsReceived)
                {
                    object after = ReadData(name + ".after." + earlier);
                    if (after != null) { s_eventsReceived.Insert(0, eventKey); return Script(after); }
                }
                object variant = ReadData(name);
                if (variant != null) { s_eventsReceived.Insert(0, eventKey); return Script(variant); }
            }
            foreach (string earlier in s_eventsReceived)
            {
                object after = ReadData(eventKey + ".after." + earlier);
                if (after != null) { s_eventsReceived.Insert(0, eventKey); return Script(after); }
            }
            s_eventsReceived.Insert(0, eventKey);
            object scriptData = ReadData(eventKey);
            return scriptData != null ? Script(scriptData) : Error("error", "unknown event " + eventKey);
        }

        /// <summary>
        /// The answer kept for two of the request's values, <Key>.<attribute>=<value>.<attribute>=<value>.json (e.g. a player's card
        /// in a race), else (orOne) for one of them, <Key>.<attribute>=<value>.json; null when there is none.
        /// </summary>
        static object Kept(string key, Dictionary<string, object> attributes, bool orOne)
        {
            var values = new List<string>();
            foreach (KeyValuePair<string, object> attribute in attributes)
            {
                if (attribute.Key != "eventKey" && !attribute.Key.StartsWith("@") && attribute.Value != null) { values.Add("." + attribute.Key + "=" + attribute.Value); }
            }
            for (int i = 0; i < values.Count; i++)
            {
                for (int j = i + 1; j < values.Count; j++)
                {
                    object both = ReadData(key + values[i] + values[j]);
                    if (both != null) { return both; }
                }
            }
            foreach (string value in orOne ? values : new List<string>())
            {
                object one = ReadData(key + value);
                if (one != null) { return one; }
            }
            return null;
        }

        /// <summary>The JSON kept in the data folder under that name, its dates moved to today (Server.Dates.cs); null when there is none.</summary>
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
            return Dated(data, FirstDate, 86400000, DaysMoved);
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
