/*
 * Sets up and runs the walk-in doors of every venue. Place runs once per load, guarded by _placed.
 * For each venue it finds the door position and outward direction, builds the outside signs and
 * light, adds a map marker and parks the staff. Each frame, Update offers a key prompt at the
 * nearest door the player faces. GoIn and GoOut start coroutines that fade the screen, build or
 * tear down the room through Rooms, teleport the player and set Current. Busy keeps these
 * transitions from overlapping. Watch catches players who leave a room without the door, and
 * FixSaved moves a save made inside back outside.
 */
using HarmonyLib;
using S1API.Map;
using UnityEngine;
using MelonLoader;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Doors;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence.Datas;
using Il2CppInterop.Runtime;
using System;
using System.Collections.Generic;
using System.Collections;
using WoodKit;
using FybCommon;

namespace OpenForBusinessMod
{
    // The venues' doors: find each real door, put a sign on it, build the room behind it
    // (OfbRooms.cs) as you walk in, and pull the room down again as you walk out.
    internal static class Doors
    {
        /// <summary>
        /// Every front object made by BuildFront, kept so RefreshSale can find sale signs in them
        /// and Unload can destroy them.
        /// </summary>
        private static readonly List<UnityEngine.GameObject> Signs = new List<UnityEngine.GameObject>();
        /// <summary>
        /// Markers made by Marker, removed one by one in Unload.
        /// </summary>
        private static readonly List<MapPOI> Pois = new List<MapPOI>();
        /// <summary>
        /// Makes Place run only once; only Reset (and so Unload) clears it.
        /// </summary>
        private static bool _placed;

        /// <summary>
        /// The venue whose room is built with the player in it. Only InRoutine sets it, and only
        /// after Rooms.Build returns a room; GoOut and Watch clear it.
        /// </summary>
        public static Venue Current
        {
            get;
            private set;
        }

        /// <summary>
        /// True from the start to the end of a fade coroutine. GoIn, GoOut, Update and Watch all
        /// return early while it is set, so two transitions never run at once.
        /// </summary>
        public static bool Busy
        {
            get;
            private set;
        }

        /// <summary>
        /// Opacity of the black screen, 0 to 1, read by DrawFade and stepped by the two coroutines.
        /// </summary>
        private static float _fade;
        private static float _fadeTarget;
        /// <summary>
        /// Seconds Watch has seen the player outside Current's room, using unscaled time.
        /// </summary>
        private static float _outsideFor;
        private static string _fadeText;
        private static string _hint;

        /// <summary>
        /// The prompt text that Update rebuilds every frame; null when no door is in reach or
        /// something blocks it.
        /// </summary>
        public static string Hint => _hint;

        /// <summary>
        /// Clears state only. Unload destroys the signs and markers before calling this, and
        /// clearing _placed lets Place build everything again.
        /// </summary>
        public static void Reset()
        {
            Current = null;
            Busy = false;
            _placed = false;
            _fade = _fadeTarget = 0f;
            _outsideFor = 0f;
        }

