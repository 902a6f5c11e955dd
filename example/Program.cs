using System;
using UnityStandIn;

namespace Example
{
    /// <summary>
    /// The start: boots the game, then reads one command a line from standard input and prints the
    /// screen after each. PLAYERPREFS_PATH names the saved-settings file (playerprefs.json here by
    /// default).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Game.Boot(Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "playerprefs.json");
            Console.WriteLine(Game.Screen());
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(Game.Command(line));
            }
            Engine.Quit();
        }
    }
}
