/*
 * Draws and runs the upgrade table as a screen-space overlay that is built once in code and then
 * reused. Ensure creates the single persistent instance and its frame. Open sets the host or
 * read-only texts and draws the table. While the screen is open, Update handles keys, the wheel
 * and its own hover-and-click test each frame, and redraws every 0.3 s, or at once when signature
 * is cleared. Rebuild skips the work when a text snapshot of all counts is unchanged; otherwise it
 * destroys and recreates every cell. The +, - and = buttons build lists of Upgrades.Op deltas,
 * hand them to Upgrades.Run and report the result on the status line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SwapStation;

/// <summary>
/// The screen itself: one table, upgrades down the side, one column for the
/// reserve and one per player, and +/- on every cell.
/// </summary>
internal class StationUI : MonoBehaviour
{
    /// <summary>
    /// The single instance, set only by Ensure; every static check goes through it.
    /// </summary>
    internal static StationUI Instance;

    /// <summary>
    /// Layout sizes in canvas units. W by H is the box, and the column widths decide how many
    /// players fit on a page. VisibleRows is how many upgrade rows show before the wheel has to
    /// scroll.
    /// </summary>
    private const float W = 1240f;
    private const float H = 720f;
    private const float RowH = 33f;
    private const float HeaderH = 56f;
    private const float TableTop = 112f;
    private const float PlayerW = 150f;
    private const float NameW = 250f;
    private const float ReserveW = 140f;
    private const float EvenW = 110f;
    private const int VisibleRows = 14;

    /// <summary>
    /// Font and optional material come from Ensure's caller and are applied to every text made by
    /// Text.
    /// </summary>
    private TMP_FontAsset font;
    private Material fontMat;
    private Canvas canvas;
    private RectTransform panel, box, table;
    private RectTransform promptRt;
    private TextMeshProUGUI modeTag, subtitle, status, hints, promptText;
    private bool open;
    /// <summary>
    /// Fixed when Open runs; it picks editable cells or plain numbers and hides host-only controls.
    /// </summary>
    private bool host;
    /// <summary>
    /// Page of player columns; Rebuild clamps it to the page count, so the pager lambdas can step
    /// it freely.
    /// </summary>
    private int page;
    /// <summary>
    /// Index of the first visible upgrade row; the wheel changes it and Rebuild clamps it to
    /// 0..keys.Count-VisibleRows.
    /// </summary>
    private int scroll;
    /// <summary>
    /// Snapshot of everything the table shows. Setting it to null forces the next Update to run
    /// Rebuild and redraw.
    /// </summary>
    private string signature;
    private float refreshTimer;
    /// <summary>
    /// Unscaled time after which Update clears the status text.
    /// </summary>
    private float statusUntil;
    /// <summary>
    /// Mouse clicks and the station close key are ignored for 0.25 s after this, so the press that
    /// opened the screen cannot also act on it.
    /// </summary>
    private float openedAt;
    /// <summary>
    /// Kept apart from buttons so Rebuild can turn it on or off with Upgrades.CanUndo.
    /// </summary>
    private Btn undoBtn;

    private static readonly Color Orange = new Color(1f, 0.58f, 0.12f);
    private static readonly Color PanelCol = new Color(0.055f, 0.06f, 0.075f, 0.97f);
    private static readonly Color RowA = new Color(0.095f, 0.105f, 0.125f, 1f);
    private static readonly Color RowB = new Color(0.075f, 0.082f, 0.1f, 1f);
    private static readonly Color BtnCol = new Color(0.19f, 0.21f, 0.25f, 1f);
    private static readonly Color BtnHover = new Color(1f, 0.58f, 0.12f, 1f);
    private static readonly Color BtnOff = new Color(0.12f, 0.13f, 0.15f, 1f);
    private static readonly Color Grey = new Color(0.6f, 0.63f, 0.68f);
    private static readonly Color Dim = new Color(0.38f, 0.4f, 0.44f);

    /// <summary>A button keeps its own colour and whether it is enabled.</summary>
    private class Btn
    {
        /// <summary>
        /// Its screen rect is what Update tests the mouse position against, since no image or text
        /// here is a raycast target.
        /// </summary>
        public RectTransform Rt;
        public Image Img;
        public TextMeshProUGUI Label;
        /// <summary>
        /// Invoked by Update on a left click while the button is hovered.
        /// </summary>
        public Action Click;
        /// <summary>
        /// When false, the button is drawn greyed, never counts as hovered and cannot be clicked.
        /// </summary>
        public bool On;
    }

    /// <summary>
    /// Frame buttons made once by BuildFrame, which live as long as the screen does.
    /// </summary>
    private readonly List<Btn> buttons = new List<Btn>();
    /// <summary>
    /// Buttons made by Rebuild; cleared and refilled on every redraw so that Update never tests
    /// destroyed cells.
    /// </summary>
    private readonly List<Btn> cellButtons = new List<Btn>();

    /// <summary>Keeps this screen from seeing the very click that closed it.</summary>
    private static float closedAt = -10f;

    /// <summary>
    /// False when no instance exists yet.
    /// </summary>
    internal static bool IsOpen => Instance && Instance.open;
    /// <summary>
    /// Stays true for 0.3 s after Close, so callers can keep ignoring input briefly after the
    /// screen goes away.
    /// </summary>
    internal static bool Blocking => IsOpen || Time.unscaledTime < closedAt + 0.3f;

    /// <summary>
    /// Creates the UI only once; it returns true if an instance already exists and false, creating
    /// nothing, if no font is given.
    /// </summary>
    internal static bool Ensure(TMP_FontAsset font, Material mat)
    {
        if (Instance) return true;
        if (!font) return false;
        var go = new GameObject("SwapStation UI");
        // Keeps the overlay alive across scene loads, so it is built a single time.
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<StationUI>();
        Instance.font = font;
        Instance.fontMat = mat;
        Instance.BuildFrame();
        return true;
    }

    internal void Open()
    {
        // Host status is read only here, so the screen's mode stays the same until it is opened
        // again.
        host = SemiFunc.IsMasterClientOrSingleplayer();
        if (host) Upgrades.LoadReserve();
        open = true;
        openedAt = Time.unscaledTime;
        // Page and scroll restart at the top, and the null signature makes the first Rebuild draw
        // in full.
        page = 0;
        scroll = 0;
        signature = null;
        panel.gameObject.SetActive(true);
        // The scale comes from config and applies to the whole box, table included.
        box.localScale = Vector3.one * Plugin.CfgUiScale.Value;

        modeTag.text = host ? Plugin.T("HOST", "HÔTE") : Plugin.T("READ ONLY", "LECTURE SEULE");
        modeTag.color = host ? new Color(0.4f, 1f, 0.55f) : Grey;
        subtitle.text = host
            ? Plugin.T("Changes apply at once, to every player.", "Les changements s'appliquent tout de suite, pour tous les joueurs.")
            : Plugin.T("Only the host can change the upgrades.", "Seul l'hôte peut modifier les améliorations.");
        hints.text = host
            ? Plugin.T("Click: 1    Shift + click: 5    Wheel: scroll    Ctrl+Z: undo    Esc: close",
                       "Clic : 1    Maj + clic : 5    Molette : défiler    Ctrl+Z : annuler    Échap : fermer")
            : Plugin.T("Wheel: scroll    Esc: close", "Molette : défiler    Échap : fermer");
        // Non-hosts see no undo button; Update also ignores Ctrl+Z for them.
        undoBtn.Rt.gameObject.SetActive(host);

        // Clears any message left over from the last time the screen was open.
        Say("", 0f);
        Rebuild();
    }

    internal void Close()
    {
        // Leaves closedAt alone on repeated calls, so Blocking's 0.3 s window starts at the real
        // close.
        if (!open) return;
        open = false;
        closedAt = Time.unscaledTime;
        panel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the given text in the small bar below centre, only while the screen is closed. An
    /// empty or null text hides the bar. It sets the active state and the text only when they
    /// change.
    /// </summary>
    internal void Prompt(string text)
    {
        if (!promptRt) return;
        var show = !string.IsNullOrEmpty(text) && !open;
        if (promptRt.gameObject.activeSelf != show) promptRt.gameObject.SetActive(show);
        if (show && promptText.text != text) promptText.text = text;
    }

    /// <summary>
    /// Shows msg on the status line; Update clears it after the given seconds. Open passes 0 with
    /// an empty message to clear it at once.
    /// </summary>
    private void Say(string msg, float seconds = 6f)
    {
        status.text = msg;
        statusUntil = Time.unscaledTime + seconds;
    }

    private void Update()
    {
        if (!open) return;
        // The screen closes on its own once the run leaves the lobby or the upgrade data is not
        // ready.
        if (!SemiFunc.RunIsLobby() || !Upgrades.Ready)
        {
            Close();
            return;
        }

        // Called every frame while open, so the cursor stays free and movement and aiming stay off
        // for as long as the table is shown.
        if (CursorManager.instance) CursorManager.instance.Unlock(0.2f);
        if (InputManager.instance)
        {
            SemiFunc.InputDisableMovement();
            SemiFunc.InputDisableAiming();
        }

        var kb = Keyboard.current;
        var mouse = Mouse.current;
        // Escape works at once; the station's close key waits for the 0.25 s grace period.
        if (kb != null && kb.escapeKey.wasPressedThisFrame) { Close(); return; }
        var inputFree = Time.unscaledTime - openedAt > 0.25f;
        if (inputFree && Station.CloseKeyPressed()) { Close(); return; }

        if (host && kb != null)
        {
            var ctrl = kb.leftCtrlKey.isPressed || kb.rightCtrlKey.isPressed;
            if (ctrl && kb.zKey.wasPressedThisFrame) DoUndo();
        }

        if (mouse != null)
        {
            var wheel = mouse.scroll.ReadValue().y;
            if (Mathf.Abs(wheel) > 0.01f)
            {
                // Wheel up (positive y) lowers scroll to show earlier rows. Rebuild clamps any
                // overshoot.
                scroll -= Math.Sign(wheel);
                signature = null;
            }

            var pos = mouse.position.ReadValue();
            var click = inputFree && mouse.leftButton.wasPressedThisFrame;
            Btn hovered = null;
            // Recolours every live button each frame by state and hover. If rects overlap, the
            // last one in the list wins the hover.
            foreach (var b in buttons.Concat(cellButtons))
            {
                if (!b.Rt || !b.Rt.gameObject.activeInHierarchy) continue;
                var over = b.On && RectTransformUtility.RectangleContainsScreenPoint(b.Rt, pos, null);
                b.Img.color = !b.On ? BtnOff : over ? BtnHover : BtnCol;
                if (b.Label) b.Label.color = !b.On ? Dim : over ? Color.black : Color.white;
                if (over) hovered = b;
            }
            if (click && hovered != null)
            {
                // The action runs first; clearing signature then makes this same Update redraw
                // with the new counts.
                hovered.Click?.Invoke();
                signature = null;
            }
        }

        if (status.text.Length > 0 && Time.unscaledTime > statusUntil) status.text = "";
        // Redraws every 0.3 s so changes made elsewhere show up. Rebuild still returns early when
        // nothing visible has changed.
        if ((refreshTimer -= Time.unscaledDeltaTime) <= 0f || signature == null)
        {
            refreshTimer = 0.3f;
            Rebuild();
        }
    }

    /// <summary>
    /// Shift held makes each +/- step 5 instead of 1.
    /// </summary>
    private bool Shift
    {
        get
        {
            var kb = Keyboard.current;
            return kb != null && (kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed);
        }
    }

    // -------------------------------------------------------------- actions

    private void Take(Person p, string key)
    {
        // Removes up to the step size but never more than the player has: with 3 held, Shift takes
        // 3.
        var have = Upgrades.Count(key, p.Id);
        var n = Mathf.Min(Shift ? 5 : 1, have);
        if (n <= 0) return;
        // With the reserve on, the second op, whose Id is null and which therefore targets the
        // reserve, receives what was removed. Without it, the upgrades are simply removed.
        var ops = new List<Upgrades.Op> { new Upgrades.Op { Id = p.Id, Key = key, Delta = -n } };
        var keep = Plugin.CfgUseReserve.Value;
        if (keep) ops.Add(new Upgrades.Op { Id = null, Key = key, Delta = n });
        Upgrades.Run(ops);
        Say(keep
            ? Plugin.T($"{Upgrades.Label(key)}: -{n} from {p.Name}, into the reserve.", $"{Upgrades.Label(key)} : -{n} à {p.Name}, mis en réserve.")
            : Plugin.T($"{Upgrades.Label(key)}: -{n} from {p.Name} (removed).", $"{Upgrades.Label(key)} : -{n} à {p.Name} (supprimé)."));
    }

    private void Give(Person p, string key)
    {
        // Fills from the reserve first and creates the rest only if creation is allowed. For
        // example, with Shift, 2 in reserve and creation on: 2 from the reserve plus 3 new makes
        // +5.
        var n = Shift ? 5 : 1;
        var fromReserve = Plugin.CfgUseReserve.Value ? Mathf.Min(n, Upgrades.Reserve(key)) : 0;
        var created = Plugin.CfgAllowCreate.Value ? n - fromReserve : 0;
        var total = fromReserve + created;
        // Reached when the reserve is empty or off and creation is off; only then does the message
        // explain why.
        if (total <= 0)
        {
            Say(Plugin.T("Nothing in the reserve for this upgrade (creating upgrades is off).", "Rien en réserve pour cette amélioration (la création est désactivée)."));
            return;
        }
        var ops = new List<Upgrades.Op>();
        // The reserve op is listed before the player's op and takes only what it holds.
        if (fromReserve > 0) ops.Add(new Upgrades.Op { Id = null, Key = key, Delta = -fromReserve });
        ops.Add(new Upgrades.Op { Id = p.Id, Key = key, Delta = total });
        Upgrades.Run(ops);
        var how = fromReserve > 0 && created > 0
            ? Plugin.T($"{fromReserve} from the reserve, {created} new", $"{fromReserve} de la réserve, {created} créée(s)")
            : fromReserve > 0 ? Plugin.T("from the reserve", "de la réserve") : Plugin.T("new", "créée(s)");
        Say(Plugin.T($"{Upgrades.Label(key)}: +{total} to {p.Name} ({how}).", $"{Upgrades.Label(key)} : +{total} à {p.Name} ({how})."));
    }

    /// <summary>
    /// Adds to or removes from the reserve alone; sign is +1 or -1. Removal is capped at the
    /// current stock, so with 2 left, Shift-minus destroys 2.
    /// </summary>
    private void ReserveChange(string key, int sign)
    {
        var n = Shift ? 5 : 1;
        if (sign < 0) n = Mathf.Min(n, Upgrades.Reserve(key));
        if (n <= 0) return;
        Upgrades.Run(new List<Upgrades.Op> { new Upgrades.Op { Id = null, Key = key, Delta = sign * n } });
        Say(sign > 0
            ? Plugin.T($"{Upgrades.Label(key)}: +{n} created in the reserve.", $"{Upgrades.Label(key)} : +{n} créée(s) dans la réserve.")
            : Plugin.T($"{Upgrades.Label(key)}: -{n} destroyed from the reserve.", $"{Upgrades.Label(key)} : -{n} détruite(s) de la réserve."));
    }

    /// <summary>
    /// Only online players take part, and at least two are needed; offline players' counts stay as
    /// they are.
    /// </summary>
    private void EvenOut(string key, List<Person> online)
    {
        if (online.Count < 2) return;
        // Sorting the highest holders first gives the remainder units to those who already had
        // more, which keeps the moves small.
        var current = online
            .Select(p => new KeyValuePair<Person, int>(p, Upgrades.Count(key, p.Id)))
            .OrderByDescending(x => x.Value)
            .ToList();
        var total = current.Sum(x => x.Value);
        // For counts 4, 1 and 0 the total is 5, so share is 1 and extra is 2; the targets are 2, 2
        // and 1, and the deltas are -2, +1 and +1. A spread already within one produces no ops.
        var share = total / online.Count;
        var extra = total % online.Count;
        var ops = new List<Upgrades.Op>();
        for (var i = 0; i < current.Count; i++)
        {
            var want = share + (i < extra ? 1 : 0);
            var delta = want - current[i].Value;
            if (delta != 0) ops.Add(new Upgrades.Op { Id = current[i].Key.Id, Key = key, Delta = delta });
        }
        if (ops.Count == 0)
        {
            Say(Plugin.T("Already even.", "Déjà équilibré."));
            return;
        }
        // Ascending delta puts every removal ahead of every addition in the list passed to Run.
        ops.Sort((a, b) => a.Delta.CompareTo(b.Delta));
        Upgrades.Run(ops);
        Say(Plugin.T($"{Upgrades.Label(key)}: spread evenly ({total} between {online.Count} players).",
                     $"{Upgrades.Label(key)} : réparti équitablement ({total} entre {online.Count} joueurs)."));
    }

    private void DoUndo()
    {
        if (!Upgrades.CanUndo)
        {
            Say(Plugin.T("Nothing to undo.", "Rien à annuler."));
            return;
        }
        Upgrades.Undo();
        Say(Plugin.T("Last change undone.", "Dernier changement annulé."));
        // Forces a redraw, since undo changes counts that no click handler cleared.
        signature = null;
    }

    // ---------------------------------------------------------- the table

    private void Rebuild()
    {
        var keys = Upgrades.Keys();
        var people = Upgrades.People(keys);
        var hasReserve = host && Plugin.CfgUseReserve.Value;

        // Columns are never shown too narrow to read: when the squad is wider than
        // the table it pages. Upgrades are the rows, so they scroll with the wheel.
        var fixedW = (hasReserve ? ReserveW : 0) + (host ? EvenW : 0);
        // The player columns share 950 units with the reserve and Even out columns. A host with
        // the reserve gets (950-250)/150, giving 4 per page; a non-host gets 6. With 9 players and
        // 4 per page there are 3 pages.
        var perPage = Mathf.Max(1, Mathf.FloorToInt((950f - fixedW) / PlayerW));
        var pages = Mathf.Max(1, Mathf.CeilToInt((float)people.Count / perPage));
        page = Mathf.Clamp(page, 0, pages - 1);
        // With 20 upgrades and 14 visible rows, scroll can reach 6.
        var maxScroll = Mathf.Max(0, keys.Count - VisibleRows);
        scroll = Mathf.Clamp(scroll, 0, maxScroll);

        var shown = people.Skip(page * perPage).Take(perPage).ToList();
        var online = people.Where(p => p.Online).ToList();

        var sb = new StringBuilder();
        // The signature covers mode, page, scroll, undo state, every player's id, online flag,
        // name and counts, and the reserve counts. If none of these changed, nothing is rebuilt.
        sb.Append(host).Append('|').Append(page).Append('|').Append(scroll).Append('|').Append(Upgrades.CanUndo).Append('|');
        foreach (var p in people)
        {
            sb.Append(p.Id).Append(p.Online ? '+' : '-').Append(p.Name).Append(':');
            foreach (var k in keys) sb.Append(Upgrades.Count(k, p.Id)).Append(',');
        }
        if (hasReserve) foreach (var k in keys) sb.Append(Upgrades.Reserve(k)).Append(';');
        var sig = sb.ToString();
        if (sig == signature) return;
        signature = sig;
        // Undo's enabled state is refreshed only here, which is enough because CanUndo is part of
        // the signature.
        if (undoBtn != null) undoBtn.On = Upgrades.CanUndo;

        cellButtons.Clear();
        // Every cell from the last draw is destroyed and made again, so each button's state and
        // colour match the new counts.
        for (var i = table.childCount - 1; i >= 0; i--) Destroy(table.GetChild(i).gameObject);

        float x = 20;
        var rx = x + NameW;
        // With the reserve on, the columns start at x=20, the reserve at 270, players at 410 and,
        // with 4 players, Even out at 1010.
        var px = rx + (hasReserve ? ReserveW : 0);
        var evenX = px + shown.Count * PlayerW;

        // Header: player names across the top, with each one's upgrade total.
        Text(table, Plugin.T("UPGRADE", "AMÉLIORATION"), 15, Grey, TextAlignmentOptions.Left, new Vector2(x + 10, 0), new Vector2(NameW, HeaderH));
        if (hasReserve)
        {
            var stock = keys.Sum(k => Upgrades.Reserve(k));
            Text(table, Plugin.T("RESERVE", "RÉSERVE") + $"\n<size=13><color=#9AA0AA>{stock}</color></size>", 15, Orange, TextAlignmentOptions.Center,
                new Vector2(rx, 0), new Vector2(ReserveW, HeaderH));
        }

        for (var c = 0; c < shown.Count; c++)
        {
            var p = shown[c];
            // Names over 14 characters are cut to 13 plus a dot, so they stay at 14.
            var name = p.Name.Length > 14 ? p.Name.Substring(0, 13) + "." : p.Name;
            var total = Upgrades.Total(p.Id, keys);
            var tag = !p.Online ? Plugin.T("left the run", "parti")
                : p.Local ? Plugin.T("you", "vous") : "";
            // English uses the singular only for exactly 1, French for 0 and 1.
            var headLine = $"{total} " + Plugin.T(total == 1 ? "upgrade" : "upgrades", total > 1 ? "améliorations" : "amélioration")
                + (tag.Length > 0 ? " · " + tag : "");
            Text(table, name + $"\n<size=13><color=#9AA0AA>{headLine}</color></size>", 17,
                p.Online ? Color.white : Grey, TextAlignmentOptions.Center,
                new Vector2(px + c * PlayerW, 0), new Vector2(PlayerW, HeaderH));
        }
        if (host) Text(table, Plugin.T("EVEN OUT", "ÉQUILIBRER"), 15, Grey, TextAlignmentOptions.Center,
            new Vector2(evenX, 0), new Vector2(EvenW, HeaderH));

        if (pages > 1)
        {
            // The pager arrows sit at the two ends of the player columns and are off at the first
            // and last page.
            CellButton(table, "<", new Vector2(px - 2, -15), new Vector2(24, 26), () => { page--; }, page > 0);
            CellButton(table, ">", new Vector2(px + shown.Count * PlayerW - 22, -15), new Vector2(24, 26), () => { page++; }, page < pages - 1);
        }

        // Orange rule under the header; rows start just below it at y=-60.
        Img(Rect(table, new Vector2(x, -54), new Vector2(W - 40, 2)), new Color(1f, 0.58f, 0.12f, 0.6f));

        if (keys.Count == 0)
        {
            Text(table, Plugin.T("No upgrade data yet.", "Aucune donnée d'amélioration pour l'instant."), 18, Grey, TextAlignmentOptions.Center,
                new Vector2(x, -76), new Vector2(W - 40, 40));
        }

        // One row per upgrade.
        for (var row = 0; row < VisibleRows; row++)
        {
            var keyIndex = scroll + row;
            // Stops when the list runs out, so a short list leaves empty space instead of blank
            // rows.
            if (keyIndex >= keys.Count) break;
            var key = keys[keyIndex];
            var y = -60f - row * RowH;
            Img(Rect(table, new Vector2(x, y), new Vector2(W - 40, RowH - 2)), row % 2 == 0 ? RowA : RowB);

            Text(table, Upgrades.Label(key), 18, Color.white, TextAlignmentOptions.Left,
                new Vector2(x + 10, y), new Vector2(NameW - 10, RowH - 2));

            if (hasReserve)
            {
                var stock = Upgrades.Reserve(key);
                // Both reserve buttons need creation to be allowed, and minus also needs stock;
                // removing from the reserve destroys upgrades outright.
                Cell(rx, y, ReserveW, stock, Orange,
                    () => ReserveChange(key, -1), Plugin.CfgAllowCreate.Value && stock > 0,
                    () => ReserveChange(key, 1), Plugin.CfgAllowCreate.Value);
            }

            for (var c = 0; c < shown.Count; c++)
            {
                var p = shown[c];
                var count = Upgrades.Count(key, p.Id);
                // Giving needs a source: the reserve, or creation - or nothing.
                var canGive = Plugin.CfgAllowCreate.Value || (Plugin.CfgUseReserve.Value && Upgrades.Reserve(key) > 0);
                if (host)
                {
                    Cell(px + c * PlayerW, y, PlayerW, count, p.Online ? Color.white : Grey,
                        () => Take(p, key), count > 0, () => Give(p, key), canGive);
                }
                else
                {
                    // Non-hosts get a plain number with no buttons; zero is shown dimmed.
                    Text(table, count.ToString(), 20, count > 0 ? (p.Online ? Color.white : Grey) : Dim,
                        TextAlignmentOptions.Center, new Vector2(px + c * PlayerW, y), new Vector2(PlayerW, RowH - 2));
                }
            }

            if (host)
            {
                // One click: every online player ends up with the same amount
                // (within one) of what the squad holds between them.
                var total = online.Sum(p => Upgrades.Count(key, p.Id));
                var most = online.Count > 0 ? online.Max(p => Upgrades.Count(key, p.Id)) : 0;
                var least = online.Count > 0 ? online.Min(p => Upgrades.Count(key, p.Id)) : 0;
                CellButton(table, "=", new Vector2(evenX + EvenW / 2f - 20, y - 3), new Vector2(40, 25),
                    () => EvenOut(key, online), online.Count > 1 && total > 0 && most - least > 1);
            }
        }

        if (keys.Count > VisibleRows)
        {
            // For 20 upgrades at scroll 6, this reads "rows 7-20 of 20".
            var lastRow = Mathf.Min(keys.Count, scroll + VisibleRows);
            Text(table, Plugin.T($"rows {scroll + 1}-{lastRow} of {keys.Count}  (wheel)", $"lignes {scroll + 1}-{lastRow} sur {keys.Count}  (molette)"),
                14, Grey, TextAlignmentOptions.Right, new Vector2(W - 300, -60f - VisibleRows * RowH - 2), new Vector2(260, 20));
        }
    }

    /// <summary>
    /// Lays out one editable cell: a 28-wide minus, the value centred in the space between, and a
    /// plus. A 150 column leaves 66 for the value. A zero value is drawn dimmed instead of in col.
    /// </summary>
    private void Cell(float x, float y, float w, int value, Color col,
        Action minus, bool minusOn, Action plus, bool plusOn)
    {
        CellButton(table, "-", new Vector2(x + 14, y - 3), new Vector2(28, 25), minus, minusOn);
        Text(table, value.ToString(), 20, value > 0 ? col : Dim, TextAlignmentOptions.Center,
            new Vector2(x + 42, y), new Vector2(w - 84, RowH - 2));
        CellButton(table, "+", new Vector2(x + w - 42, y - 3), new Vector2(28, 25), plus, plusOn);
    }

    private void CellButton(RectTransform parent, string label, Vector2 pos, Vector2 size, Action click, bool on)
    {
        // Colour is kept in the object and set once, when the button is made.
        var b = MakeButton(parent, label, pos, size, click, 18);
        b.On = on;
        b.Img.color = on ? BtnCol : BtnOff;
        b.Label.color = on ? Color.white : Dim;
        cellButtons.Add(b);
    }

    // ------------------------------------------------------------- the UI

    private void BuildFrame()
    {
        // Overlay at a very high sorting order so the screen draws above the game's own UI. The
        // scaler keeps 1920x1080 proportions, weighing width and height equally.
        canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 32000;
        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        var root = (RectTransform)transform;

        promptRt = new GameObject("Prompt", typeof(RectTransform)).GetComponent<RectTransform>();
        promptRt.SetParent(root, false);
        // Pivot and anchors at (0.5, 0.3) place the prompt bar centred, 30% up from the bottom of
        // the screen.
        promptRt.pivot = promptRt.anchorMin = promptRt.anchorMax = new Vector2(0.5f, 0.3f);
        promptRt.sizeDelta = new Vector2(520, 62);
        Img(promptRt, new Color(0, 0, 0, 0.6f));
        Img(Rect(promptRt, new Vector2(0, 0), new Vector2(4, 62)), Orange);
        promptText = Text(promptRt, "", 20, Color.white, TextAlignmentOptions.Center,
            new Vector2(0, 0), new Vector2(520, 62));
        promptRt.gameObject.SetActive(false);

        var panelGo = new GameObject("Panel", typeof(RectTransform));
        panel = (RectTransform)panelGo.transform;
        panel.SetParent(root, false);
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = Vector2.one;
        // Full-screen dim backdrop. Hiding panel hides the whole box and table, but not the
        // prompt, which sits beside it under root.
        panel.offsetMin = panel.offsetMax = Vector2.zero;
        Img(panel, new Color(0f, 0f, 0f, 0.55f));

        box = new GameObject("Box", typeof(RectTransform)).GetComponent<RectTransform>();
        box.SetParent(panel, false);
        box.pivot = box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
        box.sizeDelta = new Vector2(W, H);
        Img(box, PanelCol);
        Img(Rect(box, Vector2.zero, new Vector2(W, 6)), Orange);

        Text(box, "SWAP STATION", 40, Orange, TextAlignmentOptions.Left,
            new Vector2(30, -16), new Vector2(600, 50)).fontStyle = FontStyles.Bold;
        subtitle = Text(box, "", 18, Grey, TextAlignmentOptions.Left, new Vector2(32, -64), new Vector2(900, 28));
        modeTag = Text(box, "", 18, Grey, TextAlignmentOptions.Right, new Vector2(W - 330, -24), new Vector2(240, 30));

        buttons.Add(MakeButton(box, "X", new Vector2(W - 70, -18), new Vector2(46, 40), Close, 22));
        // The table's height fits the header plus exactly VisibleRows rows, 56+14*33=518. The
        // status line, hints and bottom buttons are placed below it from the same sum.
        table = Rect(box, new Vector2(0, -TableTop), new Vector2(W, HeaderH + VisibleRows * RowH));
        Img(Rect(box, new Vector2(20, -(TableTop + HeaderH + VisibleRows * RowH + 4)), new Vector2(W - 40, 1)), new Color(1, 1, 1, 0.12f));

        status = Text(box, "", 18, new Color(0.45f, 1f, 0.6f), TextAlignmentOptions.Left,
            new Vector2(30, -(TableTop + HeaderH + VisibleRows * RowH + 12)), new Vector2(W - 380, 30));
        hints = Text(box, "", 15, Grey, TextAlignmentOptions.Left,
            new Vector2(30, -(TableTop + HeaderH + VisibleRows * RowH + 46)), new Vector2(W - 380, 26));

        // Undo and Close sit in the bottom-right corner, Close sized like the reserve column and
        // Undo like a player column.
        undoBtn = MakeButton(box, Plugin.T("UNDO", "ANNULER"), new Vector2(W - ReserveW - PlayerW - 40, -(TableTop + HeaderH + VisibleRows * RowH + 22)), new Vector2(PlayerW, 44), DoUndo, 18);
        buttons.Add(undoBtn);
        buttons.Add(MakeButton(box, Plugin.T("CLOSE", "FERMER"), new Vector2(W - ReserveW - 30, -(TableTop + HeaderH + VisibleRows * RowH + 22)), new Vector2(ReserveW, 44), Close, 18));

        // BuildFrame leaves the screen hidden; only Open shows it.
        panel.gameObject.SetActive(false);
    }

    private Btn MakeButton(RectTransform parent, string label, Vector2 pos, Vector2 size, Action click, float fontSize)
    {
        var rt = Rect(parent, pos, size);
        // New buttons start enabled and in the normal colour; CellButton overrides both.
        var b = new Btn { Rt = rt, Img = Img(rt, BtnCol), Click = click, On = true };
        b.Label = Text(rt, label, fontSize, Color.white, TextAlignmentOptions.Center, Vector2.zero, size);
        b.Label.fontStyle = FontStyles.Bold;
        return b;
    }

    /// <summary>
    /// Pivot and anchors are top-left, so pos is an offset from the parent's top-left corner and
    /// negative y moves down.
    /// </summary>
    private static RectTransform Rect(RectTransform parent, Vector2 pos, Vector2 size)
    {
        var rt = new GameObject("R", typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.pivot = new Vector2(0, 1);
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    private static Image Img(RectTransform rt, Color c)
    {
        var img = rt.gameObject.AddComponent<Image>();
        img.color = c;
        // Images never take raycasts; all clicking is done by Update's own rect test.
        img.raycastTarget = false;
        return img;
    }

    private TextMeshProUGUI Text(RectTransform parent, string text, float size, Color color, TextAlignmentOptions align, Vector2 pos, Vector2 box)
    {
        var t = Rect(parent, pos, box).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = font;
        if (fontMat) t.fontSharedMaterial = fontMat;
        t.fontSize = size;
        t.color = color;
        // Every text is centred vertically in its box, and only the horizontal choice among left,
        // right and centre is kept.
        t.alignment = align == TextAlignmentOptions.Right ? TextAlignmentOptions.MidlineRight
                    : align == TextAlignmentOptions.Left ? TextAlignmentOptions.MidlineLeft
                    : TextAlignmentOptions.Midline;
        // Long text stays on one line and ends in an ellipsis, so it never spills into the next
        // row.
        t.enableWordWrapping = false;
        t.overflowMode = TextOverflowModes.Ellipsis;
        // Rich text is on because headers add size and colour tags for their second line.
        t.richText = true;
        t.raycastTarget = false;
        t.text = text;
        return t;
    }
}
