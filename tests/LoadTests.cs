/*
 * Job 1 (loading binds the settings, patches input, makes the station) and job 16 (a new level
 * resets the terminal, the undo history and the table).
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SwapStation.Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void Loading_writes_the_settings_and_reads_edits_back()
        {
            Start();
            Assert.Contains("[Info   : Swap Station] Swap Station 1.0.0 loaded", Log);
            // Keys are read from the lines that are not comments and hold " = ", in file order. So
            // the expected array fixes both the set of settings and their order.
            var keys = File.ReadAllLines(ConfigFile).Where(l => !l.StartsWith("#") && l.Contains(" = ")).Select(l => l.Split(' ')[0]).ToArray();
            Assert.Equal(new[] { "UseReserve", "AllowCreateAndDestroy", "ShowOfflinePlayers", "OpenKey", "MenuScale", "NudgeSide", "NudgeForward", "Turn", "Language" }, keys);

            // The second Start reads the edited file back. A MenuScale of 3 comes back as 1.5, and
            // "false" in lower case is still read as off.
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("MenuScale = 1", "MenuScale = 3").Replace("UseReserve = True", "UseReserve = false"));
            Start();
            Assert.Equal(1.5f, Plugin.CfgUiScale.Value);
            Assert.False(Plugin.CfgUseReserve.Value);
        }

        [Fact]
        public void A_new_level_closes_the_table_removes_the_terminal_and_clears_undo()
        {
            Open("player Bob", "upgrade Bob Health 2");
            Click(Cell("Health", "Bob", "-"));
            // The first terminal is kept so the test can check that it is destroyed and not just
            // replaced.
            var first = Terminal.Current;
            Assert.True(StationUI.IsOpen && Upgrades.CanUndo);

            Run("level", "wait 0.1");
            Assert.False(StationUI.IsOpen);
            Assert.False(Terminal.Current);
            // A destroyed Unity object converts to false, so this passes only if the old terminal
            // was destroyed.
            Assert.False(first);
            Assert.False(Upgrades.CanUndo);

            Run("lobby", "wait 2");
            // The lobby must make a new terminal, different from the destroyed one.
            Assert.True(Terminal.Current && Terminal.Current != first);
        }
    }
}
