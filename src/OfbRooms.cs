/*
 * Builds each venue's interior on demand and drives what the player can do inside it. Build places
 * a root at the venue's pocket position and adds primitive walls, floor and trim, models cloned
 * from glTF templates cached by name, the exit door and the venue's own and back-room furnishings.
 * It then records the room in Built and registers a shelter test. Teardown undoes all of this.
 * Update runs per call against the room for Doors.Current: it picks the best interaction spot,
 * publishes its hint and fires its action on the use key. ShelfSlots is an injected object that
 * lets the game's StorageMenu open local ItemSlots. ShelfStore creates those slots lazily and
 * carries saved contents as JSON until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;
using Player = Il2CppScheduleOne.PlayerScripts.Player;
using WoodKit;
using FybCommon;

namespace OpenForBusinessMod
{
    // Each venue's interior is a hand-made room that only exists while someone is in it.
    internal static class Rooms
    {
        /// <summary>
        /// Template per model name. A failed load is stored as null, and so is a template Unity has
        /// since destroyed; either is loaded again on the next Model call for that name.
        /// </summary>
        static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();
        /// <summary>
        /// At most one room per venue. Current and IsBuilt both read this, so a venue counts as
        /// built only after Build has finished furnishing it.
        /// </summary>
        static readonly Dictionary<Venue, Room> Built = new Dictionary<Venue, Room>();

        /// <summary>
        /// Minimum cosine between the gaze and the direction to a spot, so roughly within 75
        /// degrees of straight ahead.
        /// </summary>
        const float AimDot = 0.25f;
        /// <summary>
        /// Within this horizontal distance a spot stays usable even when the player is not looking
        /// at it.
        /// </summary>
        const float NearM = 0.8f;

        static string _hint;
        public static string Hint => _hint;
        /// <summary>
        /// Null when no door is current or that venue's room has not been built.
        /// </summary>
        public static Room Current => Doors.Current != null && Built.TryGetValue(Doors.Current, out Room r) ? r : null;
        public static bool IsBuilt(Venue v) => v != null && Built.ContainsKey(v);

        // An environment model from the pack, instanced into a room.
        public static GameObject Model(string name, Transform parent, Vector3 local, float yaw = 0f)
        {
            // Loads on a cache miss, and also when the cached entry is null, so a model that
            // failed once is tried again on each call.
            if (!Templates.TryGetValue(name, out GameObject t) || t == null)
            {
                try { t = GltfLoader.LoadEmbedded(name + ".glb", Models.Root); }
                catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: model {name} ({e.Message})."); t = null; }
                Templates[name] = t;
            }
            // A missing model yields null, so callers must handle a null return.
            if (t == null) return null;
            var g = UnityEngine.Object.Instantiate(t);
            g.name = name;
            // Always switch the clone on: the template is kept as a hidden prefab and a clone can wake disabled.
            g.SetActive(true);
            // Passing false keeps the clone's local values, so the position and yaw set below are
            // relative to the parent.
            g.transform.SetParent(parent, false);
            g.transform.localPosition = local;
            g.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            return g;
        }

        // Gives a model's meshes a solid stand-in collider, so nobody can walk through the furniture.
        public static void Solid(GameObject g, float shrink = 0.04f)
        {
            // Any exception while measuring leaves the model without a collider rather than
            // failing the caller.
            try
            {
                var rs = g.GetComponentsInChildren<Renderer>(true);
                if (rs.Length == 0) return;
                // All corners are brought into g's own space, so the box is expressed in the same
                // space as the collider added to g.
                var w2l = g.transform.worldToLocalMatrix;
                bool any = false;
                Bounds total = default;
                foreach (var r in rs)
                {
                    var mf = r.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null) continue;
                    var b = mf.sharedMesh.bounds;
                    // Maps a mesh's own space into g's local space, so child offsets, rotations
                    // and scales are included.
                    var toLocal = w2l * r.transform.localToWorldMatrix;
                    // The three bits of i choose the sign on each axis. For example, i = 5 (binary
                    // 101) gives the corner at +x, -y, +z of the mesh bounds.
                    for (int i = 0; i < 8; i++)
                    {
                        var corner = b.center + Vector3.Scale(b.extents,
                            new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1));
                        var p = toLocal.MultiplyPoint3x4(corner);
                        // The first corner seeds a zero-size box. Encapsulating into a default
                        // Bounds would otherwise drag the origin into the total.
                        if (!any) { total = new Bounds(p, Vector3.zero); any = true; }
                        else total.Encapsulate(p);
                    }
                }
                if (!any) return;
                // Only width and depth are shrunk, and height is kept. A 1.2 × 0.9 × 0.6 box with
                // the default 0.04 becomes 1.16 × 0.9 × 0.56.
                Vector3 s = total.size - new Vector3(shrink, 0f, shrink);
                // A model 5 cm or less across on either horizontal axis gets no collider at all.
                if (s.x > 0.05f && s.z > 0.05f)
                {
                    var c = g.AddComponent<BoxCollider>();
                    c.center = total.center;
                    c.size = s;
                }
            }
            catch { }
        }

        /// <summary>
        /// Each stage sits in its own try, so a broken shell, door or furnishing is only logged and
        /// the rest of the room still gets built.
        /// </summary>
        public static Room Build(Venue v)
        {
            // A recorded room whose root has been destroyed is rebuilt and replaces the old entry.
            if (Built.TryGetValue(v, out Room existing) && existing.Root != null) return existing;
            var r = new Room(v);
            r.Root = new GameObject("ofb_" + v.Key);
            r.Root.transform.position = v.Pocket;

            try { Shell(r); } catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: {v.Name}'s walls ({e.Message})."); }

            // Every room gets its own real door to the street.
            try { Model("OFB_DoorExit", r.Root.transform, new Vector3(0f, 0f, -v.HZ + 0.12f), 180f); } catch { }
            // The exit spot is 0.4 m inside the front wall with a 1.9 m reach. Its hint text is
            // rebuilt each time it is asked for, so it picks up the current key binding.
            r.Spot(0f, -v.HZ + 0.4f, 1.9f, () => $"[{FortifyApi.UseKey}] {v.Exit}", Doors.GoOut);

            try { v.Furnish?.Invoke(r); } catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: {v.Name}'s furniture ({e.Message})."); }

            // A venue with a business furnishes its back room too.
            if (v.Biz != null)
            {
                try { Fronts.FurnishBack(r, v.Biz); }
                catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: {v.Biz.Name}'s {v.Biz.Room} ({e.Message})."); }
            }

            // Recorded only after furnishing, so IsBuilt and Current report nothing while the room
            // is still being assembled.
            Built[v] = r;
            // The shelter is keyed by the same name as the root object, and Teardown removes it
            // under that name.
            FortifyApi.AddShelter("ofb_" + v.Key, (Vector3 p) => v.InsideRoom(p));
            try { Staff.Show(v); } catch { }
            return r;
        }

        public static void Teardown(Venue v)
        {
            if (v == null) return;
            // Hiding staff and removing the shelter happen even when no room was recorded for the
            // venue.
            try { Staff.Hide(v); } catch { }
            FortifyApi.RemoveShelter("ofb_" + v.Key);
            if (!Built.TryGetValue(v, out Room r)) return;
            Built.Remove(v);
            // Destroying the root also removes every wall, model and spot object parented under
            // it.
            try { if (r.Root != null) UnityEngine.Object.Destroy(r.Root); } catch { }
        }

        public static void TeardownAll()
        {
            // Copies the keys first, because Teardown removes entries from Built while the loop is
            // still running.
            var ks = new List<Venue>(Built.Keys);
            foreach (var v in ks) Teardown(v);
            Built.Clear();
        }

        /// <summary>
        /// Material keys get the "ofb_" prefix, keeping them apart from other users of Models.Mat.
        /// </summary>
        static Material Mat(string key, Color c, float smooth = 0.25f) => Models.Mat("ofb_" + key, c, 0f, smooth);

        // A light strip lit from the inside.
        static Material Glow(string key, Color c) => Models.Mat("ofb_glow_" + key, c, 0f, 0.5f, c * 2.2f);

        /// <summary>
        /// Room-local layout: floor top at y = 0, side walls outside x = ±HX, front wall outside z
        /// = -HZ, back wall outside z = BackZ.
        /// </summary>
        static void Shell(Room r)
        {
            var v = r.V;
            var t = r.Root.transform;
            const float thick = 0.3f, skirtH = 0.12f;
            float H = v.H, backZ = v.BackZ;
            // For example, HZ = 5 and BackZ = 8 give a depth of 13 and a midZ of 1.5.
            float depth = backZ + v.HZ;                       // the room's depth, back wall to front wall
            float midZ = (backZ - v.HZ) * 0.5f;

            var wall = Mat(v.Key + "_wall", v.Wall, 0.15f);
            var trim = Mat(v.Key + "_trim", v.Trim, 0.4f);
            var floor = Mat(v.Key + "_floor", v.Floor, 0.3f);

            // The floor is a pad, tiled over with the venue's floor model when it has one.
            Models.Prim(PrimitiveType.Cube, t, new Vector3(0, -0.25f, midZ),
                new Vector3(v.HX * 2f + 2f * thick, 0.5f, depth + 2f * thick), floor, null, true);
            if (v.FloorTile != null)
            {
                const float tile = 4f;
                // Tile count is width over 4 m, rounded, with a minimum of 1. HX = 5 gives 10 / 4
                // = 2.5, which rounds to 2 tiles of 5 m, each scaled by 1.25. Tiles cover only z
                // from -HZ to HZ, not as far as BackZ.
                int nx = Mathf.Max(1, Mathf.RoundToInt(v.HX * 2f / tile));
                int nz = Mathf.Max(1, Mathf.RoundToInt(v.HZ * 2f / tile));
                float tx = v.HX * 2f / nx, tz = v.HZ * 2f / nz;
                for (int i = 0; i < nx; i++)
                    for (int k = 0; k < nz; k++)
                    {
                        // Each tile sits 6 mm above the pad's top, centred in its cell.
                        var tl = Model(v.FloorTile, t, new Vector3(-v.HX + tx * (i + 0.5f), 0.006f, -v.HZ + tz * (k + 0.5f)));
                        if (tl != null) tl.transform.localScale = new Vector3(tx / tile, 1f, tz / tile);
                    }
            }

            // Ceiling.
            Models.Prim(PrimitiveType.Cube, t, new Vector3(0, H + 0.15f, midZ),
                new Vector3(v.HX * 2f + 2f * thick, 0.3f, depth + 2f * thick), Mat("ceiling", new Color(0.82f, 0.82f, 0.80f), 0.1f), null, true);

            // Side walls and the front wall.
            foreach (float sx in new[] { -1f, 1f })
                Models.Prim(PrimitiveType.Cube, t, new Vector3(sx * (v.HX + thick / 2f), H / 2f, midZ),
                    new Vector3(thick, H, depth + 2f * thick), wall, null, true);
            // The front wall sits wholly outside z = -HZ, so the inner face is flush with the room
            // edge.
            Models.Prim(PrimitiveType.Cube, t, new Vector3(0, H / 2f, -v.HZ - thick / 2f),
                new Vector3(v.HX * 2f + 2f * thick, H, thick), wall, null, true);

            // Back wall.
            Models.Prim(PrimitiveType.Cube, t, new Vector3(0, H / 2f, backZ + thick / 2f),
                new Vector3(v.HX * 2f + 2f * thick, H, thick), wall, null, true);

            // Skirting and trim.
            foreach (float sx in new[] { -1f, 1f })
            {
                // Skirting and dado trim along each side wall, set 1 cm in from the wall face and
                // running the full depth.
                Models.Prim(PrimitiveType.Cube, t, new Vector3(sx * (v.HX - 0.01f), skirtH / 2f, midZ),
                    new Vector3(0.03f, skirtH, depth), Mat("skirt", new Color(0.12f, 0.11f, 0.1f), 0.3f), null, false);
                Models.Prim(PrimitiveType.Cube, t, new Vector3(sx * (v.HX - 0.01f), 1.05f, midZ),
                    new Vector3(0.025f, 0.1f, depth), trim, null, false);
            }

            // Trim and skirting along the front wall, either side of the exit door.
            const float halfGap = 0.8f;
            // Leaves a 1.6 m gap centred on x = 0 for the exit door. HX = 4 gives two 3.2 m strips
            // centred at x = ±2.4, and HX of 0.81 or less gives none.
            float stripW = v.HX - halfGap;
            if (stripW > 0.01f)
            {
                foreach (float sx in new[] { -1f, 1f })
                {
                    float gx = sx * (halfGap + stripW / 2f);
                    Models.Prim(PrimitiveType.Cube, t, new Vector3(gx, 1.05f, -v.HZ + 0.01f), new Vector3(stripW, 0.1f, 0.025f), trim, null, false);
                    Models.Prim(PrimitiveType.Cube, t, new Vector3(gx, 0.06f, -v.HZ + 0.01f), new Vector3(stripW, 0.12f, 0.03f),
                        Mat("skirt", new Color(0.12f, 0.11f, 0.1f), 0.3f), null, false);
                }
            }

            // An arcade gets neon strips along both side walls.
            if (v.Key == "arcade")
            {
                // The arcade is chosen by its key. Its two strip colours run from z = -HZ to HZ at
                // 3.1 m and 3.3 m.
                var pink = Glow("arcade_neon", new Color(1f, 0.2f, 0.6f));
                var blue = Glow("arcade_neon2", new Color(0.1f, 0.85f, 1f));
                foreach (float sx in new[] { -1f, 1f })
                {
                    Models.Prim(PrimitiveType.Cube, t, new Vector3(sx * (v.HX - 0.02f), 3.10f, 0f), new Vector3(0.03f, 0.05f, v.HZ * 2f), pink, null, false);
                    Models.Prim(PrimitiveType.Cube, t, new Vector3(sx * (v.HX - 0.02f), 3.30f, 0f), new Vector3(0.03f, 0.05f, v.HZ * 2f), blue, null, false);
                }
            }

            // A venue with a back room gets a wall with a doorway onto it.
            if (v.Biz != null && !v.Biz.WholeRoom)
            {
                // The partition stands at z = HZ, with the back room beyond it out to BackZ.
                float dx = v.Biz.DoorX;            // doorway centre along X
                const float doorW = 1.3f, doorH = 2.3f;
                float zMain = v.HZ;
                // Widths of the wall pieces either side of the doorway. HX = 5 and DoorX = 2 give
                // leftW = 2 - 0.65 + 5 = 6.35 and rightW = 5 - 2.65 = 2.35.
                float leftW = dx - doorW / 2f - -v.HX, rightW = v.HX - (dx + doorW / 2f);
                if (leftW > 0.01f) Models.Prim(PrimitiveType.Cube, t, new Vector3(-v.HX + leftW / 2f, H / 2f, zMain), new Vector3(leftW, H, thick), wall, null, true);
                if (rightW > 0.01f) Models.Prim(PrimitiveType.Cube, t, new Vector3(v.HX - rightW / 2f, H / 2f, zMain), new Vector3(rightW, H, thick), wall, null, true);
                // Lintel filling the wall above the 2.3 m doorway up to the ceiling height H.
                Models.Prim(PrimitiveType.Cube, t, new Vector3(dx, (H + doorH) / 2f, zMain), new Vector3(doorW, H - doorH, thick), wall, null, true);
                if (leftW > 0.01f) Models.Prim(PrimitiveType.Cube, t, new Vector3(-v.HX + leftW / 2f, 1.05f, zMain - thick / 2f - 0.01f), new Vector3(leftW, 0.1f, 0.025f), trim, null, false);
                if (rightW > 0.01f) Models.Prim(PrimitiveType.Cube, t, new Vector3(v.HX - rightW / 2f, 1.05f, zMain - thick / 2f - 0.01f), new Vector3(rightW, 0.1f, 0.025f), trim, null, false);

                // The door itself, with its handle.
                var bd = new GameObject("BackDoor");
                bd.transform.SetParent(t, false);
                // The door's pivot is at the doorway's left edge, and its panel, handle and plate
                // are offset from there, so turning this object swings the door on that edge.
                bd.transform.localPosition = new Vector3(dx - doorW / 2f + 0.03f, 0f, zMain);
                Models.Prim(PrimitiveType.Cube, bd.transform, new Vector3(doorW / 2f - 0.03f, doorH / 2f, 0f), new Vector3(doorW - 0.08f, doorH - 0.04f, 0.06f),
                    Mat("backdoor", new Color(0.35f, 0.22f, 0.12f), 0.35f), null, true);
                Models.Prim(PrimitiveType.Cube, bd.transform, new Vector3(doorW - 0.2f, 1.05f, -0.06f), new Vector3(0.12f, 0.03f, 0.05f), Mat("handle", new Color(0.8f, 0.8f, 0.82f), 0.8f), null, false);
                // A staff plate on the door.
                Models.Prim(PrimitiveType.Cube, bd.transform, new Vector3(doorW / 2f, doorH - 0.55f, -0.035f), new Vector3(0.5f, 0.14f, 0.01f), Mat("staffplate", new Color(0.9f, 0.88f, 0.8f), 0.4f), null, false);
                // Stored before ApplyDoor, which works on the room it is given.
                r.BackDoor = bd;
                Fronts.ApplyDoor(r);

                // The back room's floor.
                Models.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.004f, v.HZ + v.Biz.Depth / 2f + thick / 2f), new Vector3(v.HX * 2f, 0.01f, v.Biz.Depth - thick), Mat("concrete", new Color(0.46f, 0.46f, 0.44f), 0.15f), null, false);
            }
        }

        /// <summary>
        /// The hint is cleared first, so it stays empty on any call that returns early, including
        /// during door transitions or while any menu is open.
        /// </summary>
        public static void Update()
        {
            _hint = null;
            var r = Current;
            if (r == null || Doors.Busy || Counter.Open || Machines.Open || Launder.Open || ShelfStore.AnyOpen)
                return;
            var p = Player.Local;
            if (p == null) return;

            Transform cam = null;
            try { cam = PlayerSingleton<PlayerCamera>.Instance?.transform; } catch { }
            // Without a camera, the eye is taken as 1.6 m above the player's feet and the gaze as
            // the body's facing.
            Vector3 eye = cam != null ? cam.position : p.transform.position + Vector3.up * 1.6f;
            Vector3 gaze = cam != null ? cam.forward : p.transform.forward;

            Spot best = null;
            float bestD = float.MaxValue;
            foreach (var s in r.Spots)
            {
                // Offsets are added to Pocket without rotation, which matches the root, whose
                // rotation is never set.
                Vector3 wp = r.V.Pocket + s.L;
                var diff = wp - p.transform.position;
                // Reach is measured horizontally only, so eye height and floor height do not
                // matter.
                diff.y = 0f;
                float d = diff.magnitude;
                if (d > s.R) continue;
                var toIt = wp - eye;
                // The aim is the cosine between gaze and target. A target within 0.1 m of the eye
                // counts as dead ahead.
                float aim = toIt.sqrMagnitude < 0.01f ? 1f : Vector3.Dot(gaze, toIt.normalized);
                if (aim < AimDot && d > NearM) continue;
                // Lower is better. A spot 1.0 m away with aim 0.9 scores 0.1 and beats one 0.5 m
                // away with aim 0.2, which scores 0.3. The second is still allowed because it is
                // within NearM.
                float score = d - aim;
                if (score < bestD) { bestD = score; best = s; }
            }
            if (best == null) return;

            string h = null;
            try { h = best.Hint?.Invoke(); } catch { }
            // An empty or null hint makes the chosen spot inert for this call: nothing is shown
            // and Use is not fired.
            if (string.IsNullOrEmpty(h)) return;
            _hint = h;

            // An action fires only on a call where its hint is also being shown.
            if (!FortifyApi.KeyDown(FortifyApi.UseKey)) return;
            try { best.Use?.Invoke(); }
            catch (Exception e) { OfbCore.Log?.Warning("Open For Business: " + e.Message); }
        }
    }

    // A storage-entity doppelgänger: enough of the StorageEntity surface for the game's own
    // StorageMenu to open and drive it, backed by plain ItemSlots instead of a networked
    // container. The constructor body must run, or the native base object is never allocated.
    public class ShelfSlots : Il2CppSystem.Object
    {
        /// <summary>
        /// Created on first access through ItemSlots, so the counting methods treat a never-touched
        /// list as empty.
        /// </summary>
        private Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemSlot> _slots;
        public Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemSlot> ItemSlots
        {
            get => _slots ?? (_slots = new Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemSlot>());
            set => _slots = value;
        }

        /// <summary>
        /// Wraps an existing native object rather than allocating a new one.
        /// </summary>
        public ShelfSlots(IntPtr ptr) : base(ptr) { }
        public ShelfSlots() : base(ClassInjector.DerivedConstructorPointer<ShelfSlots>())
        { ClassInjector.DerivedConstructorBody(this); }

        /// <summary>
        /// Out-of-range or missing indices give null, so the setters below silently do nothing.
        /// </summary>
        private Il2CppScheduleOne.ItemFramework.ItemSlot At(int i) => _slots == null || i < 0 || i >= _slots.Count ? null : _slots[i];

        /// <summary>
        /// The connection is ignored. A null instance empties the slot.
        /// </summary>
        public void SetStoredInstance(Il2CppFishNet.Connection.NetworkConnection conn, int itemSlotIndex, Il2CppScheduleOne.ItemFramework.ItemInstance instance)
        {
            var s = At(itemSlotIndex);
            if (s == null) return;
            if (instance != null) s.SetStoredItem(instance, true); else s.ClearStoredInstance(true);
        }

        public void SetItemSlotQuantity(int itemSlotIndex, int quantity) => At(itemSlotIndex)?.SetQuantity(quantity, true);

        /// <summary>
        /// Unlocking ignores the owner and reason, because RemoveLock takes neither.
        /// </summary>
        public void SetSlotLocked(Il2CppFishNet.Connection.NetworkConnection conn, int itemSlotIndex, bool locked, Il2CppFishNet.Object.NetworkObject lockOwner, string lockReason)
        {
            var s = At(itemSlotIndex);
            if (s == null) return;
            if (locked) s.ApplyLock(lockOwner, lockReason, true); else s.RemoveLock(true);
        }

        public void SetSlotFilter(Il2CppFishNet.Connection.NetworkConnection conn, int itemSlotIndex, Il2CppScheduleOne.ItemFramework.SlotFilter filter) => At(itemSlotIndex)?.SetPlayerFilter(filter, true);

        // The game syncs slot contents to clients here; ours are local, so it is a no-op.
        public void SendItemSlotDataToClient(Il2CppFishNet.Connection.NetworkConnection conn) { }

        /// <summary>
        /// Null slots count as zero.
        /// </summary>
        public int GetQuantitySum()
        {
            int n = 0;
            if (_slots != null)
                for (int i = 0; i < _slots.Count; i++) n += _slots[i]?.Quantity ?? 0;
            return n;
        }

        /// <summary>
        /// Sums instance quantities across every slot whose item ID matches exactly.
        /// </summary>
        public int GetQuantityOfItem(string id)
        {
            int n = 0;
            if (_slots != null)
                for (int i = 0; i < _slots.Count; i++)
                {
                    var inst = _slots[i]?.ItemInstance;
                    if (inst != null && inst.ID == id) n += inst.Quantity;
                }
            return n;
        }

        public int GetNonEmptySlotCount()
        {
            int n = 0;
            if (_slots != null)
                for (int i = 0; i < _slots.Count; i++)
                    if (_slots[i]?.ItemInstance != null) n++;
            return n;
        }

        /// <summary>
        /// Returns the lowest-index slot holding the ID, or null.
        /// </summary>
        public Il2CppScheduleOne.ItemFramework.ItemSlot GetFirstSlotContaining(string id)
        {
            if (_slots != null)
                for (int i = 0; i < _slots.Count; i++)
                {
                    var inst = _slots[i]?.ItemInstance;
                    if (inst != null && inst.ID == id) return _slots[i];
                }
            return null;
        }
    }

    // One piece of player storage on a venue, backed by a ShelfSlots owner of plain ItemSlots.
    internal sealed class ShelfStore
    {
        private ShelfSlots _owner;   // the backing store the game talks to
        /// <summary>
        /// A view of the same native object through the interface type that ItemSlot and
        /// StorageMenu take.
        /// </summary>
        private Il2CppScheduleOne.ItemFramework.IItemSlotOwner _iface;
        private Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemSlot> _slots;
        private string _pending;     // contents from a save, applied once the slots exist
        public string Name;

        /// <summary>
        /// True while any StorageMenu is open, not only one for this store. An exception reads as
        /// closed.
        /// </summary>
        public static bool AnyOpen
        {
            get
            {
                try
                {
                    var m = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance;
                    return m != null && m.IsOpen;
                }
                catch { return false; }
            }
        }

        // The slot count is capped by the game's MAX_SLOTS and by the StorageMenu's slot widgets.
        public static int Capacity()
        {
            // Smallest of 20, the game's MAX_SLOTS and the menu's widget count. MAX_SLOTS 30 and
            // 16 widgets give 16.
            int cap = 20;
            try { int m = Il2CppScheduleOne.Storage.StorageEntity.MAX_SLOTS; if (m > 0) cap = Math.Min(cap, m); } catch { }
            try
            {
                var slots = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance?.SlotsUIs;
                if (slots != null && slots.Length > 0) cap = Math.Min(cap, slots.Length);
            }
            catch { }
            return cap;
        }

        /// <summary>
        /// Idempotent while slots exist. After Clear or Load, the next call builds a fresh owner
        /// and slot list.
        /// </summary>
        private void Ensure()
        {
            if (_slots != null) return;
            _owner = new ShelfSlots();
            _iface = new Il2CppScheduleOne.ItemFramework.IItemSlotOwner(_owner.Pointer);
            _slots = _owner.ItemSlots;
            int n = Capacity();
            for (int i = 0; i < n; i++)
            {
                var s = new Il2CppScheduleOne.ItemFramework.ItemSlot();
                s.SetSlotOwner(_iface);
                // Each new slot is tied to this owner before it joins the list.
                if (!_slots.Contains(s)) _slots.Add(s);
            }
            if (!string.IsNullOrEmpty(_pending))
            {
                try
                {
                    if (Il2CppScheduleOne.Persistence.Datas.ItemSet.TryDeserialize(_pending, out var ds) && ds != null)
                        ds.LoadTo(_slots);
                    else
                        OfbCore.Log?.Warning("Open For Business: " + Name + "'s contents couldn't be read.");
                }
                catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: {Name}'s contents couldn't be read ({e.Message})."); }
            }
            // Saved data is consumed even when it could not be read, so unreadable contents are
            // dropped rather than retried.
            _pending = null;
        }

        public int Used()
        {
            if (_slots == null) return 0;
            int n = 0;
            for (int i = 0; i < _slots.Count; i++) if (_slots[i]?.ItemInstance != null) n++;
            return n;
        }

        /// <summary>
        /// Ensure runs first, so saved contents are in the slots before the menu shows them. The
        /// subtitle reads, for example, "3 of 16 slots used". Nothing happens if a menu is already
        /// open.
        /// </summary>
        public void Open()
        {
            try
            {
                Ensure();
                var m = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance;
                if (m != null && !m.IsOpen) m.Open(_iface, Name, Used() + " of " + _slots.Count + " slots used");
            }
            catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: couldn't open {Name} ({e.Message})."); }
        }

        public string Serialize()
        {
            // Storage that was never opened hands back its saved JSON unchanged, so its contents
            // survive another save.
            if (_slots == null) return _pending ?? "";
            try { return new Il2CppScheduleOne.Persistence.Datas.ItemSet(_slots).GetJSON(); }
            catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: couldn't write {Name}'s contents ({e.Message})."); return "";}
        }

        /// <summary>
        /// Dropping the live slots means the next Ensure rebuilds them from this JSON.
        /// </summary>
        public void Load(string json)
        {
            Clear();
            _pending = json;
        }

        public void Clear()
        {
            // Empty each slot before dropping the references.
            if (_slots != null)
            {
                // Each slot is emptied individually, and a failing slot does not stop the rest.
                for (int i = 0; i < _slots.Count; i++)
                {
                    try { _slots[i]?.ClearStoredInstance(true); } catch { }
                }
            }
            // Clears any pending JSON too, so a Clear on its own leaves the store empty when it is
            // next opened.
            _owner = null; _iface = null; _slots = null; _pending = null;
        }
    }

    // A point on the floor the player can act on, and the words to show.
    internal sealed class Spot
    {
        /// <summary>
        /// Offset from the venue's pocket position in room-local metres.
        /// </summary>
        public Vector3 L;
        /// <summary>
        /// Horizontal reach in metres.
        /// </summary>
        public float R = 1.6f;
        /// <summary>
        /// Returning null or empty hides the spot for that call and disables its Use.
        /// </summary>
        public Func<string> Hint;
        public Action Use;
    }
}
