using System.IO;
using Host;
using UnityEngine;

namespace GameTests
{
    /// <summary>A player at the program: the host's boot, then typed commands, as `dotnet run --project host` takes them.</summary>
    public class Play
    {
        readonly StringWriter m_output = new StringWriter();
        readonly Commands m_commands;
        public const string SignIn = "Popups/PopupWelcome/m_container/SignIn";

        public Play(bool tutorialSeen = true)
        {
            PlayerPrefs.DeleteAll();
            if (tutorialSeen) { PlayerPrefs.SetInt("raltelix.tutorialchecked", 1); }
            Boot.Start();
            m_commands = new Commands(m_output);
            Do("wait 6");
        }

        /// <summary>Runs command lines; gives what they printed.</summary>
        public string Do(params string[] lines)
        {
            m_output.GetStringBuilder().Clear();
            foreach (string line in lines) { m_commands.Execute(line); }
            return m_output.ToString();
        }

        public string Tree() { return Do("tree"); }

        /// <summary>Signs in from the welcome popup with a sample account.</summary>
        public string Login(string email = "skipper@example.com", string password = "sailfast")
        {
            return Do("type " + SignIn + "/email " + email, "type " + SignIn + "/password " + password, "click " + SignIn + "/confirmButton", "wait 8");
        }

        /// <summary>What the game shows at a path (its text), or null when nothing active stands there.</summary>
        public static string Shown(string path)
        {
            GameObject go = Commands.Resolve(path);
            return go == null ? null : Commands.Shown(go);
        }
    }
}
