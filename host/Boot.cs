// The start as Unity would run it: the settings that point the game at this machine, the scenes and
// prefabs that the game's code loads by name (Scenes), then the first scene with its Game object.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        public const string FirstScene = "Start";

        /// <summary>The stand-in server's data folder (its answers and the game's static files under cdn/).</summary>
        public static string DataFolder { get { return GameSparks.StandIn.Server.DataFolder; } }

        /// <summary>Points the game's static files at the server's data folder, unless a setting already points them.</summary>
        public static void Configure()
        {
            if (Environment.GetEnvironmentVariable("GAME_CDN_URL") == null)
            {
                Environment.SetEnvironmentVariable("GAME_CDN_URL", new Uri(Path.Combine(DataFolder, "cdn")).AbsoluteUri);
            }
        }

        /// <summary>Registers everything and loads the first scene, as a fresh start of the program.</summary>
        public static void Start()
        {
            Configure();
            Engine.Reset();
            GameSparks.StandIn.Server.Reset();
            // A new process: the game's "already created" guard starts unset, the preparation's invitation not yet shown.
            typeof(Game).GetField("m_isCreated", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            RacePrepButton.openOneTime = true;
            ForgetCachedAnswers();
            Scenes.Register();
            SceneManager.StartFirstScene(FirstScene);
            Engine.Step();
        }

        /// <summary>A new process: the game's cache of server answers (one per response type) starts empty.</summary>
        static void ForgetCachedAnswers()
        {
            foreach (Type t in typeof(Game).Assembly.GetTypes())
            {
                Type b = t.BaseType;
                if (t.IsAbstract || b == null || !b.IsGenericType || b.GetGenericTypeDefinition() != typeof(Services.GameSparks.ResponseBase<>) || b.GetGenericArguments()[0] != t) { continue; }
                Type request = typeof(Services.GameSparks.RequestBase<>).MakeGenericType(t);
                var cache = request.GetField("CachedResponses", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) as System.Collections.IDictionary;
                cache?.Clear();
            }
        }
    }
}
