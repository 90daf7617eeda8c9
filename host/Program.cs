// The program's start: does Unity's part (scenes, prefabs, the frame loop) and reads typed commands,
// as a player's screen and touches would be. See README.md for the commands.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Boot.Start();
            var commands = new Commands(Console.Out);
            string line;
            Console.Out.WriteLine("> ready (tree, click PATH, type PATH TEXT, hold PATH SECONDS, drag PATH DX DY, key NAME, network down|up, focus off|on, push ..., wait SECONDS, quit)");
            while ((line = Console.In.ReadLine()) != null)
            {
                if (!commands.Execute(line)) { break; }
            }
            return 0;
        }
    }
}
