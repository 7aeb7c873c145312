/*
 * Sets up the arcade: a plush prize item, helpers that put items into or take them out of the
 * player's inventory, and a single-screen game menu used by the arcade cabinets and the claw.
 * Start captures the chosen game and opens the menu, Update moves a phase value through wait, run,
 * coast and result while charging through Counter.Pay, and Draw paints whatever that phase and the
 * shared static fields describe. Only one game can be open at a time, because all game state lives
 * in static fields that Start resets. Winnings go straight to Cash.Change, and the claw's prize
 * goes through Prizes.GivePlush.
 */
using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Object = UnityEngine.Object;

namespace OpenForBusinessMod;

// Handing prizes over. Registers the plush as a catalog item so it has an
// icon, a shelf model and a proper entry in the item list.
internal static class Prizes
{
    /// <summary>
    /// Adds the plush to the WoodKit catalog; BuildModel is a lambda, so the embedded glTF is
    /// loaded only when the catalog asks for the model.
    /// </summary>
    public static void Register()
    {
        WoodKit.Catalog.Add(new WoodKit.ItemSpec
        {
            Id = OfbCore.PlushId,
            Name = "Arcade Plush Bear",
            Description = "A pink plush bear from the Hyland Arcade. Won fair and square (or bought at the prize counter). Put it anywhere.",
            Price = 40f,
            Kind = WoodKit.PlaceKind.Ground,
            StackLimit = 10,
            NotSold = true,
            RotateStep = 45f,
            IconColor = new Color(1f, 0.45f, 0.7f),
            BuildModel = () => WoodKit.GltfLoader.LoadEmbedded("OFB_Plush.glb", WoodKit.Models.Root)
        });
    }

    public static bool GivePlush() { return GiveItem(OfbCore.PlushId); }

    /// <summary>
    /// Returns true only when the item is found, a one-unit instance is made and it fits; any other
    /// outcome, including a thrown exception, logs or swallows and returns false, so callers can
    /// fall back on something else.
    /// </summary>
    public static bool GiveItem(string id)
    {
        try
        {
            var def = Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(id);
            if (def == null)
            {
                OfbCore.Log?.Warning("Open For Business: item '" + id + "' isn't registered (is S1API up to date?).");
                return false;
            }
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            // One unit is both created here and checked for fit below.
            var item = def.GetDefaultInstance(1);
            if (item != null && inv != null && inv.CanItemFitInInventory(item, 1))
            {
                inv.AddItemToInventory(item);
                return true;
            }
        }
        catch (Exception ex)
        {
            OfbCore.Log?.Warning("Open For Business: couldn't hand over " + id + " (" + ex.Message + ").");
        }
        return false;
    }

    /// <summary>
    /// Removes one unit from whatever the player is holding; returns false for an empty slot, a
    /// zero quantity or any exception.
    /// </summary>
    public static bool TakeEquipped()
    {
        try
        {
            var slot = PlayerSingleton<PlayerInventory>.Instance?.equippedSlot;
            if (slot?.ItemInstance == null || slot.Quantity <= 0) return false;
            slot.ChangeQuantity(-1, false);
            return true;
        }
        catch { return false; }
    }
}

// The shop menu, shared: rows of things with a price.
internal sealed class MenuItem
{
    public string Name;
    public string Note;
    public float Price;
    public float Heal;
    public string Says;
    /// <summary>
    /// Returns a bool so a row can report whether the hand-over worked, like Prizes.GiveItem does.
    /// </summary>
    public Func<bool> Give;
}

internal static class Machines
{
    private const string MenuName = "ofb_game";
    // ---- The Lucky Lights wheel ----
    // 16 lamps in a ring. The ring turns; Space has it coast to a stop.
    private const int Lamps = 16;

