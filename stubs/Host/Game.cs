// The host stand-in: the game with MelonLoader, running the mod. It loads the mod through its
// MelonInfo attribute, runs the frame loop, builds the town, loads and saves slots, and takes
// one typed command a line. Tests drive the same class through Run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI;
using MelonLoader;
using S1API.GameTime;
using S1API.Map;
using S1API.PhoneApp;
using UnityEngine;

namespace Host
{
    public sealed class Game
    {
        /// <summary>
        /// Every frame here lasts exactly 1/60 s, so Time and any timer the mod keeps advance in
        /// even steps, while Unity's frame time in the game varies with load. FixedDt equals
        /// Unity's default fixed timestep of 0.02 s, so three frames here (0.05 s) give two or
        /// three fixed steps, with the accumulator carrying the remainder.
        /// </summary>
        private const float Dt = 1f / 60f, FixedDt = 0.02f;
        private static MelonMod _mod;
        private static Game _current;
        private static float _fixedAcc;
        private static string _slot;
        private static string _lastHint;
        private static readonly List<GameObject> Town = new List<GameObject>();

        private readonly StringBuilder _out = new StringBuilder();
        private readonly Dictionary<string, int> _sounds = new Dictionary<string, int>();
        private readonly string _dir;

        private static string _boot;
        /// <summary>What starting the mod printed (it starts once a process).</summary>
        public string Boot => _boot;
        public bool Exited { get; private set; }
        /// <summary>The mod, as MelonLoader loaded it.</summary>
        public static MelonMod Mod => _mod;

        /// <param name="dir">The game's folder: saves/ and UserData/ live under it.</param>
        public Game(string dir = null)
        {
            _dir = Path.GetFullPath(dir ?? Directory.GetCurrentDirectory());
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
            _current = this;
            if (_mod == null) { Start(); _boot = Flush(); }
            else if (Player.Local != null) Quit();
            // A new session: the host's switches back to their defaults, no business of the game's owned.
            FortifyApi.IsGuest = false;
            FortifyApi.DevKeys = false;
            Business.OwnedBusinesses.Clear();
            Flush();
        }

        private static void Start()
        {
            MelonLogger.Output += l => _current?.Line(l);
            FortifyApi.Notified += (t, b) => _current?.Line("notify: " + t + " | " + b);
            FortifyApi.MenuChanged += (n, open) => _current?.Line("menu: " + (open ? "open " : "closed ") + n);
            StorageMenu.Changed += s => _current?.Line("storage: " + s);
            AudioSource.Played += n => _current?.Sound(n);
            MoneyManager.Instance = new MoneyManager();
            Singleton<StorageMenu>.Instance = new StorageMenu();
            // MelonLoader's way: every assembly in the mods folder, the first with a MelonInfo.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f))
            {
                // Only the first assembly that loads as a mod is taken, in file-name order and
                // from the host's own folder, and assemblies that fail to load are skipped.
                // MelonLoader loads every mod it finds in the game's Mods folder.
                try { _mod = MelonMod.Load(Assembly.Load(AssemblyName.GetAssemblyName(file))); }
                catch { }
                if (_mod != null) break;
            }
            if (_mod == null) { _current.Line("no mod found"); return; }
            // Only OnInitializeMelon runs here. MelonLoader also calls OnLateInitializeMelon once
            // start-up is done, and OnSceneWasLoaded and OnSceneWasInitialized whenever Unity
            // loads a scene; this host never calls any of these.
            _mod.OnInitializeMelon();
        }

        private void Line(string s) => _out.AppendLine(s);
        private void Sound(string n) => _sounds[n] = _sounds.TryGetValue(n, out var c) ? c + 1 : 1;

        private string Flush()
        {
            foreach (var s in _sounds) _out.AppendLine("sound: " + s.Key + (s.Value > 1 ? " x" + s.Value : ""));
            _sounds.Clear();
            string h = FortifyApi.FrameHint;
            if (h != _lastHint) { _lastHint = h; _out.AppendLine("hint: " + (h ?? "(none)")); }
            var r = _out.ToString();
            _out.Clear();
            return r;
        }

