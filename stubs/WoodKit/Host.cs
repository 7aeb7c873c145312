// Stands in for WoodKit's mod host: a small working replacement of WoodKit (the maker's kit),
// written from the mod's calls. It notices save loads and quits, and runs the held item's hook.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace WoodKit
{
    public static class Host
    {
        private static MelonMod _mod;
        private static Action _onLoaded, _onUnloaded;
        private static bool _loaded;
        private static string _heldHint;

        public static bool Ok { get; set; }

        // The id, name and item prefix need nothing here; the fifth argument is always null at the mod's calls.
        public static void Init(MelonMod mod, string id, string displayName, string prefix, object unused, Action onLoaded, Action onUnloaded)
        {
            _mod = mod;
            _onLoaded = onLoaded;
            _onUnloaded = onUnloaded;
            _loaded = false;
        }

        // Once a frame: a save came up (the local player appeared) or went; the held item's hook.
        public static bool Update()
        {
            bool inGame = Player.Local != null;
            if (inGame != _loaded)
            {
                _loaded = inGame;
                _heldHint = null;
                Run(inGame ? _onLoaded : _onUnloaded, inGame ? "load" : "unload");
            }
            _heldHint = inGame ? Held() : null;
            return Ok;
        }

        public static void DrawHint() => FybCommon.FortifyApi.Hint(_heldHint);

        // The equipped item's CustomPlace hook, given the item's spec, the camera and the player; its hint.
        private static string Held()
        {
            try
            {
                string id = PlayerSingleton<PlayerInventory>.Instance?.equippedSlot?.ItemInstance?.ID;
                if (id == null || !Kit.CustomPlace.TryGetValue(id, out var hook) || hook == null) return null;
                var spec = Catalog.Get(id);
                if (spec == null) return null;
                return hook(spec, Camera.main, Player.Local, out string hint) ? hint : null;
            }
            catch (Exception e)
            {
                _mod?.LoggerInstance?.Warning("held item: " + e.Message);
                return null;
            }
        }

        private static void Run(Action a, string what)
        {
            try { a?.Invoke(); }
            catch (Exception e) { _mod?.LoggerInstance?.Error(what + " failed: " + e); }
        }
    }

    public delegate bool CustomPlaceHandler(ItemSpec spec, Camera cam, Player player, out string hint);

    public static class Kit
    {
        // Set by the mod (to KeyCode.None); nothing here reads it.
        public static KeyCode DevGiveKey { get; set; }
        // Item id -> the hook run each frame while that item is held.
        public static Dictionary<string, CustomPlaceHandler> CustomPlace { get; } = new Dictionary<string, CustomPlaceHandler>();
    }
}