    private static ArcadeGame _g;
    private static Venue _v;
    /// <summary>
    /// 0 waits for the first play, 1 runs the game, 2 lets the wheel coast or the claw drop, 3
    /// shows a result and waits for a replay.
    /// </summary>
    private static int _phase;
    /// <summary>
    /// Run time in seconds for the clock game, and the phase driving the claw's back-and-forth;
    /// Turbo cabinets advance it 1.6 times faster than real time.
    /// </summary>
    private static float _t;
    /// <summary>
    /// A lamp position from 0 to 16 for the wheel, or a 0 to 1 sweep across the window for the
    /// claw.
    /// </summary>
    private static float _pos;
    private static float _speed;
    private static float _coast;
    private static float _openedAt;
    private static string _result;
    private static Color _resultColor;
    /// <summary>
    /// Current wheel speed while coasting, eased from _speed down to zero.
    /// </summary>
    private static float _speedLeft;

    public static bool Open { get; private set; }
    /// <summary>
    /// Wraps a cabinet number onto the four entries, e.g. 6 % 4 = 2 gives Lucky Lights Deluxe; the
    /// claw is not in this array.
    /// </summary>
    public static ArcadeGame ForCabinet(int n) { return Cabinets[n % Cabinets.Length]; }
    /// <summary>
    /// Lamp prizes: lamp 0 pays 40, lamps 4 and 12 pay 10, lamps 2, 7 and 10 pay 5, and the other
    /// nine pay nothing.
    /// </summary>
    private static float Prize(int lamp) { switch (lamp) { case 0: return 40f; case 2: case 7: case 10: return 5f; case 4: case 12: return 10f; default: return 0f; } }

    public static void Start(ArcadeGame g, Venue v)
    {
        // A second Start while a game is open is ignored, so the running game keeps its state.
        if (Open || g == null) return;
        _g = g; _v = v;
        _phase = 0; _result = null; _t = 0f; _pos = 0f;
        _openedAt = Time.unscaledTime;
        Open = true;
        FybCommon.FortifyApi.OpenMenu(MenuName);
    }

    public static void Close()
    {
        if (!Open) return;
        Open = false;
        FybCommon.FortifyApi.CloseMenu(MenuName);
    }

    /// <summary>
    /// The use key only counts 0.2 s after Start, so a press in that window does not start a paid
    /// play; Space and Return count at once.
    /// </summary>
    private static bool Press()
    {
        return FybCommon.FortifyApi.KeyDown(KeyCode.Space) ||
               (FybCommon.FortifyApi.KeyDown(FybCommon.FortifyApi.UseKey) && Time.unscaledTime > _openedAt + 0.2f) ||
               FybCommon.FortifyApi.KeyDown(KeyCode.Return);
    }

    public static void Update()
    {
        if (!Open) return;
        // Leaving the venue, a door transition or Escape all shut the menu.
        if (Doors.Current == null || Doors.Busy || FybCommon.FortifyApi.KeyDown(KeyCode.Escape)) { Close(); return; }
        float dt = Time.unscaledDeltaTime;
        switch (_phase) {
            case 0: case 3:
                if (Press()) {
                    // A failed payment lands in phase 3 with a message, so the next press tries to
                    // pay again.
                    if (!Counter.Pay(_g.Cost, _g.Name, "Hyland Arcade")) { _result = "Not enough money for a go."; _resultColor = new Color(1, 0.5f, 0.4f); _phase = 3; return; }
                    _phase = 1; _t = 0f; _result = null;
                    // The wheel starts at a random lamp so the stop point can't be learned from
                    // the start.
                    _pos = (float)Rnd.NextDouble() * Lamps;
                    // Claw speed 0.55 gives one full sweep across and back in about 3.6 s; wheels
                    // turn 20 lamps a second, or 26 for Deluxe.
                    _speed = _g.Kind == 2 ? 0.55f : _g.Name.Contains("Deluxe") ? 26f : 20f;
                }
                break;
            case 1:
                _t += dt * (_g.Name.Contains("Turbo") ? 1.6f : 1f);
                if (_g.Kind == 0) _pos = (_pos + _speed * dt) % Lamps;
                else if (_g.Kind == 2) _pos = Mathf.PingPong(_t * _speed, 1f);
                // With no press, the clock stops itself at 13 s, which scores 0 since the error is
                // 3 s.
                if (_g.Kind == 1 && _t > 10f + 3f) { FinishClock(); break; }
                // The clock scores the moment it is stopped; the wheel and claw go on to phase 2
                // first.
                if (Press()) { if (_g.Kind == 1) FinishClock(); else { _phase = 2; _coast = 0f; _speedLeft = _speed; } }
                break;
            case 2:
                _coast += dt;
                if (_g.Kind == 0) {
                    // slow down over ~1.1-2 s to a stop
                    _speedLeft = Mathf.MoveTowards(_speedLeft, 0f, dt * (_speed / (1.1f + (float)Rnd.NextDouble() * 0.9f)));
                    _pos = (_pos + _speedLeft * dt) % Lamps;
                    if (_speedLeft <= 0.01f) FinishLights();
                } else if (_coast > 1.2f) FinishClaw();
                break;
        }
    }

