/*
 * Reads and changes each player's upgrade counts held in the game's stat dictionaries, and keeps a
 * per-save reserve of upgrades in a small text file. Keys() and People() build the upgrade and
 * player lists a caller shows, and Count() reads one value. Run() applies a batch of Ops, where a
 * null Id means the reserve and any other Id means a player. Each batch is pushed on an undo stack
 * that Undo() replays in reverse with negated deltas. LoadReserve() must run before reserve
 * changes are saved, because SaveReserve() writes nothing until a file has been chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace SwapStation
{
    static class Upgrades
    {
        /// <summary>
        /// Only stat keys that start with this are treated as upgrades, and the rest of the key is
        /// the stat name passed to the upgrade command and written to the log.
        /// </summary>
        internal const string Prefix = "playerUpgrade";

        // display order of the known upgrades
        static readonly string[] Order =
        {
            "Health", "Stamina", "Speed", "Strength", "Range", "Throw", "ExtraJump", "Launch",
            "TumbleWings", "TumbleClimb", "CrouchRest",
            "MapPlayerCount", "DeathHeadBattery",
        };

        /// <summary>
        /// Known stat names get fixed English or French text. Any other name is spaced out: an
        /// underscore becomes a space, and a capital that follows a non-capital, non-underscore
        /// character gets a space before it. For example, "FooBar_Baz" becomes "Foo Bar Baz", while
        /// "HPMax" stays "HPMax".
        /// </summary>
        internal static string Label(string key)
        {
            string k = key.StartsWith(Prefix) ? key.Substring(Prefix.Length) : key;
            switch (k)
            {
                case "Health": return Plugin.T("Health", "Santé");
                case "Stamina": return Plugin.T("Stamina", "Endurance");
                case "Speed": return Plugin.T("Sprint speed", "Vitesse de sprint");
                case "Strength": return Plugin.T("Grab strength", "Force de saisie");
                case "Range": return Plugin.T("Grab range", "Portée de saisie");
                case "Throw": return Plugin.T("Throw strength", "Force de lancer");
                case "ExtraJump": return Plugin.T("Extra jump", "Saut supplémentaire");
                case "Launch": return Plugin.T("Tumble launch", "Propulsion en roulade");
                case "TumbleWings": return Plugin.T("Tumble wings", "Ailes de roulade");
                case "TumbleClimb": return Plugin.T("Tumble climb", "Escalade en roulade");
                case "CrouchRest": return Plugin.T("Crouch rest", "Repos accroupi");
                case "MapPlayerCount": return Plugin.T("Map player count", "Joueurs sur la carte");
                case "DeathHeadBattery": return Plugin.T("Death head battery", "Batterie tête de mort");
            }
            var sb = new StringBuilder();
            for (int i = 0; i < k.Length; i++)
            {
                char c = k[i];
                if (c == '_') { sb.Append(' '); continue; }
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(k[i - 1]) && k[i - 1] != '_') sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Until the stats manager, its dictionaries and the network manager exist, the methods
        /// below return empty lists or zero, or do nothing.
        /// </summary>
        internal static bool Ready => StatsManager.instance && StatsManager.instance.dictionaryOfDictionaries != null && PunManager.instance;

        // every playerUpgrade* key the game knows about, ours ordered first
        internal static List<string> Keys()
        {
            var list = new List<string>();
            if (!Ready) return list;
            // A key equal to the prefix alone names no stat, so it is skipped.
            var all = StatsManager.instance.dictionaryOfDictionaries.Keys.Where(k => k.StartsWith(Prefix) && k.Length > Prefix.Length).ToList();
            // Known upgrades come first in Order's sequence, then every other key sorted by its
            // label; the Contains check keeps each key only once.
            foreach (var o in Order) if (all.Contains(Prefix + o)) list.Add(Prefix + o);
            foreach (var k in all.OrderBy(Label)) if (!list.Contains(k)) list.Add(k);
            return list;
        }

        internal static int Count(string key, string id)
        {
            if (!Ready || id == null) return 0;
            // A missing dictionary, a missing player entry or a null id all read as zero.
            return StatsManager.instance.dictionaryOfDictionaries.TryGetValue(key, out var d) && d != null && d.TryGetValue(id, out var v) ? v : 0;
        }

        internal static int Total(string id, List<string> keys) { int t = 0; foreach (var k in keys) t += Count(k, id); return t; }

        /// <summary>
        /// Present players come first, deduplicated by id, with the local player moved to the
        /// front. If the option is on, absent ids that hold at least one of the given upgrades are
        /// added after them, sorted by id and named from the saved names, or "?" when no name is
        /// saved.
        /// </summary>
        internal static List<Person> People(List<string> keys)
        {
            var list = new List<Person>();
            if (!Ready) return list;
            var me = SemiFunc.PlayerAvatarLocal();
            foreach (var av in SemiFunc.PlayerGetAll())
            {
                if (!av || string.IsNullOrEmpty(av.steamID) || list.Any(p => p.Id == av.steamID)) continue;
                var name = SemiFunc.PlayerGetName(av);
                list.Add(new Person { Id = av.steamID, Name = string.IsNullOrEmpty(name) ? "?" : name, Online = true, Local = av == me });
            }
            // Sorting true before false puts the local player first; List.Sort is not stable, so
            // the other players may change order.
            list.Sort((a, b) => b.Local.CompareTo(a.Local));

            if (Plugin.CfgShowOffline.Value)
            {
                // A set keeps an absent player who holds several upgrades from being listed more
                // than once.
                var ids = new HashSet<string>();
                foreach (var key in keys)
                    if (StatsManager.instance.dictionaryOfDictionaries.TryGetValue(key, out var d) && d != null)
                        foreach (var kv in d)
                            if (kv.Value > 0 && !string.IsNullOrEmpty(kv.Key) && list.All(p => p.Id != kv.Key)) ids.Add(kv.Key);
                foreach (var id in ids.OrderBy(i => i))
                {
                    var name = StatsManager.instance.playerNames != null && StatsManager.instance.playerNames.TryGetValue(id, out var n) && !string.IsNullOrEmpty(n) ? n : "?";
                    list.Add(new Person { Id = id, Name = name, Online = false });
                }
            }
            return list;
        }

        /// <summary>
        /// Only the master client or a single-player game changes counts. A present player's change
        /// goes through the game's upgrade command, which is sent to all clients in multiplayer and
        /// called directly otherwise. An absent player's stored value is set directly and never
        /// drops below zero, so a count of 1 with delta -3 becomes 0.
        /// </summary>
        internal static void ApplyPlayer(string id, string key, int delta)
        {
            if (delta == 0 || !Ready || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            string stat = key.Substring(Prefix.Length);
            var pun = PunManager.instance;
            if (SemiFunc.PlayerAvatarGetFromSteamID(id))
            {
                // online
                if (SemiFunc.IsMultiplayer()) pun.photonView.RPC(nameof(PunManager.TesterUpgradeCommandRPC), RpcTarget.All, id, stat, delta);
                else pun.TesterUpgradeCommandRPC(id, stat, delta);
            }
            else
            {
                // offline
                pun.UpdateStat(key, id, Mathf.Max(0, Count(key, id) + delta));
            }
            Plugin.Log.LogInfo($"{(delta > 0 ? "+" : "")}{delta} {stat} -> {id}");
        }

        // reserve per save file
        static readonly Dictionary<string, int> reserve = new Dictionary<string, int>();
        /// <summary>
        /// Each entry is one Run batch; at most 60 are kept, and the oldest is dropped first.
        /// </summary>
        static readonly List<List<Op>> undo = new List<List<Op>>();

        internal static int Reserve(string key) => reserve.TryGetValue(key, out var v) ? v : 0;
        internal static int ReserveTotal => reserve.Values.Sum();
        internal static void ReserveAdd(string key, int delta)
        {
            int v = Mathf.Max(0, Reserve(key) + delta);
            if (v == 0) reserve.Remove(key); else reserve[key] = v;
            SaveReserve();
        }

        static string reserveFile;
        /// <summary>
        /// Builds one file per save name in a SwapStation folder under the config path, replacing
        /// characters that are not allowed in file names with underscores. Without a save, the name
        /// "no-save" is used.
        /// </summary>
        static string FileFor()
        {
            string s = StatsManager.instance ? StatsManager.instance.saveFileCurrent : null;
            if (string.IsNullOrEmpty(s)) s = "no-save";
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return Path.Combine(Paths.ConfigPath, "SwapStation", s + ".reserve.txt");
        }

        internal static void LoadReserve()
        {
            string f = FileFor();
            // Reloads only when the save's file differs from the last one loaded, so frequent
            // calls cost little. Switching saves clears the reserve even if the new file is
            // missing or unreadable.
            if (f == reserveFile) return;
            reserveFile = f;
            reserve.Clear();
            try
            {
                if (!File.Exists(f)) return;
                foreach (var line in File.ReadAllLines(f))
                {
                    // The last '=' splits key from count. Lines with no '=', an empty or blank
                    // key, or a count that is not a positive number are skipped.
                    int i = line.LastIndexOf('=');
                    if (i < 0 || string.IsNullOrWhiteSpace(line.Substring(0, i))) continue;
                    if (int.TryParse(line.Substring(i + 1).Trim(), out int v) && v > 0) reserve[line.Substring(0, i).Trim()] = v;
                }
                Plugin.Log.LogInfo($"Reserve loaded: {ReserveTotal} upgrade(s) ({Path.GetFileName(f)})");
            }
            catch (Exception e) { Plugin.Log.LogWarning("Reserve not loaded: " + e.Message); }
        }

        static void SaveReserve()
        {
            // Nothing is written before LoadReserve has chosen a file.
            if (reserveFile == null) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(reserveFile));
                // The whole file is rewritten on every change.
                File.WriteAllLines(reserveFile, reserve.Where(kv => kv.Value > 0).Select(kv => kv.Key + "=" + kv.Value).ToArray());
            }
            catch (Exception e) { Plugin.Log.LogWarning("Reserve not saved: " + e.Message); }
        }

        // undo one apply: the exact reverse, reserve and players
        internal static bool CanUndo => undo.Count > 0;
        internal static void ClearUndo() => undo.Clear();

        /// <summary>
        /// Ops run in list order, and the list object itself is stored, so changing it later
        /// changes what Undo reverses.
        /// </summary>
        internal static void Run(List<Op> ops)
        {
            if (ops == null || ops.Count == 0) return;
            foreach (var o in ops) Do(o.Id, o.Key, o.Delta);
            undo.Add(ops);
            if (undo.Count > 60) undo.RemoveAt(0);
        }

        internal static void Undo()
        {
            if (undo.Count == 0) return;
            var ops = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            // Reversing the order and negating each delta undoes a move. For example, [reserve -1
            // Health, player +1 Health] is undone as player -1, then reserve +1.
            for (int i = ops.Count - 1; i >= 0; i--) Do(ops[i].Id, ops[i].Key, -ops[i].Delta);
        }

        static void Do(string id, string key, int delta)
        {
            if (id == null) ReserveAdd(key, delta);
            else ApplyPlayer(id, key, delta);
        }

        internal struct Op { public string Id; public string Key; public int Delta; }
    }
}