        /// <summary>Runs one command and returns what it printed.</summary>
        public string Run(string line)
        {
            _current = this;
            // What follows '#' on a line is a note, as in the README's example.
            var a = (line ?? "").Split('#')[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            try { Command(a[0].ToLowerInvariant(), a.Skip(1).ToArray()); }
            catch (Exception ex) { Line("error: " + ex.Message); }
            return Flush();
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);

        private void Command(string c, string[] a)
        {
            bool inGame = Player.Local != null;
            if (!inGame && c != "load" && c != "help" && c != "exit" && c != "set" && c != "wait")
            { Line("not in a game: load first"); return; }
            switch (c)
            {
                case "load": Load(a.Length > 0 ? a[0] : "test"); break;
                case "save": Save(); break;
                case "quit": Quit(); break;
                case "tp":
                    PlayerSingleton<PlayerMovement>.Instance.Teleport(new Vector3(F(a[0]), F(a[1]), F(a[2])),
                        Quaternion.Euler(0f, a.Length > 3 ? F(a[3]) : Player.Local.transform.rotation.eulerAngles.y, 0f), true);
                    Frames(1); break;
                case "look": Look(new Vector3(F(a[0]), F(a[1]), F(a[2]))); Frames(1); break;
                case "press":
                    var keys = a.Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToList();
                    foreach (var k in keys) UnityEngine.Input.Press(k);
                    Frames(1);
                    foreach (var k in keys) UnityEngine.Input.Release(k);
                    Frames(1); break;
                case "hold": UnityEngine.Input.Hold((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true)); break;
                case "release": UnityEngine.Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true)); break;
                case "click": UnityEngine.Input.Click(0); Frames(2); break;
                case "button":
                    string label = string.Join(" ", a);
                    FortifyApi.Click(label);
                    Frames(1);
                    if (!FortifyApi.Drawn.Contains("[" + label + "]")) Line(FortifyApi.Drawn.Contains("[" + label + "] (off)") ? "button " + label + " is off" : "no button " + label);
                    Frames(1); break;
                case "wait": Frames(Mathf.RoundToInt(F(a[0]) / Dt)); break;
                case "clock": TimeManager.TotalMinutes += int.Parse(a[0]); Frames(1); break;
                case "cash": MoneyManager.Instance.SetCash(F(a[0])); Frames(1); break;
                case "bank": MoneyManager.Instance.SetOnline(F(a[0])); Frames(1); break;
                case "health": Player.Local.Health.CurrentHealth = F(a[0]); Frames(1); break;
                case "equip": PlayerSingleton<PlayerInventory>.Instance.EquippedIndex = int.Parse(a[0]) - 1; Frames(1); break;
                case "store": Store(int.Parse(a[0])); Frames(1); break;
                case "player":
                    var p = Player.Local;
                    p.IsInVehicle = a[0] == "vehicle";
                    p.IsSkating = a[0] == "skate";
                    p.CrimeData.CurrentPursuitLevel = a[0] == "wanted" ? PlayerCrimeData.EPursuitLevel.Arresting : PlayerCrimeData.EPursuitLevel.None;
                    Frames(1); break;
                case "guest": FortifyApi.IsGuest = a[0] == "on"; Frames(1); break;
                case "dev": FortifyApi.DevKeys = a[0] == "on"; Frames(1); break;
                case "set": Line(MelonPreferences.Set(a[0], a[1], a[2]) ? "set " + a[0] + "." + a[1] + " = " + a[2] : "no setting " + a[0] + "." + a[1]); if (inGame) Frames(1); break;
                case "business":
                    Business.OwnedBusinesses.Add(new Business { PropertyName = string.Join(" ", a.Take(a.Length - 1)), LaunderCapacity = F(a[^1]) });
                    Frames(1); break;
                case "status": Status(); break;
                case "screen":
                    foreach (var d in FortifyApi.Drawn) Line(d);
                    Line("hint: " + (FortifyApi.FrameHint ?? "(none)")); break;
                case "phone": Phone(a.Length == 0 || a[0] != "close"); break;
                case "map": foreach (var m in MapPOI.All) Line("marker: " + m.Label + " at " + V(m.Position)); if (MapPOI.All.Count == 0) Line("no markers"); break;
                case "npcs": Npcs(); break;
                case "near": Near(a.Length > 0 ? F(a[0]) : 6f); break;
                case "help": Line("commands: load [SLOT], save, quit, tp X Y Z [YAW], look X Y Z, press KEY..., hold KEY, release KEY, click, button LABEL, wait SECONDS, clock MINUTES, cash N, bank N, health N, equip N, store N, player free/vehicle/skate/wanted, guest on/off, dev on/off, set CATEGORY ENTRY VALUE, business NAME CAPACITY, status, screen, phone [close], map, npcs, near [R], help, exit"); break;
                case "exit": if (inGame) Quit(); Exited = true; break;
                default: Line("unknown command " + c + " (help lists them)"); break;
            }
        }