    /// <summary>
    /// Green for any win, orange for a loss; a failing Cash.Change is swallowed, so the result
    /// still shows.
    /// </summary>
    private static void Pay(float won, string text)
    {
        _phase = 3;
        if (won > 0f)
        {
            try { Cash.Change(won, true, true); } catch { }
            _result = text; _resultColor = new Color(0.5f, 1f, 0.5f);
        }
        else { _result = text; _resultColor = new Color(1f, 0.75f, 0.5f); }
    }

    private static void FinishLights()
    {
        // E.g. a coast ending at 4.7 floors to lamp 4 and pays $10.
        int idx = Mathf.FloorToInt(_pos) % Lamps;
        float won = Prize(idx);
        Pay(won, won >= 40 ? "JACKPOT! $40" : (won > 0f ? $"You win ${won:0}" : "So close. Again?"));
    }

    private static void FinishClock()
    {
        float err = Mathf.Abs(_t - 10f);
        // E.g. stopping at 10.04 gives an error of 0.04, which is above 0.02 but within 0.06, so
        // $15.
        float won = err <= 0.02f ? 50f : err <= 0.06f ? 15f : err <= 0.15f ? 5f : 0f;
        Pay(won, $"{_t:0.00} s.  " + (won >= 50 ? "PERFECT! $50" : (won > 0f ? $"You win ${won:0}" : "Not even close. Again?")));
    }

    private static void FinishClaw()
    {
        // With _pos from 0 to 1 and the bear at 0.5, the claw is over it for _pos between 0.38 and
        // 0.62.
        bool over = Mathf.Abs(_pos - 0.5f) < 0.12f;
        // A little more than half the time the claw actually grabs.
        if (over && Rnd.NextDouble() < 0.55)
        {
            bool gave = false; try { gave = Prizes.GivePlush(); } catch { }
            _phase = 3; _result = gave ? "Got one! A plush bear for your collection." : "Got one, but your pockets are full. Dex gives you $20 instead.";
            // If the plush doesn't fit or can't be found, $20 cash is paid instead.
            if (!gave) { try { Cash.Change(20f, true, true); } catch { } }
            _resultColor = new Color(0.5f, 1f, 0.5f); return;
        }
        Pay(0f, over ? "It slipped right out of the claw!" : "The claw closes on nothing.");
    }