        /// <summary>
        /// Each venue is handled in separate try blocks, so a failure in the door, sign, marker or
        /// staff step does not stop the later steps or the next venue. When no door is found,
        /// v.Door and v.Out keep the values they already had, and the log says "usual spot"
        /// whenever Found is false.
        /// </summary>
        public static void Place()
        {
            if (_placed) return;
            _placed = true;
            var buildings = new Dictionary<string, NPCEnterableBuilding>();
            try
            {
                foreach (var b in UnityEngine.Object.FindObjectsOfType<NPCEnterableBuilding>(true))
                {
                    // Only the first building with each name is kept, so later duplicates are
                    // ignored.
                    if (b != null && !string.IsNullOrEmpty(b.BuildingName) && !buildings.ContainsKey(b.BuildingName)) buildings[b.BuildingName] = b;
                }
            }
            catch (Exception ex) { OfbCore.Log?.Warning("Open For Business: couldn't list the town's buildings (" + ex.Message + ")."); }
            foreach (var v in Venues.All)
            {
                try
                {
                    // A venue whose building was found takes a door from that building; the hank
                    // venue, which has none, uses fixed scene paths instead.
                    if (v.Building != null && buildings.TryGetValue(v.Building, out var b)) FindDoor(v, b);
                    else if (v.Key == "hank") FindHankDoor(v);
                }
                catch (Exception ex) { OfbCore.Log?.Warning("Open For Business: " + v.Name + "'s door (" + ex.Message + "); using its usual spot."); }
                try { BuildFront(v); } catch (Exception ex) { OfbCore.Log?.Warning("Open For Business: " + v.Name + "'s sign (" + ex.Message + ")."); }
                try { Marker(v); } catch { }
                try { Staff.Park(v, BuildingMiddle(v, buildings)); } catch { }
                OfbCore.Log?.Msg("Open For Business: " + v.Name + " door at (" + v.Door.x.ToString("0.0") + ", " + v.Door.y.ToString("0.0") + ", " + v.Door.z.ToString("0.0") + ") facing (" + v.Out.x.ToString("0.00") + ", " + v.Out.z.ToString("0.00") + ")" + (v.Found ? "" : " (usual spot)") + ".");
            }
        }

        // The middle of a venue's building, or a spot in front of its door when it has none.
        private static Vector3 BuildingMiddle(Venue v, Dictionary<string, NPCEnterableBuilding> buildings)
        {
            // The building's own origin, lifted 0.1 m.
            if (v.Building != null && buildings.TryGetValue(v.Building, out var b) && b != null) return b.transform.position + Vector3.up * 0.1f;
            // Example: Door (10,0,5) with Out (0,0,1) gives (10,0,1), four metres in from the
            // door.
            return v.Door - v.Out * 4f;
        }

        /// <summary>
        /// Picks the building door nearest the venue's FallbackDoor, then works out a flat outward
        /// direction. It tries the door's access point first, then the building centre to the door,
        /// then FallbackOut. The door position is grounded before it is stored.
        /// </summary>
        private static void FindDoor(Venue v, NPCEnterableBuilding b)
        {
            var doors = b.Doors;
            if (doors == null || doors.Length == 0) return;
            StaticDoor best = null;
            float bd = float.MaxValue;
            foreach (var d in doors)
            {
                if (d == null) continue;
                float dist = Vector3.Distance(d.transform.position, v.FallbackDoor);
                if (dist < bd) { bd = dist; best = d; }
            }
            if (best == null) return;

            var pos = best.transform.position;
            Vector3 outward = Vector3.zero;
            // Any exception leaves outward at zero, which falls through to the next check.
            try { if (best.AccessPoint != null) { outward = best.AccessPoint.position - pos; outward.y = 0f; } } catch { }
            // A squared length of 0.04 is 0.2 m; anything shorter is too small to trust, so the
            // direction from building centre to door is used instead.
            if (outward.sqrMagnitude < 0.04f)
            {
                outward = pos - b.transform.position;
                outward.y = 0f;
            }
            // A squared length of 0.01 is 0.1 m; if the building centre is that close to the door,
            // the venue's FallbackOut is used.
            if (outward.sqrMagnitude < 0.01f) outward = v.FallbackOut;
            v.Out = outward.normalized;
            v.Door = Ground(pos, v.Out);
            v.Found = true;
        }

        private static void FindHankDoor(Venue v)
        {
            var frame = GameObject.Find("Map/Hyland Point/Region_Downtown/HardwardStore/hardwarestore/DoorFrame (1)");
            var sill = GameObject.Find("Map/Hyland Point/Region_Downtown/HardwardStore/hardwarestore/DoorFrame");
            if (frame == null) return;
            var pos = frame.transform.position;
            Vector3 outward = sill != null ? sill.transform.position - pos : v.FallbackOut;
            outward.y = 0f;
            // square it onto the town's grid either way
            outward = Mathf.Abs(outward.x) >= Mathf.Abs(outward.z) ? new Vector3(Mathf.Sign(outward.x), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(outward.z));
            v.Out = outward;
            v.Door = Ground(pos, v.Out);
            v.Found = true;
        }

