/*
 * Adds a host-only upgrade-swap terminal to the truck between levels, and opens its menu from that
 * terminal or an optional key. Awake reads the config, applies the input patches and creates one
 * hidden Station object that lasts across scene loads. Each frame Station notices level changes
 * and resets. While the lobby is ready, it places the terminal after a short delay and shows a
 * prompt when the player aims at it. The input it reads then opens StationUI. While
 * StationUI.Blocking is set, the three InputManager prefixes make the game's key queries return
 * false, so menu clicks do not also shoot, grab or reload.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace SwapStation
{
    // ------------------------------------------------------------------
    // An extra terminal in the truck between levels. In the lobby it lets
    // the host move upgrades between players.
    // ------------------------------------------------------------------
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID  = "Norletia.SwapStation";
        public const string NAME  = "Swap Station";
        public const string VERSION = "1.0.0";

        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> CfgUseReserve, CfgAllowCreate, CfgShowOffline;
        internal static ConfigEntry<KeyCode> CfgOpenKey;
        internal static ConfigEntry<float> CfgNudgeSide, CfgNudgeForward, CfgTurn;
        internal static ConfigEntry<float> CfgUiScale;
        internal static ConfigEntry<string> CfgLanguage;

        void Awake()
        {
            // Log is set before anything else so the rest of the code can write through
            // Plugin.Log.
            Log = Logger;
            CfgUseReserve = Config.Bind("Rules", "UseReserve", true,
                "Upgrades taken from a player go to a reserve. The host hands them out again from there before creating new ones.");
            CfgAllowCreate = Config.Bind("Rules", "AllowCreateAndDestroy", true,
                "The host may create upgrades from nothing and destroy them for good. Off = upgrades can only be moved between players (through the reserve).");
            CfgShowOffline = Config.Bind("Rules", "ShowOfflinePlayers", true,
                "Also list players who left the run but still own upgrades in this save, so their upgrades can be handed to someone else.");
            CfgOpenKey = Config.Bind("Controls", "OpenKey", KeyCode.None,
                "Optional key that opens the station from anywhere in the truck (between the shop and the next level). None = only at the terminal.");
            // The AcceptableValueRange makes BepInEx hold this value between 0.7 and 1.5, and the
            // terminal offsets below are held to their own ranges the same way.
            CfgUiScale = Config.Bind("Controls", "MenuScale", 1.0f,
                new ConfigDescription("Size of the station menu.", new AcceptableValueRange<float>(0.7f, 1.5f)));
            CfgNudgeSide = Config.Bind("Terminal", "NudgeSide", 0f,
                new ConfigDescription("Moves the terminal along the wall it stands against (metres).", new AcceptableValueRange<float>(-3f, 3f)));
            CfgNudgeForward = Config.Bind("Terminal", "NudgeForward", 0f,
                new ConfigDescription("Moves the terminal away from the wall (metres).", new AcceptableValueRange<float>(-1f, 2f)));
            CfgTurn = Config.Bind("Terminal", "Turn", 0f,
                new ConfigDescription("Extra rotation of the terminal (degrees).", new AcceptableValueRange<float>(-180f, 180f)));
            CfgLanguage = Config.Bind("Language", "Language", "auto",
                "auto, en or fr. auto follows your system language.");

            // PatchAll finds every HarmonyPatch class in this assembly, which here means the three
            // InputManager prefixes.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);

            var go = new GameObject("SwapStation");
            // The object is hidden and kept through scene loads, so Station.Update keeps running
            // from level to level and is never destroyed by a scene change.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<Station>();
            Log.LogInfo(NAME + " " + VERSION + " loaded");
        }

        internal static bool French
        {
            get
            {
                // A null setting counts as "auto", and case and spaces are ignored, so " FR-ca "
                // becomes "fr-ca".
                var l = (CfgLanguage.Value ?? "auto").Trim().ToLowerInvariant();
                // Any value starting with "fr" forces French and any starting with "en" forces
                // English. Anything else, "auto" included, follows the system language.
                return l.StartsWith("fr") || (!l.StartsWith("en") && Application.systemLanguage == SystemLanguage.French);
            }
        }

        /// <summary>
        /// The language is read on every call, so a changed setting shows the next time a text is
        /// built.
        /// </summary>
        internal static string T(string en, string fr) { return French ? fr : en; }
    }

    // ------------------------------------------------------------------
    // While the menu is open the player must not fire his gun, grab things or
    // reload, so the game's key queries report nothing.
    // ------------------------------------------------------------------
    [HarmonyPatch(typeof(InputManager), "KeyDown")]
    internal static class BlockKeyDown
    {
        /// <summary>
        /// Returning false skips InputManager.KeyDown and hands the game the false set here.
        /// Returning true lets the real method run as usual.
        /// </summary>
        static bool Prefix(ref bool __result)
        {
            if (!StationUI.Blocking) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(InputManager), "KeyHold")]
    internal static class BlockKeyHold
    {
        static bool Prefix(ref bool __result)
        {
            if (!StationUI.Blocking) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(InputManager), "KeyUp")]
    internal static class BlockKeyUp
    {
        static bool Prefix(ref bool __result)
        {
            if (!StationUI.Blocking) return true;
            __result = false;
            return false;
        }
    }

    // ------------------------------------------------------------------
    // Finds / owns / places the terminal.
    // ------------------------------------------------------------------
    internal class Station : MonoBehaviour
    {
        /// <summary>
        /// A change in the LevelGenerator.Instance reference is the only sign of a new level or
        /// shop.
        /// </summary>
        LevelGenerator lastLevel;
        /// <summary>
        /// Counts only frames in which the station is active, since Update returns before adding
        /// time otherwise.
        /// </summary>
        float lobbyTime;
        bool placed;
        TMP_FontAsset font;
        Material fontMat;
        /// <summary>
        /// Zero means not built yet. The layer mask is built once, on the first call to Looking.
        /// </summary>
        int mask;

        void Update()
        {
            var lvl = LevelGenerator.Instance;
            if (lvl != lastLevel)                     // a new level / shop in this save
            {
                lastLevel = lvl;
                placed = false;
                lobbyTime = 0f;
                // The old terminal, undo history and open menu belong to the previous level, so
                // they are all cleared before the new one is used.
                if (Terminal.Current) Destroy(Terminal.Current.gameObject);
                Upgrades.ClearUndo();
                if (StationUI.IsOpen) StationUI.Instance.Close();
            }

            bool active = SemiFunc.RunIsLobby() && lvl && lvl.Generated && PlayerAvatar.instance && Upgrades.Ready;
            if (!active)
            {
                // Outside the ready lobby the prompt is hidden but the menu is left as it is.
                if (StationUI.Instance) StationUI.Instance.Prompt(null);
                return;
            }

            lobbyTime += Time.deltaTime;
            // If no font can be found or StationUI.Ensure fails, the frame is skipped and both are
            // tried again on the next frame.
            if (!EnsureFont() || !StationUI.Ensure(font, fontMat)) return;
            // placed is set before Place runs, so if FindSpot fails the terminal is not tried
            // again until the level changes.
            if (!placed && lobbyTime > 1.5f) { placed = true; Place(); }

            if (StationUI.IsOpen) return;

            // The station only reacts when no menu of its own or the game's is open, chat is
            // closed and the player is not disabled.
            bool free = !StationUI.Blocking
                        && (!ChatManager.instance || !ChatManager.instance.chatActive)
                        && (!MenuManager.instance || !MenuManager.instance.currentMenuPage)
                        && !PlayerAvatar.instance.isDisabled;
            bool look = free && Looking();
            bool host = SemiFunc.IsMasterClientOrSingleplayer();
            string keyName = InteractKeyName();
            // When look is false the prompt gets null, which hides it. The key name comes from the
            // current Interact binding.
            StationUI.Instance.Prompt(look
                ? "<color=#FF9A1F>[" + keyName + "]</color>  SWAP STATION\n<size=15><color=#AEB4BE>"
                  + (host ? Plugin.T("Reassign the team's upgrades", "Réaffecter les améliorations de l'équipe")
                          : Plugin.T("View the team's upgrades (host only can change them)", "Voir les améliorations (seul l'hôte peut modifier)"))
                  + "</color></size>"
                : null);

            if (!free) return;
            // Interact, Grab or the E fallback work only while aiming at the terminal. The
            // configured open key works anywhere the station is active.
            bool use = (look && (SemiFunc.InputDown(InputKey.Interact) || SemiFunc.InputDown(InputKey.Grab) || FallbackInteract()))
                       || OpenKeyDown();
            if (use) { StationUI.Instance.Prompt(null); StationUI.Instance.Open(); }
        }

        void Place()
        {
            if (Terminal.Current) return;
            Vector3 pos; Quaternion rot; string where;
            if (!Terminal.FindSpot(out pos, out rot, out where))
            {
                Plugin.Log.LogWarning("No spot found for the terminal.");
                return;
            }
            // The nudges use the terminal's own axes. With rot facing +Z, NudgeSide 1 moves it one
            // metre along +X, and NudgeForward moves it along +Z, away from the wall.
            pos = pos + rot * Vector3.right * Plugin.CfgNudgeSide.Value
                      + rot * Vector3.forward * Plugin.CfgNudgeForward.Value;
            // Turn is applied after the nudge, so it spins the terminal in place without changing
            // where it was moved to.
            rot = rot * Quaternion.Euler(0f, Plugin.CfgTurn.Value, 0f);

            // Only the host loads the reserve, and it does so before the terminal is built.
            if (SemiFunc.IsMasterClientOrSingleplayer()) Upgrades.LoadReserve();
            Terminal.Build(pos, rot, font, null);
            Plugin.Log.LogInfo(string.Format("Terminal placed at {0} facing {1} ({2})", pos, rot * Vector3.forward, where));
        }

        bool EnsureFont()
        {
            if (font) return true;
            // The font is taken from the energy or health HUD text so the terminal matches the
            // game's look. The TMP default font is used only when neither has one.
            TMP_Text t = EnergyUI.instance && EnergyUI.instance.Text ? EnergyUI.instance.Text
                       : HealthUI.instance ? HealthUI.instance.Text : null;
            if (t && t.font) { font = t.font; fontMat = t.fontSharedMaterial; return true; }
            font = TMP_Settings.defaultFontAsset;
            // fontMat stays null on this path. If TMP has no default font either, this returns
            // false and Update tries again next frame.
            return font;
        }

        // -- which keys open the menu --
        // The Interact binding is read as an Input System path; when the game
        // gives none, E is used.
        static bool legacyInputBroken;
        static string keyPath;                       // path keyControl was cached for
        static ButtonControl keyControl;

        static string InteractPath()
        {
            string s = null;
            try { if (InputManager.instance) s = InputManager.instance.GetKeyString(InputKey.Interact); } catch { }
            // A missing instance, an exception or an empty string all give "<Keyboard>/e".
            return string.IsNullOrEmpty(s) ? "<Keyboard>/e" : s;
        }

        internal static string InteractKeyName()
        {
            string p = InteractPath();
            try
            {
                string s = InputControlPath.ToHumanReadableString(p,
                    InputControlPath.HumanReadableStringOptions.OmitDevice);
                if (!string.IsNullOrEmpty(s)) return s.ToUpperInvariant();
            }
            catch { }
            int n = p.LastIndexOf('/');
            // If there is no readable name, the text after the last slash is used, so
            // "<Keyboard>/leftShift" becomes "LEFTSHIFT".
            return (n < 0 ? p : p.Substring(n + 1)).ToUpperInvariant();
        }

        internal static bool CloseKeyPressed()
        {
            string p = InteractPath();
            // The control is looked up again only when the binding path changes. If the lookup
            // fails or the control is not a button, keyControl is null and this returns false.
            if (p != keyPath)
            {
                keyPath = p;
                try { keyControl = InputSystem.FindControl(p) as ButtonControl; }
                catch { keyControl = null; }
            }
            return keyControl != null && keyControl.wasPressedThisFrame;
        }

        static bool FallbackInteract()
        {
            // Only when the game could not name the binding.
            string s = null;
            try { if (InputManager.instance) s = InputManager.instance.GetKeyString(InputKey.Interact); } catch { }
            // This uses the same empty-binding check as InteractPath, so E works only in the case
            // where InteractPath would also use E.
            return string.IsNullOrEmpty(s) && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame;
        }

        static bool OpenKeyDown()
        {
            var k = Plugin.CfgOpenKey.Value;
            if (k == KeyCode.None || legacyInputBroken) return false;
            // Input.GetKeyDown throws when the project is set to use only the Input System. The
            // first throw turns this key off for good.
            try { return Input.GetKeyDown(k); }   // legacy input
            catch (Exception) { legacyInputBroken = true; Plugin.Log.LogWarning("OpenKey unavailable (legacy input disabled)."); return false; }
        }

        bool Looking()
        {
            Terminal t = Terminal.Current;
            Camera cam = GameDirector.instance && GameDirector.instance.MainCamera ? GameDirector.instance.MainCamera : Camera.main;
            if (!t || !cam) return false;
            Vector3 eye = cam.transform.position, fwd = cam.transform.forward;
            Vector3 aim = t.transform.position + Vector3.up * 1.1f;
            // The aim point is 1.1 m above the terminal's base. Beyond 3.2 m from the eye, nothing
            // counts as looking at it.
            if ((aim - eye).sqrMagnitude > 3.2f * 3.2f) return false;
            if (mask == 0) mask = LayerMask.GetMask("Default", "PhysGrabObject", "PhysGrabObjectCart", "PhysGrabObjectHinge", "StaticGrabObject");
            RaycastHit hit;
            // If the ray hits anything within 2.6 m, it counts only when the hit collider is part
            // of the terminal, so walls and props in between block it.
            if (Physics.Raycast(eye, fwd, out hit, 2.6f, mask, QueryTriggerInteraction.Ignore))
                return hit.collider && hit.collider.transform.IsChildOf(t.transform);
            // When the ray hits nothing, aiming within 18 degrees of the aim point is enough.
            return Vector3.Angle(fwd, aim - eye) < 18f;
        }
    }
}