    // ------------------------------- drawing -------------------------------
    public static void Draw()
    {
        if (!Open || _g == null) return;
        const float w = 560f, h = 470f;
        // A 560 by 470 panel centred on screen; the game art is drawn around a point 230 px below
        // its top.
        var p = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
        FybCommon.FortifyApi.UiFill(p, new Color(0.03f, 0.02f, 0.06f, 0.96f));
        FybCommon.FortifyApi.UiFrame(p, _g.Color, 3f);
        FybCommon.FortifyApi.UiText(new Rect(p.x, p.y + 12, p.width, 40), _g.Name.ToUpperInvariant(), 28, _g.Color, TextAnchor.MiddleCenter, true);
        var c = new Vector2(p.center.x, p.y + 230f);
        if (_g.Kind == 0) DrawRing(c);
        else if (_g.Kind == 1) DrawClock(c);
        else DrawClaw(p);
        string prompt;
        switch (_phase) {
            case 1: prompt = _g.Kind == 2 ? "Space: drop the claw" : "Space: STOP"; break;
            case 2: prompt = "..."; break;
            default: prompt = $"Space: play (${_g.Cost:0})     Esc: walk away     Cash ${Counter.Cash():N0}"; break;
        }
        if (_result != null && _phase == 3) FybCommon.FortifyApi.UiText(new Rect(p.x, p.yMax - 96, p.width, 36), _result, 22, _resultColor, TextAnchor.MiddleCenter, true);
        FybCommon.FortifyApi.UiText(new Rect(p.x, p.yMax - 50, p.width, 36), prompt, 16, new Color(0.85f,0.85f,0.9f), TextAnchor.MiddleCenter, true);
        // The rules line only shows before the first play of the session.
        if (_phase == 0 && _result == null) FybCommon.FortifyApi.UiText(new Rect(p.x + 20, p.y + 52, p.width - 40, 28), Rules(), 14, new Color(0.75f,0.75f,0.85f), TextAnchor.MiddleCenter, true);
    }

    private static string Rules()
    {
        if (_g.Kind == 0) return "Stop the light. It coasts on a little. Jackpot $40, gold $10, silver $5.";
        if (_g.Kind == 1) return "Stop the clock on exactly 10.00 seconds. Spot on $50, close $15, near $5.";
        return "Drop the claw over the bear. If it grabs, the bear is yours.";
    }

    private static void DrawRing(Vector2 c)
    {
        const float rad = 140f;
        int markerIndex = Mathf.FloorToInt(_pos) % Lamps;
        for (int i = 0; i < Lamps; i++) {
            // Angles start at minus a quarter turn, putting lamp 0 (the jackpot) at the top of the
            // ring in screen coordinates.
            float a = (float)i / Lamps * Mathf.PI * 2f - Mathf.PI / 2f;
            Vector2 p = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad;
            float amount = Prize(i);
            Color lit = amount >= 40 ? new Color(0.9f,0.1f,0.1f) : amount >= 10 ? new Color(0.85f,0.65f,0.1f) : amount > 0 ? new Color(0.6f,0.65f,0.75f) : new Color(0.2f,0.18f,0.28f);
            // The marker stays hidden in phase 0, so the ring shows no selected lamp until a play
            // has started.
            bool marker = i == markerIndex && _phase != 0;
            float s = marker ? 34f : 26f;
            var rect = new Rect(p.x - s / 2f, p.y - s / 2f, s, s);
            FybCommon.FortifyApi.UiFill(rect, marker ? Color.white : lit * 0.8f);
            FybCommon.FortifyApi.UiFrame(rect, lit, marker ? 4f : 2f);
            if (amount > 0) FybCommon.FortifyApi.UiText(new Rect(p.x - 30, p.y + 16, 60, 18), $"${amount:0}", 12, lit, TextAnchor.MiddleCenter, true);
        }
        FybCommon.FortifyApi.UiText(new Rect(c.x - 100, c.y - 20, 200, 40), "LUCKY", 26, _g.Color, TextAnchor.MiddleCenter, true);
    }

    private static void DrawClock(Vector2 c)
    {
        // After three seconds of running the clock goes dark.
        float shown = _phase == 1 && _t > 3f ? -1f : _t;
        string txt = shown < 0f ? "?.??" : $"{_t:00.00}";
        var box = new Rect(c.x - 170, c.y - 60, 340, 120);
        FybCommon.FortifyApi.UiFill(box, new Color(0,0,0,0.9f));
        FybCommon.FortifyApi.UiFrame(box, _g.Color, 3f);
        FybCommon.FortifyApi.UiText(box, txt, 64, _phase == 3 ? _resultColor : _g.Color, TextAnchor.MiddleCenter, true);
        FybCommon.FortifyApi.UiText(new Rect(c.x - 200, c.y + 70, 400, 24), "target  10.00", 16, new Color(0.7f,0.7f,0.8f), TextAnchor.MiddleCenter, true);
    }