        private static Vector3 Ground(Vector3 pos, Vector3 outward)
        {
            float y = pos.y;
            // Casts straight down from 2.5 m up and 1 m outside the door, up to 8 m, skipping
            // layer 2 and triggers. Only the height comes from the hit; x and z stay the door's
            // own, and with no hit the original y stays.
            if (Physics.Raycast(pos + outward * 1f + Vector3.up * 2.5f, Vector3.down, out var hit, 8f, ~(1 << 2), QueryTriggerInteraction.Ignore)) y = hit.point.y;
            return new Vector3(pos.x, y, pos.z);
        }

        // ---------- the front (outside): signs and a light ----------

        private static void BuildFront(Venue v)
        {
            var go = new GameObject("ofb_front_" + v.Key);
            go.transform.position = v.Door;
            // Local +z points outward and local x runs along the door, so the z offsets below are
            // distances out from the door point.
            go.transform.rotation = Quaternion.LookRotation(v.Out, Vector3.up);
            var t = go.transform;
            if (v.InsideShop)
            {
                // Hank's door is the inside one: a sign in its frame, and a plain door with a handle.
                float w = WallOffset(v, 2.35f, 0f);
                Rooms.Model("OFB_StockSign", t, new Vector3(0f, 2.3f, w + 0.03f), 180f);
                float hankdoor = WallOffset(v, 1.1f, 0f);
                // Values outside ±0.6 count as no usable wall, including the -1 returned on a
                // miss, and the door is then drawn at the front's origin.
                if (hankdoor < -0.6f || hankdoor > 0.6f) hankdoor = 0f;
                Models.Prim(PrimitiveType.Cube, t, new Vector3(0f, 1.05f, hankdoor - 0.02f), new Vector3(0.95f, 2.1f, 0.05f), Models.Mat("ofb_hankdoor", new Color(0.55f, 0.52f, 0.45f), 0f, 0.3f), null, false);
                Models.Prim(PrimitiveType.Cube, t, new Vector3(0.36f, 1.0f, hankdoor - 0.06f), new Vector3(0.1f, 0.03f, 0.04f), Models.Mat("ofb_handle", new Color(0.8f, 0.8f, 0.82f), 0.8f, 0.6f), null, false);
            }
            else
            {
                // The open sign on whichever side of the door has wall to hang it on,
                // and a sale sign on the other side when there's a shop behind this
                // door to sell.
                float side = 1.5f;
                // Tries the +x side first. A result below -0.8 means no wall, or a wall well
                // behind the door, so it retries on the -x side.
                float w = WallOffset(v, 1.9f, side);
                if (w < -0.8f) { side = -1.5f; w = WallOffset(v, 1.9f, side); }
                // If both sides fail, side stays -1.5 and no open sign is made, but the light
                // below is still placed on that side.
                if (w > -0.8f)
                {
                    Rooms.Model("OFB_OpenSign", t, new Vector3(side, 1.75f, w + 0.03f), 180f);
                }
                // A venue whose whole room is the unit gets no sale sign out front.
                if (v.Biz != null && !v.Biz.WholeRoom)
                {
                    float s = WallOffset(v, 1.0f, -side);
                    // Mirrors the open sign. For example, side 1.5 puts the sale sign at x =
                    // -1.65, 0.5 m out from the wall measured at 1 m height.
                    if (s > -0.8f) SaleSign(v, t, -side * 1.1f, s + 0.5f);
                }
                // a little warmth against the night
                Models.AddPointLight(t, "OpenLight", new Vector3(side, 1.8f, w + 0.6f), 3.5f, 0.7f, new Color(0.4f, 1f, 0.5f)).shadows = LightShadows.None;
            }
            // No colliders: nothing here can be walked into.
            foreach (var c in go.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(c);
            // Kept so RefreshSale and Unload can reach this front later.
            Signs.Add(go);
        }

        // The sale sign, only while the shop behind this door is unsold.
        private static void SaleSign(Venue v, Transform t, float x, float z)
        {
            // Signs are only made for unsold shops, and RefreshSale can only toggle signs that
            // exist.
            if (v.Biz == null || v.Biz.Owned) return;
            var s = Rooms.Model("OFB_SaleSign", t, new Vector3(x, 0f, z), 180f);
            // The name is what RefreshSale searches for.
            if (s != null) s.name = "SaleSign_" + v.Key;
        }

        // When a shop is bought or sold: every copy of this venue's sale sign is shown
        // while it is unsold and hidden otherwise.
        public static void RefreshSale(Venue v)
        {
            // Searches every front; fronts of other venues have no child with this venue's name.
            foreach (var s in Signs)
            {
                if (s == null) continue;
                var t = s.transform.Find("SaleSign_" + v.Key);
                if (t != null) t.gameObject.SetActive(v.Biz != null && !v.Biz.Owned);
            }
        }

        // How far the wall is in front of a point just inside the doorway, at the given
        // height and to the given side. Negative when there's nothing there to flush against.
        private static float WallOffset(Venue v, float height, float side)
        {
            // Up crossed with Out is horizontal and square to the door. For Out = (0,0,1) it is
            // (1,0,0), so a positive side is +x.
            var tangent = Vector3.Cross(Vector3.up, v.Out).normalized;
            if (Physics.Raycast(v.Door + Vector3.up * height + tangent * side + v.Out * 2.5f,
                    -v.Out, out var hit, 3.5f, ~(1 << 2), QueryTriggerInteraction.Ignore)) return 2.5f - hit.distance;
            return -1f;
        }

        private static void Marker(Venue v)
        {
            var p = OfbCore.ShowOnMap;
            // A missing setting counts as on. Venues inside a shop never get a marker.
            if (p != null && !p.Value || v.InsideShop) return;
            // Each marker's id is a fixed prefix plus the venue key.
            var poi = new MapPOIBuilder("eldelio.openforbusiness:" + v.Key)
                .WithLabel(v.Name)
                .WithPosition(v.Door)
                .Build();
            if (poi != null) Pois.Add(poi);
        }

        public static void Unload()
        {
            // Errors are ignored so the rest of the cleanup still runs.
            if (Current != null) { try { Rooms.Teardown(Current); } catch { } }
            foreach (var s in Signs) { if (s != null) UnityEngine.Object.Destroy(s); }
            Signs.Clear();
            foreach (var p in Pois) { try { if (p != null) p.Remove(); } catch { } }
            Pois.Clear();
            Jukebox.Stop();
            Reset();
        }

        // ---------- walking inside and out ----------

        public static void Update()
        {
            // Cleared first, so the prompt disappears on any frame that returns early.
            _hint = null;
            var me = Player.Local;
            // No prompt while inside a room, during a fade, or while the counter, machine or
            // launder panel is open.
            if (me == null || Busy || Current != null || Counter.Open || Machines.Open || Launder.Open) return;
            var pos = me.transform.position;
            foreach (var v in Venues.All)
            {
                var d = pos - v.Door;
                float fy = d.y;
                d.y = 0f;
                // Within 2.2 m on the ground and 2.5 m in height. For example, 2.0 m away and 1.0
                // m above passes, but 2.3 m away does not.
                if (d.magnitude > 2.2f || Mathf.Abs(fy) > 2.5f) continue;
                // Aims at a point 1.2 m up the door rather than at its foot.
                if (!Facing(me, v.Door + Vector3.up * 1.2f)) continue;
                var no = WhyNot(me, v);
                var key = FortifyApi.UseKey;
                // Hank's door leads into the stockroom: yours once bought, otherwise
                // one to look round while it's for sale.
                var what = !v.InsideShop ? "Go into " + v.Name
                    : v.Biz != null && v.Biz.Owned ? "Go into your stockroom"
                    : "Look round the stockroom (for sale)";
                // A blocking reason takes the place of the key prompt.
                _hint = no ?? $"[{key}] " + what;
                // Only the first venue in Venues.All order that is in reach and faced is
                // considered, so only one prompt shows.
                if (no != null || !FortifyApi.KeyDown(key)) break;
                GoIn(v);
                break;
            }
        }

        // Closes the room behind you when you've been out of it for two seconds without
        // using the door, and puts you back outside if you turn up where a closed venue's
        // inside goes.
        public static void Watch()
        {
            var me = Player.Local;
            if (me == null || Busy) return;
            var pos = me.transform.position;
            if (Current != null)
            {
                // The count restarts each time the player is back inside, so only two unbroken
                // seconds outside count.
                if (!Current.InsideRoom(pos)) _outsideFor += Time.unscaledDeltaTime; else _outsideFor = 0f;
                if (_outsideFor > 2f)
                {
                    OfbCore.Log?.Msg("Open For Business: you left " + Current.Name + " without the door; closing it up.");
                    var v = Current;
                    // Current is cleared before Finish tears the room down, so nothing treats the
                    // player as inside a room that is going away.
                    Current = null;
                    Finish(v);
                }
                return;
            }
            // Standing where a venue's inside goes while it isn't built: back out its door.
            var at = Venues.At(pos);
            // A position inside a venue's room space while that room is not built.
            if (at != null && !Rooms.IsBuilt(at))
            {
                OfbCore.Log?.Msg("Open For Business: you were up where " + at.Name + "'s inside goes while it was closed; putting you back outside.");
                Teleport(at.Outside, at.Out);
            }
        }

        /// <summary>
        /// Each check is guarded on its own; the first that applies is returned, and one that
        /// throws counts as no reason. Null means the player may go in.
        /// </summary>
        private static string WhyNot(Player me, Venue v)
        {
            try { if (me.IsInVehicle) return v.Name + ": get out of the vehicle first"; } catch { }
            try { if (me.IsSkating) return v.Name + ": get off the skateboard first"; } catch { }
            try { if (me.CrimeData != null && me.CrimeData.CurrentPursuitLevel != PlayerCrimeData.EPursuitLevel.None) return v.Name + ": not with the cops on your tail"; } catch { }
            return null;
        }

        /// <summary>
        /// Uses the camera's view, or the player's body if there is no camera. A target within 0.1
        /// m counts as faced. The default 0.3 dot allows about 72 degrees either side. Any
        /// exception returns true, so facing never blocks.
        /// </summary>
        public static bool Facing(Player me, Vector3 at, float minDot = 0.3f)
        {
            try
            {
                var cam = PlayerSingleton<PlayerCamera>.Instance;
                var t = cam != null ? cam.transform : me.transform;
                var d = at - t.position;
                if (d.sqrMagnitude < 0.01f) return true;
                return Vector3.Dot(t.forward, d.normalized) > minDot;
            }
            catch { return true; }
        }

        public static void GoIn(Venue v)
        {
            if (Busy || Current != null || v == null) return;
            MelonCoroutines.Start(InRoutine(v));
        }

        public static void GoOut()
        {
            if (Busy || Current == null) return;
            MelonCoroutines.Start(OutRoutine());
        }

        /// <summary>
        /// The fade to black takes about 0.35 s, since MoveTowards covers the full range at
        /// unscaledDeltaTime / 0.35 per frame. Then the room is built and the player moved in,
        /// three frames pass under black, and the fade back takes 0.5 s. If the build throws or
        /// returns null, the player stays put, Current stays null and no welcome is given.
        /// </summary>
        private static IEnumerator InRoutine(Venue v)
        {
            Busy = true;
            _fadeText = v.Name;
            _fadeTarget = 1f;
            while (_fade < 0.99f)
            {
                _fade = Mathf.MoveTowards(_fade, 1f, Time.unscaledDeltaTime / 0.35f);
                yield return null;
            }
            Room r = null;
            try { r = Rooms.Build(v); } catch (Exception ex) { OfbCore.Log?.Error("Open For Business: couldn't open " + v.Name + " (" + ex.Message + ")."); }
            if (r != null)
            {
                // Puts the player at the room's entry point, facing world +z.
                Teleport(v.W(v.EntryLocal), Vector3.forward);
                Current = v;
                _outsideFor = 0f;
            }
            yield return null;
            yield return null;
            yield return null;
            _fadeTarget = 0f;
            while (_fade > 0.01f)
            {
                _fade = Mathf.MoveTowards(_fade, 0f, Time.unscaledDeltaTime / 0.5f);
                yield return null;
            }
            _fade = 0f;
            Busy = false;
            // Runs only when the room opened and is still current.
            if (Current == v) Welcome(v);
        }

        private static IEnumerator OutRoutine()
        {
            Busy = true;
            var v = Current;
            // The venue's area name is shown over the black while leaving.
            _fadeText = v.Area;
            _fadeTarget = 1f;
            while (_fade < 0.99f)
            {
                _fade = Mathf.MoveTowards(_fade, 1f, Time.unscaledDeltaTime / 0.35f);
                yield return null;
            }
            // The panels are closed before the move, while the screen is fully black.
            Counter.Close();
            Machines.Close();
            Launder.Close();
            Teleport(v.Outside, v.Out);
            Current = null;
            yield return null;
            yield return null;
            // The room is torn down two frames after the player has been moved outside and Current
            // cleared, still under black.
            Finish(v);
            _fadeTarget = 0f;
            while (_fade > 0.01f)
            {
                _fade = Mathf.MoveTowards(_fade, 0f, Time.unscaledDeltaTime / 0.5f);
                yield return null;
            }
            _fade = 0f;
            Busy = false;
        }

        // A line when you walk in, and a one-off "this stockroom is for sale" line
        // the first time you walk in while nobody has bought it.
        private static readonly HashSet<string> ToldForSale = new HashSet<string>();

        private static void Welcome(Venue v)
        {
            // A missing Staffed setting counts as on.
            if (v.StaffName != null && OfbCore.Staffed?.Value != false && Staff.Present(v))
            {
                // Only these five keys have a greeting; any other key says nothing.
                var line = v.Key == "arcade" ? "Dex: \"Tokens are on the machines, prizes at the counter.\""
                    : v.Key == "pizza" ? "Gino: \"Welcome to Sauerkraut Supreme. Trust me on the kraut.\""
                    : v.Key == "diner" ? "Darlene: \"Sit anywhere, hon.\""
                    : v.Key == "pisshut" ? "Earl: \"Restroom's in the back. Don't ask for the key, there isn't one.\""
                    : v.Key == "bar" ? "Bud: \"What'll it be?\""
                    : null;
                if (line != null) Counter.Say(line, 3f);
            }
            // the first time the host walks into each unsold shop, say what it costs
            // and how much it can launder
            if (v.Biz != null && !v.Biz.Owned && FortifyApi.IsHost && ToldForSale.Add(v.Key)) Counter.Say(v.Biz.WholeRoom
                ? $"This stockroom is for sale: ${v.Biz.Price:N0}. Launder up to ${v.Biz.Capacity:N0} a day through Hank's books. The board by the door has the details."
                : $"The {v.Biz.Room} out back is for sale: ${v.Biz.Price:N0}. Launder up to ${v.Biz.Capacity:N0} a day and use the room. See the door at the back.", 6f);
        }

        /// <summary>
        /// Last time FixSaved logged. It starts at -100 so the first log always passes the
        /// five-second check.
        /// </summary>
        private static float _savedToldAt = -100f;

        private static void Finish(Venue v)
        {
            Jukebox.Stop();
            try { Rooms.Teardown(v); } catch { }
            _outsideFor = 0f;
        }

        /// <summary>
        /// Facing is flattened to the ground; a vertical or zero facing such as (0,1,0) becomes
        /// world forward.
        /// </summary>
        public static void Teleport(Vector3 pos, Vector3 facing)
        {
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.01f) facing = Vector3.forward;
            try { PlayerSingleton<PlayerMovement>.Instance?.Teleport(pos, Quaternion.LookRotation(facing.normalized, Vector3.up), true); }
            catch (Exception ex) { OfbCore.Log?.Warning("Open For Business: couldn't move you (" + ex.Message + ")."); }
        }

