/*
 * Runs as a MelonLoader mod: on start it creates preferences, registers catalog items and hooks,
 * patches save data and registers an il2cpp type, and only then marks WoodKit.Host as ready.
 * Host.Init receives Loaded and Unloaded, which reset the subsystems, and Loaded leaves door
 * placement pending until a local player exists. Each frame hook hands off to the subsystems in a
 * fixed order and catches their errors, so one failure doesn't stop the game loop.
 */
using System;
using Il2CppInterop.Runtime.Injection;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(OpenForBusinessMod.OfbCore), "Open For Business", "1.0.0", "EldeLio")]

namespace OpenForBusinessMod;

public sealed class OfbCore : MelonMod
{
    internal static MelonLogger.Instance Log;
    internal const string PlushId = "ofb_plush";
    internal static MelonPreferences_Entry<bool> ShowOnMap;
    internal static MelonPreferences_Entry<bool> Staffed;
    internal static MelonPreferences_Entry<float> PriceMultiplier;
    internal static MelonPreferences_Entry<float> CapacityMultiplier;
    /// <summary>
    /// Set by Loaded and cleared on first use, so Doors.Place runs once per loaded save and only
    /// after Player.Local exists.
    /// </summary>
    private static bool _placePending;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        try
        {
            WoodKit.Host.Init(this, "OpenForBusiness", "Open For Business",
                "ofb_", null, Loaded, Unloaded);
            // KeyCode.None leaves the kit's item-giving key unbound.
            WoodKit.Kit.DevGiveKey = KeyCode.None;

            // Reuses the category if it already exists instead of creating it twice.
            var cat = MelonPreferences.GetCategory("OpenForBusiness")
                      ?? MelonPreferences.CreateCategory("OpenForBusiness", "Open For Business");
            ShowOnMap = cat.CreateEntry("ShowOnMap", true, "Show the shops on the map",
                "Puts the opened-up shops on your phone's map.");
            Staffed = cat.CreateEntry("Staff", true, "Staff behind the counters",
                "Someone works the counter in each shop.");
            // The three two-in-ones: how much they cost and how much they wash.
            PriceMultiplier = cat.CreateEntry("BusinessPrice", 1f, "Business prices",
                "Multiplies what the 2-in-1 businesses cost. 1 = normal.");
            CapacityMultiplier = cat.CreateEntry("LaunderCapacity", 1f, "Laundering capacity",
                "Multiplies how much each 2-in-1 business can launder a day. 1 = normal.");

            Prizes.Register();
            ToGo.Register();
            HoopHall.Init();
            // Notices get a banknote badge.
            FybCommon.FortifyApi.SetNotifyIcon("cash");
            FybCommon.FortifyApi.BeforeSave += Fronts.Save;
            Patches.Apply(HarmonyInstance);
            // The shelf's il2cpp subclass, so the game puts its own ItemSlotUI in
            // each compartment. Without this the shelf body is there but nothing
            // sits inside it.
            ClassInjector.RegisterTypeInIl2Cpp<ShelfSlots>(new RegisterTypeOptions
            {
                Interfaces = new Il2CppInterfaceCollection(new Type[]
                {
                    typeof(IItemSlotOwner),
                })
            });
            // Set only after every step above succeeds; if one throws, Ok stays false and the
            // fixed-update, late-update and GUI hooks stay idle.
            WoodKit.Host.Ok = true;
            Log.Msg("Open For Business loaded: the arcade, Sauerkraut Supreme, the Slop Shop, the Piss Hut and Bud's Bar are open, and three back rooms are for sale.");
        }
        catch (Exception ex) { LoggerInstance.Error("Open For Business couldn't start: " + ex.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    private static void Loaded()
    {
        // Saved state is loaded before the door and staff resets run.
        Fronts.Load();
        Doors.Reset();
        Staff.Reset();
        _placePending = true;
    }

    private static void Unloaded()
    {
        // Each teardown has its own try so one failure doesn't skip the rest.
        try { Doors.Unload(); } catch { }
        try { Rooms.TeardownAll(); } catch { }
        try { Staff.Reset(); } catch { }
        try { Counter.Close(); } catch { }
        try { Machines.Close(); } catch { }
        try { Launder.Close(); } catch { }
        Fronts.Reset();
        _placePending = false;
    }

    /// <summary>
    /// Starts at -100 so the first error logs immediately, e.g. one at 5 s: 5 minus -100 is 105,
    /// more than 30.
    /// </summary>
    private static float _warnedAt = -100f;

    public override void OnUpdate()
    {
        if (!WoodKit.Host.Update()) return;
        try
        {
            // The player's world can exist while the loading screen is still up;
            // touching things then crashes. Wait until we're in the game.
            if (Player.Local == null) return;
            if (_placePending) { _placePending = false; Doors.Place(); }
            // The doors update first, so the rooms, counter and games see this frame's venue
            // state.
            Doors.Update();
            Doors.Watch();
            Rooms.Update();
            Counter.Update();
            Machines.Update();
            Hoop.HoopGame.Update();
            Launder.Update();
            Fronts.Update();
            FrontsApp.Tick();
            if (FybCommon.FortifyApi.DevKeys) DevKeys();
        }
        catch (Exception ex)
        {
            // Don't let one failure spam the log every frame.
            if (Time.unscaledTime - _warnedAt > 30f)
            {
                _warnedAt = Time.unscaledTime;
                LoggerInstance.Warning($"Open For Business: {ex}");
            }
        }
    }

    public override void OnFixedUpdate()
    {
        if (!WoodKit.Host.Ok) return;
        try { Hoop.HoopGame.FixedUpdate(); } catch { }
    }

    public override void OnLateUpdate()
    {
        if (!WoodKit.Host.Ok || !FybCommon.FortifyApi.InGame) return;
        try { Staff.LateUpdate(); } catch { }
    }

    public override void OnGUI()
    {
        if (!WoodKit.Host.Ok || !FybCommon.FortifyApi.InGame) return;
        try
        {
            WoodKit.Host.DrawHint();
            Counter.Draw();
            Machines.Draw();
            Hoop.HoopGame.Draw();
            Launder.Draw();
            // Door and room hints are suppressed while any menu is open so they don't draw over
            // it.
            if (!Counter.Open && !Machines.Open && !Launder.Open)
            {
                FybCommon.FortifyApi.Hint(Doors.Hint);
                FybCommon.FortifyApi.Hint(Rooms.Hint);
            }
            // Drawn last in this pass, so the fade covers everything drawn before it.
            Doors.DrawFade();
        }
        catch { }
    }

    private static void DevKeys()
    {
        // Skip while typing in the day skip, save or console box.
        try { if (GameInput.IsTyping) return; } catch { }
        // Ctrl+F9 steps to the next shop.
        if (!FybCommon.FortifyApi.KeyHeld(KeyCode.LeftControl) ||
            !FybCommon.FortifyApi.KeyDown(KeyCode.F9) || Doors.Busy) return;
        // Either Shift key counts; Alt is checked first, so Ctrl+Alt+Shift+F9 toggles a shop
        // rather than running the test.
        bool shift = FybCommon.FortifyApi.KeyHeld(KeyCode.LeftShift) || FybCommon.FortifyApi.KeyHeld(KeyCode.RightShift);
        // Ctrl+Alt+F9 opens or shuts the nearest shop, Ctrl+Shift+F9 runs a save/load test.
        if (FybCommon.FortifyApi.KeyHeld(KeyCode.LeftAlt) || FybCommon.FortifyApi.KeyHeld(KeyCode.RightAlt)) { Fronts.DevToggleNearest(); return; }
        if (shift) { Doors.DevSaveLoadTest(); return; }
        Doors.DevNext();
    }
}