    private static void DrawClaw(Rect p)
    {
        // The window is 440 px wide in the 560 px panel, and the bear sits at its centre.
        var win = new Rect(p.x + 60, p.y + 90, p.width - 120, 250);
        FybCommon.FortifyApi.UiFill(win, new Color(0.1f,0.12f,0.2f,0.9f));
        FybCommon.FortifyApi.UiFrame(win, _g.Color, 2f);
        float cx = win.center.x;
        // The bear sits in the middle bin.
        FybCommon.FortifyApi.UiFill(new Rect(cx - 22, win.yMax - 60, 44, 50), new Color(1f,0.45f,0.7f));
        FybCommon.FortifyApi.UiText(new Rect(cx - 40, win.yMax - 82, 80, 20), "BEAR", 13, Color.white, TextAnchor.MiddleCenter, true);
        for (int i = 0; i < 6; i++)
        {
            // Bins are 80 px apart from x+20 to x+420; those at x+180 and x+260 are 40 px from the
            // centre and are skipped, so four appear.
            float x = win.x + 20 + i * ((win.width - 40) / 5f);
            if (Mathf.Abs(x - cx) < 50) continue;
            FybCommon.FortifyApi.UiFill(new Rect(x - 16, win.yMax - 40, 32, 32), new Color(0.3f + 0.1f * i, 0.6f, 0.9f - 0.1f * i));
        }
        // Maps _pos onto the same 20 px inset span as the bins, so _pos 0.5 is exactly over the
        // bear.
        float left = win.x + 20 + _pos * (win.width - 40);
        // The claw drops 150 px over the first 0.6 s of phase 2 and then stays down.
        float drop = _phase == 2 ? Mathf.Clamp01(_coast / 0.6f) * 150f : 0f;
        FybCommon.FortifyApi.UiFill(new Rect(left - 2, win.y, 4, 40 + drop), new Color(0.8f,0.8f,0.85f));
        FybCommon.FortifyApi.UiFill(new Rect(left - 16, win.y + 40 + drop, 32, 10), new Color(0.85f,0.85f,0.9f));
        FybCommon.FortifyApi.UiFill(new Rect(left - 16, win.y + 50 + drop, 6, 16), new Color(0.85f,0.85f,0.9f));
        FybCommon.FortifyApi.UiFill(new Rect(left + 10, win.y + 50 + drop, 6, 16), new Color(0.85f,0.85f,0.9f));
    }

    private static readonly System.Random Rnd = new System.Random();

    // The cabinets: the Lucky Lights wheel, the clock game, the Deluxe
    // Lights wheel and the Turbo clock game. The claw stands on its own.
    private static readonly ArcadeGame[] Cabinets = new ArcadeGame[] {
        new ArcadeGame { Name = "Lucky Lights",        Cost = 5f,  Kind = 0, Color = new Color(1f,0.25f,0.65f) },
        new ArcadeGame { Name = "Stop the Clock",      Cost = 5f,  Kind = 1, Color = new Color(0.2f,0.85f,1f) },
        new ArcadeGame { Name = "Lucky Lights Deluxe", Cost = 5f,  Kind = 0, Color = new Color(1f,0.8f,0.15f) },
        new ArcadeGame { Name = "Stop the Clock Turbo",Cost = 5f,  Kind = 1, Color = new Color(0.4f,1f,0.3f) },
    };
    /// <summary>
    /// Kept outside Cabinets, so ForCabinet never returns it; it costs 10 instead of 5.
    /// </summary>
    public static readonly ArcadeGame Claw = new ArcadeGame { Name = "the claw", Cost = 10f, Kind = 2, Color = new Color(1f,0.3f,0.7f) };
}