        public static void DrawFade()
        {
            if (_fade <= 0.001f) return;
            // Covers the whole screen in black at the current fade opacity.
            FortifyApi.UiFill(new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height), new Color(0f, 0f, 0f, _fade));
            // Text appears once the fade passes 0.6 and reaches full opacity at 1. At 0.8, for
            // example, its alpha is (0.8 - 0.6) / 0.4 = 0.5.
            if (_fade > 0.6f && !string.IsNullOrEmpty(_fadeText)) FortifyApi.UiText(new Rect(0f, UnityEngine.Screen.height * 0.45f, UnityEngine.Screen.width, 50f), _fadeText, 34, new Color(1f, 0.9f, 0.6f, (_fade - 0.6f) / 0.4f), TextAnchor.MiddleCenter, true);
        }

        // A save made while you are inside a venue's room would put you where its inside
        // goes, which isn't built when the game loads. Put the save back outside its door.
        public static void FixSaved(PlayerData data)
        {
            if (data == null) return;
            try
            {
                var v = Venues.At(data.Position);
                if (v != null)
                {
                    data.Position = v.Outside;
                    // The save keeps only yaw, in degrees, taken from facing outward.
                    data.Rotation = Quaternion.LookRotation(v.Out, Vector3.up).eulerAngles.y;
                    // Logs at most once every five seconds, however often saves are made.
                    if (Time.unscaledTime - _savedToldAt > 5f) { _savedToldAt = Time.unscaledTime; OfbCore.Log?.Msg("Open For Business: saving while inside " + v.Name + "; the save has you outside its door."); }
                }
            }
            catch { }
        }

