/*
 * Job 2 (the terminal's place in the truck) and job 3 (its screen).
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace SwapStation.Tests
{
    public class TerminalTests : HostTest
    {
        /// <summary>
        /// Height is dropped so that distances compare floor positions only.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        [Fact]
        public void The_terminal_stands_against_a_wall_facing_into_the_truck()
        {
            Start("wait 2");
            var t = Terminal.Current.transform;
            Assert.Contains("Terminal placed at " + t.position, Log);
            // The log must report three spawns and a wall spot chosen by score.
            Assert.Contains("(3 spawns, wall spot (score", Log);
            Assert.Equal(0f, t.position.y, 3);
            // A ray cast backwards from 1 unit up, reaching 0.6 units on Unity's Default layer
            // (mask 1), must hit an object named Wall. This shows the terminal's back is against a
            // wall.
            Assert.True(Physics.Raycast(t.position + Vector3.up, -t.forward, out var wall, 0.6f, 1, QueryTriggerInteraction.Ignore));
            Assert.Equal("Wall", wall.collider.gameObject.name);
            // The forward direction must point toward the world origin, that is, into the truck.
            Assert.True(Vector3.Dot(t.forward, Vector3.zero - t.position) > 0f);
            // The terminal must keep at least 0.75 units on the floor from every spawn point and
            // 1.6 from the truck screen.
            Assert.All(Object.FindObjectsOfType<SpawnPoint>(), s => Assert.True(Vector3.Distance(Flat(s.transform.position), Flat(t.position)) >= 0.75f));
            Assert.True(Vector3.Distance(Flat(TruckScreenText.instance.transform.position), Flat(t.position)) >= 1.6f);

            var before = t.position;
            Config("[Terminal]", "NudgeSide = 1");
            Start("wait 2");
            var moved = Terminal.Current.transform;
            Assert.Equal(1f, Vector3.Distance(before, moved.position), 3);
            // NudgeSide = 1 moves the terminal exactly one unit, all of it sideways, with no part
            // along its facing.
            Assert.Equal(0f, Vector3.Dot(moved.position - before, moved.forward), 3);
        }

        [Fact]
        public void Without_walls_the_terminal_stands_out_from_the_centre()
        {
            Start();
            // With every wall collider gone, no wall spot can be scored. The terminal then stands
            // 1.6 units from (0, 0, -1).
            foreach (var w in Object.FindObjectsOfType<BoxCollider>().Where(c => c.gameObject.name == "Wall")) Object.DestroyImmediate(w.gameObject);
            Run("wait 2");
            Assert.Contains("(3 spawns, fallback)", Log);
            Assert.Equal(1.6f, Vector3.Distance(Terminal.Current.transform.position, new Vector3(0f, 0f, -1f)), 3);
        }

        /// <summary>
        /// Joins the texts of all the terminal's child text objects, in child order, with " / "
        /// between them.
        /// </summary>
        static string Screen => string.Join(" / ", Terminal.Current.GetComponentsInChildren<TMP_Text>().Select(t => t.text));

        [Fact]
        public void The_screen_shows_the_host_or_the_viewer_wording()
        {
            Start("wait 2");
            Assert.Equal("SWAP STATION / Reserve: 0 upgrades / [E]  OPEN", Screen);
            // The host's screen shows the reserve count and OPEN, and a client's shows a subtitle
            // and VIEW.
            Start("client", "wait 2");
            Assert.Equal("SWAP STATION / Upgrade reassignment / [E]  VIEW", Screen);
        }
    }
}