        /// <summary>Runs frames: time, fixed steps, the mod's hooks, coroutines, the game's own work, drawing.</summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                UnityEngine.Time.Advance(Dt);
                for (_fixedAcc += Dt; _fixedAcc >= FixedDt; _fixedAcc -= FixedDt)
                {
                    // Physics steps here before the mod's OnFixedUpdate. Unity runs the scripts'
                    // FixedUpdate first and its internal physics step after it, so forces or
                    // positions a mod sets in its fixed update reach the simulation one step later
                    // here than in the game.
                    Physics.Simulate(FixedDt);
                    _mod.OnFixedUpdate();
                }
                _mod.OnUpdate();
                MelonCoroutines.Tick();
                Singleton<StorageMenu>.Instance.HostUpdate();
                _mod.OnLateUpdate();
                FortifyApi.BeginFrame();
                // OnGUI is called once a frame here. Unity calls OnGUI several times a frame: at
                // least once for the layout event, once for the repaint, and once more per input
                // event. Code that counts calls or changes state in OnGUI therefore runs fewer
                // times here than in the game.
                _mod.OnGUI();
                UnityEngine.Input.EndFrame();
            }
        }

        // ---------- loading, saving, quitting ----------

        private sealed class SaveDoc
        {
            public float[] Position { get; set; } = { 0f, 0.1f, 0f };
            public float Yaw { get; set; }
            public float Cash { get; set; } = 1000f;
            public float Bank { get; set; }
            public float Health { get; set; } = 100f;
            public int Minutes { get; set; } = 420;
            public List<string> Inventory { get; set; } = new List<string>();
            public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        }

        private string SlotPath(string slot) => Path.Combine(_dir, "saves", slot + ".json");

        private void Load(string slot)
        {
            if (Player.Local != null) Quit();
            _slot = slot;
            string path = SlotPath(slot);
            bool fresh = !File.Exists(path);
            var doc = fresh ? new SaveDoc() : JsonSerializer.Deserialize<SaveDoc>(File.ReadAllText(path));
            MoneyManager.Instance.SetCash(doc.Cash);
            MoneyManager.Instance.SetOnline(doc.Bank);
            TimeManager.TotalMinutes = doc.Minutes;
            FortifyApi.Data.Clear();
            foreach (var kv in doc.Data) FortifyApi.Data[kv.Key] = kv.Value;
            Town.AddRange(Host.Town.Build());
            S1API.Entities.NPC.CreateAll();

            var player = new GameObject("Player");
            var me = player.AddComponent<Player>();
            var move = player.AddComponent<PlayerMovement>();
            var inv = player.AddComponent<PlayerInventory>();
            var camGo = new GameObject("Camera");
            camGo.transform.SetParent(player.transform, false);
            camGo.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            // Camera.main is simply assigned here. In Unity it is read-only and returns the first
            // enabled camera tagged MainCamera.
            Camera.main = camGo.AddComponent<Camera>();
            var cam = camGo.AddComponent<PlayerCamera>();
            PlayerSingleton<PlayerMovement>.Instance = move;
            PlayerSingleton<PlayerInventory>.Instance = inv;
            PlayerSingleton<PlayerCamera>.Instance = cam;
            player.transform.SetPositionAndRotation(new Vector3(doc.Position[0], doc.Position[1], doc.Position[2]), Quaternion.Euler(0f, doc.Yaw, 0f));
            me.Health.CurrentHealth = doc.Health;
            for (int i = 0; i < doc.Inventory.Count && i < inv.Slots.Length; i++)
            {
                var cut = doc.Inventory[i]?.LastIndexOf(' ') ?? -1;
                if (cut < 0) continue;
                var def = Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(doc.Inventory[i].Substring(0, cut));
                if (def != null) inv.Slots[i].SetStoredItem(def.GetDefaultInstance(int.Parse(doc.Inventory[i].Substring(cut + 1))), true);
            }
            Player.Local = me;
            // In the game the cursor is locked and hidden while playing; menus show it.
            Cursor.visible = false;
            PhoneApp.CreateAll();
            Line(fresh ? "new save " + slot : "loaded " + path);
            Frames(2);
        }

        private void Save()
        {
            FortifyApi.BeforeSave?.Invoke();
            var data = Player.Local.GetPlayerData();
            var doc = new SaveDoc
            {
                Position = new[] { data.Position.x, data.Position.y, data.Position.z },
                Yaw = data.Rotation,
                Cash = MoneyManager.Instance.cashBalance,
                Bank = MoneyManager.Instance.onlineBalance,
                Health = Player.Local.Health.CurrentHealth,
                Minutes = TimeManager.TotalMinutes,
                Inventory = PlayerSingleton<PlayerInventory>.Instance.Slots
                    .Select(s => s.ItemInstance == null ? null : s.ItemInstance.ID + " " + s.Quantity).ToList(),
                Data = new Dictionary<string, string>(FortifyApi.Data),
            };
            string path = SlotPath(_slot);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(doc));
            Line("saved " + path + ": player at " + V(data.Position) + " yaw " + data.Rotation.ToString("0", CultureInfo.InvariantCulture));
        }

        private void Quit()
        {
            var player = Player.Local;
            Player.Local = null;
            // The frame in which the mod sees the save go.
            Frames(1);
            Singleton<StorageMenu>.Instance.Close();
            S1API.Entities.NPC.DestroyAll();
            foreach (var g in Town) if (g != null) UnityEngine.Object.Destroy(g);
            Town.Clear();
            if (player != null) UnityEngine.Object.Destroy(player.gameObject);
            PlayerSingleton<PlayerMovement>.Instance = null;
            PlayerSingleton<PlayerInventory>.Instance = null;
            PlayerSingleton<PlayerCamera>.Instance = null;
            Camera.main = null;
            Cursor.visible = true;
            Line("back at the menu");
        }

        // ---------- the player ----------

        private static void Look(Vector3 at)
        {
            var t = Player.Local.transform;
            var d = at - t.position;
            d.y = 0f;
            if (d.sqrMagnitude > 0.0001f) t.rotation = Quaternion.LookRotation(d.normalized, Vector3.up);
            PlayerSingleton<PlayerCamera>.Instance.LookAt(at, 0f);
        }

        private void Store(int n)
        {
            var menu = Singleton<StorageMenu>.Instance;
            var slot = PlayerSingleton<PlayerInventory>.Instance.equippedSlot;
            if (!menu.IsOpen) { Line("no storage open"); return; }
            if (slot?.ItemInstance == null) { Line("nothing equipped"); return; }
            if (n < 1 || n > menu.OpenOwner.ItemSlots.Count) { Line("no slot " + n + " in the open storage"); return; }
            var item = slot.ItemInstance;
            int q = slot.Quantity;
            slot.ClearStoredInstance(false);
            // As the game's menu does: through the owner, by its slot index.
            menu.OpenOwner.SetStoredInstance(null, n - 1, item);
            menu.OpenOwner.SetItemSlotQuantity(n - 1, q);
            Line("stored " + item.ID + " x" + q + " in slot " + n);
        }

        private void Status()
        {
            var t = Player.Local.transform;
            Line("position " + V(t.position) + " yaw " + t.rotation.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture));
            Line("cash $" + MoneyManager.Instance.cashBalance.ToString("N0") + "  bank $" + MoneyManager.Instance.onlineBalance.ToString("N0")
                 + "  health " + Player.Local.Health.CurrentHealth.ToString("0"));
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            var items = new List<string>();
            for (int i = 0; i < inv.Slots.Length; i++)
            {
                var s = inv.Slots[i];
                if (s.ItemInstance != null || i == inv.EquippedIndex)
                    items.Add((i + 1) + ": " + (s.ItemInstance == null ? "empty" : s.ItemInstance.ID + " x" + s.Quantity) + (i == inv.EquippedIndex ? " (equipped)" : ""));
            }
            Line("inventory: " + (items.Count == 0 ? "empty" : string.Join(", ", items)));
            int m = TimeManager.TotalMinutes;
            Line("clock: day " + m / 1440 + ", " + (m % 1440 / 60).ToString("00") + ":" + (m % 60).ToString("00"));
            var menus = FortifyApi.OpenMenus.ToList();
            var storage = Singleton<StorageMenu>.Instance;
            if (storage.IsOpen) menus.Add("storage \"" + storage.Title + "\"");
            Line("menus: " + (menus.Count == 0 ? "none" : string.Join(", ", menus)));
            var areas = FortifyApi.BuildAreasAt(t.position).ToList();
            var shelters = FortifyApi.SheltersAt(t.position).ToList();
            Line("build areas: " + (areas.Count == 0 ? "none" : string.Join(", ", areas)) + "  shelters: " + (shelters.Count == 0 ? "none" : string.Join(", ", shelters)));
        }

        private void Phone(bool open)
        {
            var app = PhoneApp.All.FirstOrDefault();
            if (app == null) { Line("no phone app"); return; }
            app.SetOpen(open);
            if (!open) { Line("phone closed"); Frames(1); return; }
            // The app refreshes itself at most once a second while open.
            Frames(66);
            Line("[" + app.Title + "]");
            foreach (var text in app.Container.GetComponentsInChildren<UnityEngine.UI.Text>(true))
                foreach (var l in System.Text.RegularExpressions.Regex.Replace(text.text ?? "", "<[^>]+>", "").Split('\n'))
                    if (l.Length > 0) Line(l);
        }

        private void Npcs()
        {
            foreach (var n in S1API.Entities.NPC.All)
            {
                var go = n.gameObject;
                var nat = go.GetComponent<Il2CppScheduleOne.NPCs.NPC>();
                var cap = go.GetComponent<CapsuleCollider>();
                Line(n.FirstName + " " + n.LastName + " (" + nat.ID + ") at " + V(go.transform.position)
                     + " yaw " + go.transform.rotation.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture)
                     + (nat.isVisible ? " shown" : " hidden") + ", collider " + (cap != null && cap.enabled ? "on" : "off"));
            }
        }

        private void Near(float r)
        {
            var me = Player.Local.transform;
            var hidden = WoodKit.Models.Root;
            var found = new List<(float, string)>();
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
            {
                if (Under(go.transform, me) || (hidden != null && Under(go.transform, hidden))) continue;
                float d = Vector3.Distance(go.transform.position, me.position);
                if (d <= r) found.Add((d, go.name + " at " + V(go.transform.position) + (go.activeInHierarchy ? "" : " hidden")));
            }
            foreach (var f in found.OrderBy(f => f.Item1)) Line(f.Item2);
            if (found.Count == 0) Line("nothing within " + r + " m");
        }

        private static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }
    }
}
