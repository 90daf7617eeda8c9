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

        /// <summary>A player's pace: the popups stack by the wall clock's second, which the host's simulated waits do not move.</summary>
        public static void Later() { System.Threading.Thread.Sleep(1100); }

        /// <summary>What the game shows at a path (its text), or null when nothing active stands there.</summary>
        public static string Shown(string path)
        {
            GameObject go = Commands.Resolve(path);
            return go == null ? null : Commands.Shown(go);
        }
    }

    /// <summary>The server's answers after a change of its world: a copy of its data with some files changed.</summary>
    public sealed class ServerWorld : System.IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "server-world-" + System.Guid.NewGuid().ToString("N"));

        /// <param name="changes">three strings each: file, from, to</param>
        public ServerWorld(params string[] changes)
        {
            Directory.CreateDirectory(m_folder);
            foreach (string f in Directory.GetFiles(GameSparks.StandIn.Server.DataFolder, "*.json")) { File.Copy(f, Path.Combine(m_folder, Path.GetFileName(f))); }
            for (int i = 0; i + 2 < changes.Length; i += 3) { Change(changes[i], changes[i + 1], changes[i + 2]); }
            GameSparks.StandIn.Server.DataFolder = m_folder;
            System.Threading.Thread.Sleep(2000);   // the game asks a team again after its call rate (1 s of the clock)
        }

        /// <summary>A further change of the world (while the game plays), or a changed file kept as another answer.</summary>
        public void Change(string file, string from, string to, string into = null)
        {
            File.WriteAllText(Path.Combine(m_folder, into ?? file), File.ReadAllText(Path.Combine(m_folder, file)).Replace(from, to));
        }

        public void Dispose()
        {
            GameSparks.StandIn.Server.DataFolder = null;
            Directory.Delete(m_folder, true);
        }
    }
}
