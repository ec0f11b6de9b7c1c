/*
 * The start: does the host's part for the plug-in, then reads one command a line from standard
 * input until "quit" or the end of input.
 */
using System;

namespace SwapStation.Example
{
    internal static class Program
    {
        static void Main()
        {
            var host = new Host();
            Console.WriteLine("Type commands (player, leave, upgrade, client, lobby, level, wait, look, press, hold, release, click, wheel, screen, quit).");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try { host.Run(line); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }
    }
}
