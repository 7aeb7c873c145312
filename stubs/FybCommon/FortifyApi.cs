// Stands in for FybCommon's FortifyApi: a small working replacement of FybCommon (the maker's
// shared library), written from the mod's calls. It records what the mod draws each frame,
// keeps menus, save data, build areas and shelters, and reads the input the host feeds it.
using System;
using System.Collections.Generic;
using System.IO;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace FybCommon
{
    public static class FortifyApi
    {
        private static readonly List<string> FrameDrawn = new List<string>();
        private static readonly HashSet<string> Menus = new HashSet<string>();
        private static readonly Dictionary<string, Func<Vector3, bool>> BuildAreas = new Dictionary<string, Func<Vector3, bool>>();
        private static readonly Dictionary<string, Func<Vector3, bool>> Shelters = new Dictionary<string, Func<Vector3, bool>>();
        private static string _click, _clickNow;
        private static string _songsKey;
        private static List<(string, AudioClip)> _songs = new List<(string, AudioClip)>();

        public static KeyCode UseKey => KeyCode.E;
        public static bool InGame => Player.Local != null;
        public static bool IsGuest { get; set; } // host: settable
        public static bool IsHost => !IsGuest;
        public static bool DevKeys { get; set; } // host: settable

        public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);
        public static bool KeyHeld(KeyCode key) => Input.GetKey(key);

        // ---- menus: any open one shows the cursor ----

        // host: (name, open) each time a menu opens or closes.
        public static event Action<string, bool> MenuChanged;
        // host: the open menus.
        public static IReadOnlyCollection<string> OpenMenus => Menus;

        public static void OpenMenu(string name) { if (Menus.Add(name)) MenuSet(name, true); }
        public static void CloseMenu(string name) { if (Menus.Remove(name)) MenuSet(name, false); }

        private static void MenuSet(string name, bool open)
        {
            Cursor.visible = Menus.Count > 0;
            MenuChanged?.Invoke(name, open);
        }

        // ---- what is drawn this frame ----

        // host: the texts and buttons drawn this frame, in order.
        public static IReadOnlyList<string> Drawn => FrameDrawn;
        // host: this frame's hint.
        public static string FrameHint { get; private set; }

        // host: a new frame: nothing drawn yet, no hint; a button clicked since the last frame counts now.
        public static void BeginFrame()
        {
            FrameDrawn.Clear();
            FrameHint = null;
            _clickNow = _click;
            _click = null;
        }

        // host: the enabled button with this label drawn in the next frame returns true, once.
        public static void Click(string label) => _click = label;

        // An empty hint leaves the frame's hint as it is.
        public static void Hint(string text) { if (!string.IsNullOrEmpty(text)) FrameHint = text; }

        // Shapes leave nothing to record.
        public static void UiFill(Rect r, Color c) { }
        public static void UiFrame(Rect r, Color c, float thickness) { }

        public static void UiText(Rect r, string text, int size, Color c, TextAnchor anchor, bool bold)
        {
            if (text != null) FrameDrawn.Add(text);
        }

        public static bool UiButton(Rect r, string label, bool enabled, bool selected, int size)
        {
            FrameDrawn.Add(enabled ? "[" + label + "]" : "[" + label + "] (off)");
            if (!enabled || _clickNow == null || _clickNow != label) return false;
            _clickNow = null;
            return true;
        }

        // ---- notifications ----

        // host: (title, body) of each notification.
        public static event Action<string, string> Notified;

        public static void Notify(string title, string body) => Notified?.Invoke(title, body);
        // The host prints notices as text: there is no icon to show.
        public static void SetNotifyIcon(string icon) { }

        // ---- the loaded save's data ----

        // host: the mods' data of the loaded save (the host saves and loads it).
        public static Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
        // Fired by the host just before it saves.
        public static Action BeforeSave;

        public static string GetData(string key) => Data.TryGetValue(key, out var v) ? v : null;
        public static void SetData(string key, string value) => Data[key] = value;

        // ---- build areas and shelters: named tests of a point ----

        public static void AddBuildArea(string key, Func<Vector3, bool> contains) => BuildAreas[key] = contains;
        public static void RemoveBuildArea(string key) => BuildAreas.Remove(key);
        public static void AddShelter(string key, Func<Vector3, bool> contains) => Shelters[key] = contains;
        public static void RemoveShelter(string key) => Shelters.Remove(key);

        // host: the names of the build areas and shelters holding p.
        public static List<string> BuildAreasAt(Vector3 p) => Holding(BuildAreas, p);
        public static List<string> SheltersAt(Vector3 p) => Holding(Shelters, p);

        private static List<string> Holding(Dictionary<string, Func<Vector3, bool>> tests, Vector3 p)
        {
            var names = new List<string>();
            foreach (var kv in tests)
            {
                try { if (kv.Value(p)) names.Add(kv.Key); }
                catch { }
            }
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        // ---- objects kept in place and kept drawn: nothing here moves or culls them ----

        public static void Pin(GameObject go, bool pinned) { }
        public static void KeepDrawn(Il2CppScheduleOne.NPCs.NPC npc) { }

        // ---- materials, one per key (the kit's own cache) ----

        public static Material Mat(string key, Color color, float metallic, float smoothness) =>
            WoodKit.Models.Mat(key, color, metallic, smoothness);

        public static Material Emissive(string key, Color color, Color emission, float smoothness) =>
            WoodKit.Models.Mat(key, color, 0f, smoothness, emission);

        // ---- Your Songs: one per file in UserData/YourSongs/ under the working folder ----

        public static IReadOnlyList<(string, AudioClip)> YourSongs
        {
            get
            {
                string dir = Path.Combine(Environment.CurrentDirectory, "UserData", "YourSongs");
                string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
                Array.Sort(files, StringComparer.Ordinal);
                string key = string.Join("|", files);
                if (key == _songsKey) return _songs;
                _songsKey = key;
                _songs = new List<(string, AudioClip)>();
                foreach (var f in files)
                {
                    // Read as 16-bit stereo at 44.1 kHz: four bytes a sample frame.
                    string name = Path.GetFileNameWithoutExtension(f);
                    int samples = (int)Math.Max(1, Math.Min(int.MaxValue, new FileInfo(f).Length / 4));
                    _songs.Add((name, new AudioClip(name, samples, 2, 44100)));
                }
                return _songs;
            }
        }
    }

    public static class Keys
    {
        public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
    }

    public static class Ui
    {
        public static void Fill(Rect r, Color c) => FortifyApi.UiFill(r, c);

        public static void Text(Rect r, string text, int size, Color c, TextAnchor anchor, bool bold, bool shadow) =>
            FortifyApi.UiText(r, text, size, c, anchor, bold);
    }
}
