/*
 * Base of the tests: each test starts the example host in a folder of its own, with its console
 * output captured, and finds and clicks the texts a player sees.
 */
using System;
using System.IO;
using System.Linq;
using SwapStation.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwapStation.Tests
{
    public abstract class HostTest : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();
        readonly string folder = Path.Combine(Path.GetTempPath(), "swapstation-" + Guid.NewGuid().ToString("N"));
        internal Host Host;

        protected HostTest()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
        }

        internal string Log => output.ToString();
        internal static string ConfigFile => Path.Combine(BepInEx.Paths.ConfigPath, Plugin.GUID + ".cfg");

        /// <summary>Writes settings ("Section", "Key = Value" pairs) before the plug-in loads.</summary>
        internal static void Config(params string[] lines)
        {
            Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
            File.WriteAllLines(ConfigFile, lines);
        }

        /// <summary>Starts the host and runs each command.</summary>
        internal void Start(params string[] commands)
        {
            Host = new Host();
            Run(commands);
        }

        internal void Run(params string[] commands) { foreach (var c in commands) Host.Run(c); }

        /// <summary>Places the terminal, aims at it and opens the table.</summary>
        internal void Open(params string[] setup)
        {
            Start(setup);
            Run("wait 2", "look", "press e", "wait 0.3");
        }

        internal static string[] Texts => Host.Texts().Select(t => t.Text).ToArray();
        internal static bool Shows(string text) => Texts.Any(t => t.Contains(text));
        internal static Vector2 Where(string text) => Host.Texts().First(t => t.Text.StartsWith(text)).Centre;

        /// <summary>The button "sign" in the row of an upgrade, under the column whose header starts with "column".</summary>
        internal static Vector2 Cell(string row, string column, string sign)
        {
            float y = Where(row).y, x = Where(column).x;
            return Host.Texts().Where(t => t.Text == sign && Math.Abs(t.Centre.y - y) < 4f)
                       .OrderBy(t => Math.Abs(t.Centre.x - x)).First().Centre;
        }

        /// <summary>The number shown in that cell.</summary>
        internal static int Value(string row, string column)
        {
            float y = Where(row).y, x = Where(column).x;
            return int.Parse(Host.Texts().First(t => Math.Abs(t.Centre.y - y) < 4f && Math.Abs(t.Centre.x - x) < 4f).Text);
        }

        internal void Click(Vector2 p, string keys = null)
        {
            if (keys != null) Run("hold " + keys);
            Host.Click(p);
            if (keys != null) Run("release " + keys);
        }
    }
}