        // ---------- dev keys ----------

        private static int _devNext;

        public static void DevNext()
        {
            if (Current != null) { GoOut(); return; }
            // The counter wraps with modulo, so repeated presses cycle through every venue in
            // order.
            var v = Venues.All[_devNext % Venues.All.Count];
            _devNext++;
            // Places the player 0.4 m beyond the venue's outside spot, facing back toward the
            // door.
            Teleport(v.Outside + v.Out * 0.4f, -v.Out);
            OfbCore.Log?.Msg("Open For Business dev: at " + v.Name + "'s door.");
        }

        // Inside a venue: logs where a save made right now would put you, and whether that
        // is outside the venue's door. Outside: drops you where the last venue's inside goes
        // while it's closed, so the safety net in Watch can be seen to put you back.
        public static void DevSaveLoadTest()
        {
            var me = Player.Local;
            if (me == null || Busy) return;
            if (Current != null)
            {
                try
                {
                    var data = me.GetPlayerData();
                    var p = data?.Position ?? Vector3.zero;
                    var d = Vector3.Distance(p, Current.Outside);
                    OfbCore.Log?.Msg("Open For Business dev: a save right now would put you at (" + p.x.ToString("0.0") + ", " + p.y.ToString("0.0") + ", " + p.z.ToString("0.0") + "); outside " + Current.Name + "'s door: " + (d < 0.2f) + ".");
                }
                catch (Exception ex) { OfbCore.Log?.Warning("Open For Business dev: save test failed (" + ex.Message + ")."); }
                return;
            }
            // The venue DevNext last visited, or the first venue if DevNext has not been used.
            var v = Venues.All[Mathf.Max(0, _devNext - 1) % Venues.All.Count];
            // Dropped 0.5 m above the entry point, so Watch's check can then be seen to move the
            // player out.
            Teleport(v.W(v.EntryLocal) + Vector3.up * 0.5f, Vector3.forward);
            OfbCore.Log?.Msg("Open For Business dev: dropped you where " + v.Name + "'s inside goes while it's closed; the safety net should put you back outside.");
        }
    }
}
