/*
 * Builds and runs a console made from primitive cubes, placed with its back to a wall. FindSpot
 * averages the spawn points, or falls back to the truck safety point or the local player. It drops
 * that center to the floor, measures wall distances with 36 horizontal rays, and scores candidate
 * spots swept along each nearby wall. Build places the model at the chosen pose, keeps the pulsing
 * material, lamp and screen texts on the new Terminal, and publishes it in Current. Update then
 * animates the glow every frame and rewrites the screen's hint and status lines.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SwapStation
{
    /// <summary>
    /// Only Build fills the lamp, accent and text fields; Update null-checks each one, so an
    /// instance added any other way simply shows nothing.
    /// </summary>
    internal class Terminal : MonoBehaviour
    {
        /// <summary>
        /// Footprint in metres, shared by the cubes, the root BoxCollider and the Front point;
        /// FindSpot's clearance boxes use their own fixed sizes.
        /// </summary>
        internal const float Width = 0.66f;
        internal const float Depth = 0.5f;
        internal const float Height = 1.5f;

        /// <summary>
        /// The console most recently built; an instance clears it on destroy only if it is still
        /// the one stored, so destroying an older console leaves a newer reference intact.
        /// </summary>
        internal static Terminal Current;
        TextMeshProUGUI screenTitle, screenLine, screenHint;
        Light lamp;
        Material accent;
        /// <summary>
        /// Seconds accumulated by Update; drives both the glow sine and the alternating text
        /// refresh.
        /// </summary>
        float pulse;

        /// <summary>
        /// A point half a metre out from the root along its facing and 1.1 m up, in front of the
        /// console at about screen height.
        /// </summary>
        internal Vector3 Front => transform.position + transform.forward * Depth + Vector3.up * 1.1f;

        void OnDestroy() { if (Current == this) Current = null; }

        void Update()
        {
            pulse += Time.deltaTime;
            // glow swings between 0.6 and 1.0 with a period of about 2.9 s (2π / 2.2), so the lamp
            // runs from 0.54 to 0.9 intensity and the accent emission from 0.96 to 1.6 times its
            // base orange.
            float glow = 0.8f + 0.2f * Mathf.Sin(pulse * 2.2f);
            if (lamp) lamp.intensity = 0.9f * glow;
            // Every part built with accent shares this one Material, so this single call pulses
            // both side strips and the head's top strip together.
            if (accent && accent.HasProperty("_EmissionColor")) accent.SetColor("_EmissionColor", new Color(1f, 0.45f, 0.08f) * (1.6f * glow));
            // Texts are rewritten only while (int)(pulse * 4) is even, i.e. in alternate
            // quarter-second windows: pulse 0.6 gives 2 and refreshes, pulse 0.3 gives 1 and
            // skips; inside a window the refresh runs every frame.
            if (screenHint && (int)(pulse * 4f) % 2 == 0)
            {
                // Re-read on every refresh, so a change in this result shows on the screen within
                // about half a second.
                bool host = SemiFunc.IsMasterClientOrSingleplayer();
                string key = Station.InteractKeyName();
                screenHint.text = host
                    ? Plugin.T($"[{key}]  OPEN", $"[{key}]  OUVRIR")
                    : Plugin.T($"[{key}]  VIEW", $"[{key}]  CONSULTER");
                if (screenLine)
                {
                    // The reserve count appears only for the host when CfgUseReserve is
                    // on; otherwise the fixed line from Build is restored. The first string adds
                    // "s" for every count but 1, so 0 reads "upgrades", while the second adds it
                    // only above 1.
                    int pool = Upgrades.ReserveTotal;
                    screenLine.text = host && Plugin.CfgUseReserve.Value
                        ? Plugin.T($"Reserve: {pool} upgrade{(pool == 1 ? "" : "s")}", $"Réserve : {pool} amélioration{(pool > 1 ? "s" : "")}")
                        : Plugin.T("Upgrade reassignment", "Réaffectation des améliorations");
                }
            }
        }

        // Pick a spot for the station near the spawns (or the truck's safety point, or the
        // local player), backed against a wall, clear of spawns, storage and the truck screen.
        internal static bool FindSpot(out Vector3 pos, out Quaternion rot, out string how)
        {
            pos = Vector3.zero; rot = Quaternion.identity; how = "";
            // Spawn positions are gathered once and reused later to keep the console at least 0.75
            // m from each of them.
            var spawns = UnityEngine.Object.FindObjectsOfType<SpawnPoint>().Select(s => s.transform.position).ToList();
            Vector3 center;
            // The center is the plain average of the spawns: spawns at x 0, 2 and 4 give x 2. how
            // records which source was used.
            if (spawns.Count > 0)
            {
                center = Vector3.zero;
                foreach (var sp in spawns) center += sp;
                center /= spawns.Count;
                how = spawns.Count + " spawns";
            }
            else if (TruckSafetySpawnPoint.instance)
            {
                center = TruckSafetySpawnPoint.instance.transform.position;
                how = "truck safety point";
            }
            else if (PlayerAvatar.instance)
            {
                center = PlayerAvatar.instance.transform.position;
                how = "local player";
            }
            else return false;

            int stand = LayerMask.GetMask("Default");
            // stand sees only Default geometry, while movable adds grabbable props, carts, hinges
            // and players, so the footprint test also rejects spots they occupy.
            int movable = LayerMask.GetMask("Default", "PhysGrabObject", "PhysGrabObjectCart", "PhysGrabObjectHinge", "StaticGrabObject", "Player");
            // Searches from 1.5 m above the center down 4 m; if nothing is hit, the source height
            // is kept.
            if (Physics.Raycast(center + Vector3.up * 1.5f, Vector3.down, out RaycastHit floor, 4f, stand, QueryTriggerInteraction.Ignore))
                center.y = floor.point.y;

            // openness: how far to a wall in each horizontal direction
            Vector3 eye = center + Vector3.up;
            // Ray k points k × 10 degrees around the vertical; a miss is stored as the 8 m
            // maximum, so hits[k] holds data only where rays[k] is below 8.
            float[] rays = new float[36];
            RaycastHit[] hits = new RaycastHit[36];
            for (int k = 0; k < 36; k++)
            {
                Vector3 d = Quaternion.Euler(0f, k * 360f / 36f, 0f) * Vector3.forward;
                rays[k] = Physics.Raycast(eye, d, out hits[k], 8f, stand, QueryTriggerInteraction.Ignore) ? hits[k].distance : 8f;
            }
            // Pairs each ray with its opposite (k and k + 18) and keeps the axis whose two
            // distances sum largest, with ties keeping the lower index; a corridor open 8 m at
            // both 90 and 270 degrees sums to 16 and sets best to 9.
            int best = 0;
            for (int k = 0; k < 18; k++)
                if (rays[k] + rays[k + 18] > rays[best] + rays[best + 18]) best = k;
            // The score uses openAway only as an axis through the absolute dot product, so its
            // sign matters only to the fallback placement.
            Vector3 openAway = Quaternion.Euler(0f, best * 360f / 36f, 0f) * Vector3.forward;
            // Without a truck screen, this point 100 km away makes the truck-distance test always
            // pass and holds its score term at the 0.4 cap.
            Vector3 truckScreen = TruckScreenText.instance ? TruckScreenText.instance.transform.position : new Vector3(100000f, 0f, 0f);
            var volumes = UnityEngine.Object.FindObjectsOfType<ItemVolume>().Select(v => v.transform.position).ToList();

            float bestScore = float.MinValue;
            for (int k = 0; k < 36; k++)
            {
                // Entries at 8 m are misses with no hit data; hits under 0.9 m are skipped as too
                // close to the center.
                if (rays[k] >= 8f || rays[k] < 0.9f) continue;            // must be against a wall
                Vector3 n = hits[k].normal; n.y = 0f;
                // Once the vertical part is dropped, a squared length under 0.5 means the surface
                // leans more than 45 degrees from vertical, as a floor or ramp does.
                if (n.sqrMagnitude < 0.5f) continue;                      // and the wall must stand up
                n.Normalize();
                // along runs parallel to the wall in the horizontal plane; inward points back into
                // the wall.
                Vector3 inward = -n, along = Vector3.Cross(Vector3.up, n);
                // Nine candidates spaced 0.45 m apart, covering 1.8 m on either side of the ray's
                // hit point.
                for (int off = -4; off <= 4; off++)                       // sweep along the wall
                {
                    // Standing 0.31 m out leaves about 5 cm between the wall and the back of the
                    // 0.52 m deep undercarriage.
                    Vector3 p = hits[k].point + n * 0.31f + along * (off * 0.45f);
                    // Probes from 1.2 m above the center height, down 2.2 m, so only floors within
                    // that band are found.
                    if (!Physics.Raycast(new Vector3(p.x, center.y + 1.2f, p.z), Vector3.down, out RaycastHit sub, 2.2f, stand, QueryTriggerInteraction.Ignore)) continue;
                    // A normal y of at least 0.85 limits the slope to about 32 degrees, and the
                    // 0.5 m height window keeps the console on the same level as the center.
                    if (sub.normal.y < 0.85f || Mathf.Abs(sub.point.y - center.y) > 0.5f) continue; // flat, walkable floor
                    p.y = sub.point.y;
                    // the wall must be right behind the station
                    if (!Physics.Raycast(p + Vector3.up * 0.9f, inward, out _, 0.6f, stand, QueryTriggerInteraction.Ignore)) continue;
                    // The console faces along the wall normal, away from the wall and into the
                    // room.
                    Quaternion facing = Quaternion.LookRotation(n, Vector3.up);
                    // the station's own footprint must be clear of props and players,
                    // and the space in front of it must be free
                    if (Physics.CheckBox(p + Vector3.up * 0.79f, new Vector3(0.3f, 0.69f, 0.22f), facing, movable, QueryTriggerInteraction.Ignore)) continue;
                    // This front box sits 0.7 m out and spans 0.3 to 1.7 m high against Default
                    // only; the footprint box above spans 0.1 to 1.48 m and also sees props and
                    // players.
                    if (Physics.CheckBox(p + n * 0.7f + Vector3.up, new Vector3(0.3f, 0.7f, 0.3f), facing, stand, QueryTriggerInteraction.Ignore)) continue;

                    // Compared on the horizontal plane, so height differences between floor and
                    // truck screen don't count.
                    float fromTruck = Vector3.Distance(Flat(p), Flat(truckScreen));
                    if (fromTruck < 1.6f) continue;                       // keep clear of the truck screen
                    if (spawns.Any(sp => Vector3.Distance(Flat(sp), Flat(p)) < 0.75f)) continue;
                    // keep clear of storage volumes
                    if (volumes.Any(v => Vector3.Distance(v, p + Vector3.up * 0.5f) < 0.9f)) continue;

                    float fromCenter = Vector3.Distance(Flat(p), Flat(center));
                    // A wall normal at right angles to the open axis earns the full 2 and a
                    // parallel one earns 0; a perpendicular wall 2.5 m from the center at offset 1
                    // with the truck screen 3 m away scores 2 − 0.3 − 0.05 + 0.3 = 1.95.
                    float score = 2f * (1f - Mathf.Abs(Vector3.Dot(n, openAway)))   // facing across the open axis
                                  - Mathf.Abs(fromCenter - 2f) * 0.6f               // about two metres from the center
                                  - Mathf.Abs(off) * 0.05f                          // close to the wall hit
                                  + Mathf.Min(fromTruck, 4f) * 0.1f;                // some distance from the truck screen
                    // Strictly greater, so among equal scores the first candidate found keeps the
                    // spot.
                    if (score > bestScore) { bestScore = score; pos = p; rot = facing; }
                }
            }
            // bestScore still holds MinValue only when every candidate was rejected.
            if (bestScore == float.MinValue)
            {
                // No suitable wall spot: stand it out along the open axis,
                // facing back toward the center.
                pos = center + openAway * 1.6f;
                // The fallback keeps the floor-snapped center height, faces back toward the center
                // 1.6 m away, and skips every clearance check.
                rot = Quaternion.LookRotation(-openAway);
                how += ", fallback";
                return true;
            }
            how += $", wall spot (score {bestScore:0.00})";
            return true;
        }

        /// <summary>
        /// Zeroes the height so distances measure horizontal spacing only.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        // ---- model building (primitives, not textures) ----

        static Material baseMat;
        /// <summary>
        /// baseMat and standard are static caches shared by every console built.
        /// </summary>
        static Shader standard;

        static Material Mat(Color col, float gloss, float metal, Color emission)
        {
            // The donor lookup runs only while both caches are empty and is never retried once
            // either is set, so a missing donor alongside a found Standard shader means all later
            // materials start from that shader.
            if (!baseMat && !standard)
            {
                var donor = Resources.Load<GameObject>("Valuables/03 Medium/Valuable Manor Vase");
                if (donor)
                {
                    var r = donor.GetComponentInChildren<MeshRenderer>(true);
                    if (r) baseMat = r.sharedMaterial;
                }
                standard = Shader.Find("Standard");
            }
            // Every call returns a new Material; the fallback order is a copy of the donor
            // material, then Standard, then Diffuse.
            Material m = baseMat ? new Material(baseMat) : new Material(standard ? standard : Shader.Find("Diffuse"));
            m.name = "SwapStation";
            // Clean copy of the donor: white base texture, no detail/normal maps, emission only if asked.
            m.mainTexture = Texture2D.whiteTexture;
            m.color = col;
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", gloss);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            // Clearing these maps keeps the donor's textures from showing through the flat colour.
            foreach (string map in new[] { "_BumpMap", "_MetallicGlossMap", "_OcclusionMap", "_DetailAlbedoMap", "_DetailNormalMap", "_ParallaxMap" })
                if (m.HasProperty(map)) m.SetTexture(map, null);
            // Emission is enabled only for a non-black colour and flagged realtime emissive for
            // global illumination.
            if (emission.maxColorComponent > 0.001f && m.HasProperty("_EmissionColor"))
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", emission);
                if (m.HasProperty("_EmissionMap")) m.SetTexture("_EmissionMap", Texture2D.whiteTexture);
                m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            }
            else
            {
                // Blacks out emission explicitly, since a copied donor material could otherwise
                // keep its own.
                m.DisableKeyword("_EMISSION");
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
            }
            return m;
        }

        // A plain cube part with its collider stripped.
        static Transform Box(Transform parent, Vector3 pos, Vector3 size, Material m, float tiltX = 0f)
        {
            var o = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Removed at once, so the parts never collide; the root's single BoxCollider gives the
            // console its only collision.
            UnityEngine.Object.DestroyImmediate(o.GetComponent<Collider>());
            o.name = "Part";
            o.transform.SetParent(parent, false);
            o.transform.localPosition = pos;
            // tiltX turns the part about local X; the 8-degree tilt lowers the desk's front (+z)
            // edge.
            o.transform.localRotation = Quaternion.Euler(tiltX, 0f, 0f);
            o.transform.localScale = size;
            var r = o.GetComponent<MeshRenderer>();
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return o.transform;
        }

        internal static Terminal Build(Vector3 pos, Quaternion rot, TMP_FontAsset font, Material fontMat)
        {
            var root = new GameObject("SwapStation Terminal");
            root.layer = 0;
            root.transform.SetPositionAndRotation(pos, rot);
            var t = root.AddComponent<Terminal>();

            Material dark = Mat(new Color(0.15f, 0.16f, 0.18f), 0.35f, 0.6f, Color.black);
            Material gray = Mat(new Color(0.05f, 0.05f, 0.06f), 0.2f, 0.2f, Color.black);      // undercarriage / front plate
            Material metal = Mat(new Color(0.55f, 0.57f, 0.6f), 0.55f, 0.85f, Color.black);     // lever, vents, top
            Material silver = Mat(new Color(0.75f, 0.76f, 0.78f), 0.3f, 0.1f, Color.black);     // keys
            Material glowCyan = Mat(new Color(0.02f, 0.06f, 0.07f), 0.9f, 0f, new Color(0.02f, 0.16f, 0.2f));
            // Kept on the instance because Update pulses its emission; the other materials are
            // never touched again.
            t.accent = Mat(new Color(1f, 0.5f, 0.1f), 0.4f, 0f, new Color(1f, 0.45f, 0.08f) * 1.6f);
            Material led = Mat(new Color(0.2f, 1f, 0.4f), 0.4f, 0f, new Color(0.2f, 1f, 0.35f) * 2f);
            Material ledRed = Mat(new Color(1f, 0.2f, 0.15f), 0.4f, 0f, new Color(1f, 0.15f, 0.1f) * 2f);

            Transform rt = root.transform;
            // chassis box + side strips
            Box(rt, new Vector3(0f, 0.04f, 0.01f), new Vector3(Width + 0.02f, 0.08f, Depth + 0.02f), gray);            // dark undercarriage
            Box(rt, new Vector3(0f, 0.52f, 0f), new Vector3(Width - 0.04f, 0.88f, Depth - 0.06f), dark);
            Box(rt, new Vector3(0f, 0.52f, 0.225f), new Vector3(0.5f, 0.6f, 0.01f), gray);                              // front plate
            Box(rt, new Vector3(0.2f, 0.52f, 0.235f), new Vector3(0.02f, 0.14f, 0.02f), metal);                         // lever
            for (int i = 0; i < 4; i++)                                                                                  // vent slots
                Box(rt, new Vector3(0f, 0.3f + i * 0.045f, 0.234f), new Vector3(0.3f, 0.012f, 0.01f), metal);
            Box(rt, new Vector3(-0.3f, 0.52f, 0.23f), new Vector3(0.025f, 0.86f, 0.025f), t.accent);                    // side strips
            Box(rt, new Vector3(0.3f, 0.52f, 0.23f), new Vector3(0.025f, 0.86f, 0.025f), t.accent);

            // tilted work surface with keys and two status lights
            Box(rt, new Vector3(0f, 0.985f, 0.06f), new Vector3(Width, 0.05f, 0.56f), metal, 8f);
            // Three rows of nine keys at 5 cm spacing, x from −0.2 to 0.2 and z at 0.23, 0.18 and
            // 0.13; DeskY lifts each row onto the tilted top, so z 0.23 sits at about 0.994 m.
            for (int row = 0; row < 3; row++)
                for (int i = 0; i < 9; i++)
                    Box(rt, new Vector3(-0.2f + i * 0.05f, DeskY(0.23f - row * 0.05f), 0.23f - row * 0.05f), new Vector3(0.04f, 0.015f, 0.04f), silver, 8f);
            // The LEDs sit 3 mm higher than the key formula so they stand slightly proud.
            Box(rt, new Vector3(0.26f, DeskY(0.2f) + 0.003f, 0.2f), new Vector3(0.045f, 0.02f, 0.045f), led, 8f);
            Box(rt, new Vector3(0.26f, DeskY(0.13f) + 0.003f, 0.13f), new Vector3(0.045f, 0.02f, 0.045f), ledRed, 8f);

            // the monitor head: tilted a little toward the player
            Transform head = new GameObject("Head").transform;
            head.SetParent(rt, false);
            head.localPosition = new Vector3(0f, 1.24f, -0.07f);
            // The negative X angle tips the screen face slightly upward.
            head.localRotation = Quaternion.Euler(-10f, 0f, 0f);
            Box(head, Vector3.zero, new Vector3(Width, HoodH, 0.26f), dark);
            Box(head, new Vector3(0f, HoodH / 2f + 0.015f, 0f), new Vector3(0.68f, 0.03f, 0.28f), t.accent); // top accent strip
            Box(head, new Vector3(0f, 0f, 0.131f), new Vector3(Width - 0.08f, HoodH - 0.08f, 0.01f), glowCyan); // screen backing

            // Without a font the screen text is skipped entirely, and Update's null checks leave
            // it blank.
            if (font)
            {
                // screen text: canvas sits just in front of the screen backing
                var cgo = new GameObject("Screen", typeof(RectTransform));
                cgo.transform.SetParent(head, false);
                var crt = (RectTransform)cgo.transform;
                // 0.137 puts the canvas 1 mm in front of the backing's face at 0.131 + 0.005.
                crt.localPosition = new Vector3(0f, 0f, 0.137f);
                // World-space UI faces its own −z, so the half turn makes the text read from the
                // console's front.
                crt.localRotation = Quaternion.Euler(0f, 180f, 0f);
                // At 0.001 scale the 560 × 360 units become 0.56 × 0.36 m, inside the 0.58 × 0.38
                // m backing.
                crt.sizeDelta = new Vector2(560f, 360f);
                crt.localScale = Vector3.one * 0.001f; // 0.56m wide, centered
                cgo.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                t.screenTitle = ScreenText(crt, font, fontMat, "SWAP STATION", 64f, new Color(1f, 0.6f, 0.15f), 70f);
                t.screenLine = ScreenText(crt, font, fontMat, Plugin.T("Upgrade reassignment", "Réaffectation des améliorations"), 30f, new Color(0.7f, 0.95f, 1f), -10f);
                // Starts empty; Update fills it in its first refresh window.
                t.screenHint = ScreenText(crt, font, fontMat, "", 34f, Color.white, -100f);
            }

            var lampGo = new GameObject("Lamp");
            lampGo.transform.SetParent(rt, false);
            lampGo.transform.localPosition = new Vector3(0f, 1.3f, 0.45f);
            t.lamp = lampGo.AddComponent<Light>();
            t.lamp.type = LightType.Point;
            t.lamp.color = new Color(0.45f, 0.85f, 1f);
            t.lamp.range = 2.2f;
            t.lamp.intensity = 0.9f;
            t.lamp.shadows = LightShadows.None;

            // The single collider spans from the floor up to Height, with its center at half of
            // it.
            var collider = root.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, Height / 2f, 0f);
            collider.size = new Vector3(Width, Height, Depth);

            // Set last, so Current never points at a half-built console.
            Current = t;
            return t;
        }

        /// <summary>
        /// Also sizes the screen backing and places the top strip at half its height plus 1.5 cm.
        /// </summary>
        const float HoodH = 0.46f;      // height of the monitor head

        // surface height at local z along the 8-degree tilted top
        static float DeskY(float z) => TopY - (z - 0.06f) * 0.1405f;
        /// <summary>
        /// DeskY subtracts (z − 0.06) × 0.1405, tan 8 degrees, from this height, so z 0.13 gives
        /// about 1.0077.
        /// </summary>
        const float TopY = 1.0175f;   // surface height at its center line

        static TextMeshProUGUI ScreenText(RectTransform parent, TMP_FontAsset font, Material mat, string text, float size, Color color, float y)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(0f, y);
            // Each line box is 540 units wide and 1.4 times the font size tall, centered and
            // shifted by y; with wrapping off, long text spills past the box edges.
            rt.sizeDelta = new Vector2(540f, size * 1.4f);
            var t = go.AddComponent<TextMeshProUGUI>();
            t.font = font;
            if (mat) t.fontSharedMaterial = mat;
            t.fontSize = size;
            t.color = color;
            t.alignment = TextAlignmentOptions.Center;
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Overflow;
            // Keeps the text out of UI raycasts.
            t.raycastTarget = false;
            t.text = text;
            return t;
        }
    }
}
