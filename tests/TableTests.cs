/*
 * Jobs 6 to 13, 18 and 19: the table and its actions, clicked as a player clicks them.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Xunit;

namespace SwapStation.Tests
{
    /// <summary>
    /// Tests find a button by its row name, column head and label, and check results both on screen
    /// and in the save.
    /// </summary>
    public class TableTests : HostTest
    {
        /// <summary>The id under which the save knows this player, present or gone.</summary>
        static string Id(string name) => StatsManager.instance.playerNames.First(kv => kv.Value == name).Key;

        /// <summary>
        /// Reads the count saved under the player's id rather than the shown cell, so it also
        /// covers players who have left. Health is the default key.
        /// </summary>
        static int Stored(string name, string key = "Health") => Upgrades.Count(Upgrades.Prefix + key, Id(name));

        [Fact]
        public void Rows_and_players_are_listed_in_order()
        {
            Open("player Bob", "upgrade Bob FooBar_Baz 1", "upgrade Bob Speed 1", "player Cy", "upgrade Cy Health 2", "leave Cy");
            var t = Texts.ToList();
            // Known rows come in a fixed order, and an unknown key comes last, with its name split
            // into words, here "Foo Bar Baz".
            Assert.True(t.IndexOf("Health") < t.IndexOf("Sprint speed") && t.IndexOf("Sprint speed") < t.IndexOf("Death head battery")
                        && t.IndexOf("Death head battery") < t.IndexOf("Foo Bar Baz"));
            var heads = t.Where(x => x.Contains(" | ")).ToList();
            // The heads run reserve, You, Bob, Cy. Bob counts 2 from one FooBar_Baz and one Speed.
            // Cy keeps his 2 after leaving and is marked as gone.
            Assert.Equal(new[] { "RESERVE | 0", "You | 0 upgrades · you", "Bob | 2 upgrades", "Cy | 2 upgrades · left the run" }, heads);

            // The setting is switched off at runtime, and after 0.4 s the player who left is no
            // longer shown.
            Plugin.CfgShowOffline.Value = false;
            Run("wait 0.4");
            Assert.False(Shows("left the run"));
        }

        [Fact]
        public void Players_page_four_at_a_time_and_rows_scroll()
        {
            // Eight extra players give four columns per page: You and P1–P3 first, then P4–P7.
            // Seven extra keys on You bring the row count to 20.
            var setup = Enumerable.Range(1, 8).Select(i => "player P" + i)
                .Concat(Enumerable.Range(1, 7).Select(i => "upgrade You Extra" + i + " 1")).ToArray();
            Open(setup);
            Assert.True(Shows("P3 |") && !Shows("P4 |"));
            Click(Where(">"));
            Assert.True(Shows("P4 |") && Shows("P7 |") && !Shows("P3 |"));

            Assert.True(Shows("rows 1-14 of 20"));
            // The window shows 14 rows. A large wheel-down stops at the last row (7-20), and one
            // step up moves back one row (6-19).
            Run("wheel -10");
            Assert.True(Shows("rows 7-20 of 20"));
            Run("wheel 1");
            Assert.True(Shows("rows 6-19 of 20"));
        }

        [Fact]
        public void Give_takes_from_the_reserve_first_then_creates()
        {
            Open("player Bob", "upgrade Bob Health 1");
            // The take puts Bob's one upgrade in the reserve. The next give takes it back, leaving
            // the reserve at 0, so the give after that must create a new one.
            Click(Cell("Health", "Bob", "-"));
            Click(Cell("Health", "Bob", "+"));
            Assert.True(Shows("Health: +1 to Bob (from the reserve)."));
            Assert.Equal(0, Upgrades.Reserve("playerUpgradeHealth"));
            Click(Cell("Health", "Bob", "+"));
            Assert.True(Shows("Health: +1 to Bob (new)."));
            // A shift-click gives five at once. Bob goes 1 → 0 → 1 → 2 → 7.
            Click(Cell("Health", "Bob", "+"), "leftShift");
            Assert.Equal(7, Value("Health", "Bob"));
        }

        [Fact]
        public void Give_is_off_without_a_source()
        {
            Config("[Rules]", "AllowCreateAndDestroy = false");
            Open("player Bob");
            // With creation off and an empty reserve, + has no source. The count stays 0, and no
            // undo entry is made.
            Click(Cell("Health", "Bob", "+"));
            Assert.Equal(0, Stored("Bob"));
            Assert.False(Upgrades.CanUndo);
        }

        [Fact]
        public void Take_moves_into_the_reserve_or_removes_when_it_is_off()
        {
            Open("player Bob", "upgrade Bob Health 3");
            // Bob goes 3 → 2 and the reserve 0 → 1.
            Click(Cell("Health", "Bob", "-"));
            Assert.Equal(2, Value("Health", "Bob"));
            Assert.Equal(1, Value("Health", "RESERVE"));
            Assert.True(Shows("Health: -1 from Bob, into the reserve."));

            Config("[Rules]", "UseReserve = false");
            // With the reserve off, the take removes the upgrade, and the reserve column is not
            // shown at all.
            Open("player Bob", "upgrade Bob Health 3");
            Click(Cell("Health", "Bob", "-"));
            Assert.Equal(2, Stored("Bob"));
            Assert.False(Shows("RESERVE"));
            Assert.True(Shows("Health: -1 from Bob (removed)."));
        }

        [Fact]
        public void Reserve_buttons_create_and_destroy()
        {
            Open();
            // A shift-click on the reserve's + creates five, and its - destroys one, leaving 4.
            Click(Cell("Health", "RESERVE", "+"), "leftShift");
            Assert.Equal(5, Value("Health", "RESERVE"));
            Click(Cell("Health", "RESERVE", "-"));
            Assert.Equal(4, Upgrades.Reserve("playerUpgradeHealth"));
            Assert.True(Shows("Health: -1 destroyed from the reserve."));
        }

        [Fact]
        public void Even_out_spreads_one_upgrade_over_the_online_players()
        {
            Open("upgrade You Health 4", "player Bob", "upgrade Bob Health 1", "player Cy");
            // The counts are You 4, Bob 1 and Cy 0, so 5 are spread over 3 online players. The
            // spare one goes to the earlier column, giving 2, 2, 1.
            Click(Cell("Health", "EVEN OUT", "="));
            Assert.Equal(new[] { 2, 2, 1 }, new[] { Stored("You"), Stored("Bob"), Stored("Cy") });
            Assert.True(Shows("Health: spread evenly (5 between 3 players)."));
        }

        [Fact]
        public void Undo_reverses_the_last_change_reserve_included()
        {
            Open("player Bob", "upgrade Bob Health 3");
            Click(Cell("Health", "Bob", "-"));
            // Ctrl+Z after the take brings Bob back to 3 and empties the reserve again, so undo
            // reverses both sides of a move.
            Run("hold leftCtrl", "press z", "release leftCtrl", "wait 0.1");
            Assert.Equal(3, Stored("Bob"));
            Assert.Equal(0, Upgrades.Reserve("playerUpgradeHealth"));

            // The reserve is empty, so this give creates a fourth upgrade. The UNDO button returns
            // Bob to 3. With both changes undone, a third undo has nothing left.
            Click(Cell("Health", "Bob", "+"));
            Click(Where("UNDO"));
            Assert.Equal(3, Stored("Bob"));
            Assert.True(Shows("Last change undone."));
            Run("hold leftCtrl", "press z", "release leftCtrl");
            Assert.True(Shows("Nothing to undo."));
        }

        [Fact]
        public void Changes_reach_present_and_absent_players()
        {
            Open("player Bob", "upgrade Bob Health 2", "player Cy", "upgrade Cy Health 1", "leave Cy");
            Assert.True(SemiFunc.IsMultiplayer());
            Click(Cell("Health", "Bob", "-"));
            Assert.Equal(1, Stored("Bob"));
            // The change to Bob, who is present, is logged with his save id.
            Assert.Contains("-1 Health -> " + Id("Bob"), Log);

            Click(Cell("Health", "Cy", "+"));
            Assert.Equal(2, Stored("Cy"));
            // Cy has left, and his saved count is set to 0 behind the table. Undoing the +1 then
            // leaves 0 rather than the recorded 1, and does not go below zero.
            StatsManager.instance.dictionaryOfDictionaries["playerUpgradeHealth"][Id("Cy")] = 0;
            Upgrades.Undo();
            Assert.Equal(0, Stored("Cy"));
        }

        [Fact]
        public void The_reserve_file_is_read_and_written()
        {
            var file = Path.Combine(Paths.ConfigPath, "SwapStation", "save1.reserve.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Only the first line is kept. Text without "=", a negative count, a blank key and a
            // count that is not a number are all dropped, so the total is 2.
            File.WriteAllLines(file, new[] { "playerUpgradeHealth=2", "junk", "playerUpgradeSpeed=-1", "=4", " =3", "playerUpgradeRange=x" });
            Open();
            Assert.Equal(2, Value("Health", "RESERVE"));
            Assert.Equal(2, Upgrades.ReserveTotal);
            Click(Cell("Health", "RESERVE", "+"));
            // After one create, the file is written out again with only the valid entry, now 3.
            Assert.Equal(new[] { "playerUpgradeHealth=3" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MenuScale_sizes_the_table()
        {
            Open();
            // The gap between the CLOSE and X buttons is used as a measure of size. It must grow
            // by the MenuScale factor, checked to two decimal places.
            var small = Where("CLOSE").x - Where("X").x;
            Config("[Controls]", "MenuScale = 1.5");
            Open();
            Assert.Equal(small * 1.5f, Where("CLOSE").x - Where("X").x, 2);
        }

        [Fact]
        public void A_client_sees_plain_numbers_and_cannot_undo()
        {
            Open("player Bob", "upgrade Bob Health 3");
            Click(Cell("Health", "Bob", "-"));
            // The host takes one from Bob, then the test switches to a client, which opens a
            // read-only view showing Bob's new value.
            Run("press escape", "client", "wait 0.5", "press e", "wait 0.3");
            Assert.True(Shows("READ ONLY"));
            Assert.Equal(2, Value("Health", "Bob"));
            // The client gets no action buttons and no reserve column.
            Assert.DoesNotContain(Texts, t => t is "+" or "-" or "=" or "UNDO" || t.StartsWith("RESERVE"));
            Run("hold leftCtrl", "press z", "release leftCtrl", "wait 0.1");
            Assert.Equal(2, Stored("Bob"));
            // Ctrl+Z on the client changes nothing. The host's undo entry is still there, so only
            // the client's lack of rights stops the undo.
            Assert.True(Upgrades.CanUndo);
        }
    }
}
