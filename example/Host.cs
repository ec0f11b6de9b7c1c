/*
 * Does what the loader and the game do for the plug-in: adds Plugin to a kept object, makes the
 * game's managers, loads the truck lobby with you as the first player, and turns each typed
 * command into frames, players, levels and input. The tests drive this same class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SwapStation.Example
{
    /// <summary>
    /// Holds no state of its own: every command acts on the static managers, the run and the input
    /// devices, so a second Host starts from the same fresh world as the first.
    /// </summary>
    internal class Host
    {
        internal const string You = "You";
        const float Frame = 1f / 60f;

        internal Host()
        {
            // Reset destroys even objects kept by DontDestroyOnLoad and lets go of every key, so
            // nothing from an earlier Host lingers before the plug-in object is made.
            Engine.Reset();
            var loader = new GameObject("BepInEx_Manager");
            // Kept across loads, so the later lobby and level commands, which go through
            // Engine.LoadScene, leave the plug-in alive.
            UnityEngine.Object.DontDestroyOnLoad(loader);
            loader.AddComponent<Plugin>();
            RunManager.Start();
            RunManager.Load(true);
            // Joining first makes You the PlayerAvatar.instance that Look moves, with the id
            // ending 0001.
            RunManager.Join(You);
        }

        /// <summary>Runs one command line and prints what it changes.</summary>
        internal void Run(string line)
        {
            // Blank or all-space lines give no tokens and are ignored; a command with too few
            // words throws, and Program's loop prints that as an error.
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            switch (a[0])
            {
                case "player": Say(a[1] + " joined (" + RunManager.Join(a[1]).steamID + ")"); break;
                // The frame lets the pending Destroy of the avatar run, so the player is gone
                // before the message is printed.
                case "leave": RunManager.Leave(a[1]); Wait(Frame); Say(a[1] + " left the run"); break;
                // Takes a name, a stat key and a count, and sets the count rather than adding to
                // it.
                case "upgrade": Upgrade(a[1], a[2], int.Parse(a[3])); break;
                case "client": RunManager.Client = true; Say("This machine is now a client."); break;
                case "lobby": RunManager.Load(true); Say("Truck lobby loaded."); break;
                case "level": RunManager.Load(false); Say("Level loaded."); break;
                case "wait": Wait(float.Parse(a[1], CultureInfo.InvariantCulture)); break;
                case "look": Look(); break;
                case "press":
                    // Every listed key goes down together for one frame and comes up together in
                    // the next, so the press and the release land in separate frames.
                    foreach (var k in a.Skip(1)) Keyboard.current[k].isPressed = true;
                    Wait(Frame);
                    foreach (var k in a.Skip(1)) Keyboard.current[k].isPressed = false;
                    Wait(Frame);
                    break;
                // Runs no frame, so a held or released key shows only after a later wait, press,
                // click or wheel.
                case "hold": Keyboard.current[a[1]].isPressed = true; Say("Holding " + a[1]); break;
                case "release": Keyboard.current[a[1]].isPressed = false; Say("Released " + a[1]); break;
                case "click": Click(new Vector2(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture))); break;
                case "wheel":
                    // Runs one frame per notch, 120 each, up for a positive count and down for a
                    // negative one: wheel -3 gives three frames of (0, -120); wheel 0 runs none.
                    for (int i = 0; i < Math.Abs(int.Parse(a[1])); i++)
                    {
                        Mouse.current.scroll.value = new Vector2(0f, 120f * Math.Sign(int.Parse(a[1])));
                        Wait(Frame);
                    }
                    break;
                case "screen": Screen(); break;
                default: Say("Unknown command: " + a[0]); break;
            }
        }

        static void Say(string s) => Console.WriteLine(s);

        /// <summary>Runs frames at 60 a second.</summary>
        static void Wait(float seconds)
        {
            // The frame count is seconds times 60, rounded, and at least one: wait 0.5 runs 30
            // frames, while wait 0 or 0.001 still runs 1.
            for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds * 60f)); i++) Engine.RunFrame(Frame);
        }

        static void Upgrade(string name, string key, int n)
        {
            // Searches the save's name table, so a player who has left can still be given a count;
            // if two share a name, the first match wins, and no match leaves a null id.
            var id = StatsManager.instance.playerNames.FirstOrDefault(kv => kv.Value == name).Key;
            if (id == null) { Say("No player named " + name); return; }
            var stats = StatsManager.instance.dictionaryOfDictionaries;
            // Makes the stat's table when it is missing, so any key is accepted.
            if (!stats.TryGetValue(Upgrades.Prefix + key, out var d)) stats[Upgrades.Prefix + key] = d = new Dictionary<string, int>();
            d[id] = n;
            Say(name + " " + key + " = " + n);
        }

        /// <summary>Stands you 1.5 m in front of the terminal and aims the camera at it.</summary>
        static void Look()
        {
            var t = Terminal.Current;
            if (!t) { Say("No terminal yet."); return; }
            // With the terminal at the origin facing +z, you stand at (0, 0, 1.5), the eye is at
            // (0, 1.5, 1.5) and the camera looks along (0, -0.4, -1.5).
            var stand = t.transform.position + t.transform.forward * 1.5f;
            PlayerAvatar.instance.transform.position = stand;
            var cam = GameDirector.instance.MainCamera.transform;
            var eye = stand + Vector3.up * 1.5f;
            cam.SetPositionAndRotation(eye, Quaternion.LookRotation(t.transform.position + Vector3.up * 1.1f - eye));
            Wait(Frame);
            Say("Looking at the terminal from " + cam.position);
        }

        /// <summary>A left click at that screen point: one frame down, then one frame up.</summary>
        internal static void Click(Vector2 point)
        {
            var m = Mouse.current;
            // The position is set before the button goes down, in the same frame.
            m.position.value = point;
            m.leftButton.isPressed = true;
            Wait(Frame);
            m.leftButton.isPressed = false;
            Wait(Frame);
        }

        /// <summary>Each visible text on an overlay canvas, in order, with its centre on the screen.</summary>
        internal static List<(string Text, Vector2 Centre, Color Color)> Texts()
        {
            var list = new List<(string, Vector2, Color)>();
            // Canvases come in the order FindObjectsOfType returns them, and each is walked depth
            // first.
            foreach (var c in UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.renderMode == RenderMode.ScreenSpaceOverlay))
                Walk(c.transform, list);
            return list;
        }

        static void Walk(Transform t, List<(string, Vector2, Color)> list)
        {
            // An inactive object hides its whole subtree, so its children are skipped too.
            if (!t.gameObject.activeInHierarchy) return;
            var text = t.GetComponent<TMP_Text>();
            if (text && text.text.Length > 0 && t is RectTransform rt)
            {
                var (min, size, scale) = rt.ScreenRect();
                // The centre is min plus half of size times scale: min (100, 50), size (200, 40)
                // and scale 1 give (200, 70).
                list.Add((Plain(text.text), min + size * (scale / 2f), text.color));
            }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), list);
        }

        /// <summary>
        /// Removes every &lt;...&gt; tag and shows line breaks as " | ":
        /// "&lt;b&gt;Hi&lt;/b&gt;\nYou" becomes "Hi | You".
        /// </summary>
        static string Plain(string s) => Regex.Replace(s, "<[^>]+>", "").Replace("\n", " | ");

        static void Screen()
        {
            foreach (var (text, c, col) in Texts())
                Say(string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0}) #{2:X2}{3:X2}{4:X2}  {5}", c.x, c.y,
                    (int)(col.r * 255), (int)(col.g * 255), (int)(col.b * 255), text));
            if (Terminal.Current)
                Say("Terminal screen: " + string.Join(" / ", Terminal.Current.GetComponentsInChildren<TMP_Text>().Select(t => Plain(t.text))));
            // unlockTimer counts down every frame, so a positive value means Unlock was called
            // within its time.
            if (CursorManager.instance.unlockTimer > 0f) Say("Cursor free; movement and aiming off.");
        }
    }
}
