using System;
using UnityEngine;

/// <summary>
/// The example host: plays the game from commands read one a line from standard input, printing the
/// stand-ins' log lines as they come. See README.md for the commands.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Game.Start();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            string output = Game.Do(line);
            if (output.Length > 0)
                Console.WriteLine(output.TrimEnd());
        }
    }
}
