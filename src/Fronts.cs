/*
 * Keeps the ownership, pending laundering operations and shelf contents of every front in
 * Venues.Fronts, and stores them as one JSON document under a single key through FortifyApi. Load
 * clears everything and creates empty shelf stores. It then reads the document and applies each
 * front's build area and door state. Save writes the document back only after a Load that read it.
 * FurnishBack sets up the buy, launder and shelf spots in a room. StartLaundering takes cash and
 * queues an operation stamped with Now(), and Update, checked every two real seconds on the host,
 * pays each operation into the bank once 1440 game minutes have passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.PlayerScripts;
using S1API.GameTime;

namespace OpenForBusinessMod
{
    // Backroom businesses - one per hidden room. Money the player already has
    // goes in at the desk and comes back into the bank a day later.
    //
    // An owned back room gets its own build area, a laundering desk and two
    // stock shelves whose contents are kept with the save.
    internal static class Fronts
    {
        /// <summary>
        /// Storage key for the JSON document, used by both Load and Save.
        /// </summary>
        private const string Key = "Fronts";
        /// <summary>
        /// Becomes true at the end of Load even when the read failed, and gates both Save and
        /// Update.
        /// </summary>
        private static bool _loaded;
        // Set when the stored businesses couldn't be read: Save then leaves them as they are.
        private static bool _unread;
        /// <summary>
        /// Real (unscaled) time before which Update returns at once; DevToggleNearest zeroes it so
        /// the next Update checks the operations.
        /// </summary>
        private static float _nextTick;
        /// <summary>
        /// Buying takes two presses: the first stores the front here with a deadline five seconds
        /// ahead, and a second press on the same front before that deadline signs.
        /// </summary>
        private static float _confirmUntil;
        private static Front _confirm;

        /// <summary>Game minutes since day 1 08:00.</summary>
        public static int Now()
        {
            // Days times 1440, plus the minutes the time API gives for the current 24-hour time.
            // Any exception gives 0, which Update treats as a clock that isn't ready.
            try
            {
                int minutes = TimeManager.CurrentTime;
                return TimeManager.ElapsedDays * 1440
                    + TimeManager.GetMinutesFrom24HourTime(minutes);
            }
            catch { return 0; }
        }

        public static void Load()
        {
            // Reset first, so ownership, operations and shelves from an earlier save can't carry
            // into this one; Reset also leaves every shelf null, which is why new stores follow.
            Reset();
            foreach (var f in Venues.Fronts)
            {
                for (int i = 0; i < f.Shelves.Length; i++)
                {
                    // New empty stores, named for example "<front name> shelf 1" and "shelf 2",
                    // are made before the read, so a missing or unreadable document still leaves
                    // usable shelves.
                    f.Shelves[i] = new ShelfStore
                    {
                        Name = f.Name + " shelf " + (i + 1)
                    };
                }
            }
            try
            {
                string json = FybCommon.FortifyApi.GetData(Key);
                if (!string.IsNullOrEmpty(json))
                {
                    var doc = JsonSerializer.Deserialize<SaveDoc>(json);
                    // Keys that no longer match a front make GetFront return null and are skipped.
                    foreach (var key in doc.Owned)
                    {
                        Front f = Venues.GetFront(key);
                        if (f != null) f.Owned = true;
                    }
                    foreach (var o in doc.Ops)
                    {
                        Front f = Venues.GetFront(o.K);
                        // Operations with an amount of zero or less are dropped.
                        if (f != null && o.A > 0f)
                            f.Ops.Add(new Op { Amount = o.A, Start = o.S });
                    }
                    foreach (var pair in doc.Shelves)
                    {
                        // Shelf keys are "<front key>_<slot>", as Save writes them. Cutting at the
                        // last underscore lets a front key hold underscores itself, so "pizza_1"
                        // gives front "pizza" and slot 1. Keys with no underscore, a non-number
                        // slot or an out-of-range slot are skipped.
                        int cut = pair.Key.LastIndexOf('_');
                        int slot;
                        if (cut < 0 || !int.TryParse(pair.Key.Substring(cut + 1), out slot)) continue;
                        Front f = Venues.GetFront(pair.Key.Substring(0, cut));
                        if (f != null && slot >= 0 && slot < f.Shelves.Length)
                            f.Shelves[slot].Load(pair.Value);
                    }
                }
            }
            catch (Exception e)
            {
                OfbCore.Log?.Warning("Open For Business: couldn't read the businesses from the save (" + e.Message + ").");
                // From here on Save does nothing until the next Reset, so the stored businesses
                // aren't overwritten with the empty state.
                _unread = true;
            }
            _loaded = true;
            // Runs for every front whether or not the read worked, so the build areas and doors
            // match the flags as they now stand.
            foreach (var f in Venues.Fronts) Apply(f);
            int n = 0;
            foreach (var f in Venues.Fronts) if (f.Owned) n++;
            OfbCore.Log?.Msg("Open For Business: " + n + " of " + Venues.Fronts.Count + " back rooms are yours.");
        }

        public static void Save()
        {
            // Nothing is written before Load has run, after Reset, or after a save that couldn't be
            // read, so an empty state never replaces the stored one.
            if (!_loaded || _unread) return;
            var doc = new SaveDoc();
            foreach (var f in Venues.Fronts)
            {
                // The fields mirror Load: owned keys, one record per pending operation, and one
                // entry per non-empty shelf.
                if (f.Owned) doc.Owned.Add(f.Key);
                foreach (var o in f.Ops) doc.Ops.Add(new SaveOp { K = f.Key, A = o.Amount, S = o.Start });
                for (int i = 0; i < f.Shelves.Length; i++)
                {
                    // An empty or null shelf writes no entry; on the next Load that slot stays the
                    // new empty store.
                    string text = f.Shelves[i]?.Serialize();
                    if (!string.IsNullOrEmpty(text)) doc.Shelves[f.Key + "_" + i] = text;
                }
            }
            // A failed write is only logged; the in-memory state is unchanged.
            try { FybCommon.FortifyApi.SetData(Key, JsonSerializer.Serialize(doc)); }
            catch (Exception e)
            {
                OfbCore.Log?.Warning("Open For Business: couldn't save the businesses (" + e.Message + ").");
            }
        }

        /// <summary>
        /// Clears every front and both flags, so Save stays off until the next Load.
        /// </summary>
        public static void Reset()
        {
            _loaded = false;
            _unread = false;
            foreach (var f in Venues.Fronts)
            {
                f.Owned = false;
                f.Ops.Clear();
                for (int i = 0; i < f.Shelves.Length; i++)
                {
                    // An error from one shelf's Clear is swallowed so the rest of the fronts are
                    // still reset.
                    try { f.Shelves[i]?.Clear(); } catch { }
                    f.Shelves[i] = null;
                }
                // Removed for every front, owned or not; Apply adds it back for owned fronts after
                // the next Load.
                FybCommon.FortifyApi.RemoveBuildArea(BackArea + f.Key);
            }
        }

        /// <summary>
        /// Prefix for build-area ids; Apply and Reset build the same id from it and the front key,
        /// so what is added is later removed.
        /// </summary>
        private const string BackArea = "ofb_back_";

        private static void Apply(Front f)
        {
            if (f.Owned)
            {
                // The area is given a test that asks the front whether a position lies in its back
                // part.
                FybCommon.FortifyApi.AddBuildArea(BackArea + f.Key, p => f.InBack(p));
            }
            else
            {
                FybCommon.FortifyApi.RemoveBuildArea(BackArea + f.Key);
            }
            Room r = Rooms.Current;
            // The door is only changed now if the current room's V is this front's; otherwise
            // FurnishBack applies it when that room is built.
            if (r != null && r.V == f.V) ApplyDoor(r);
            try { Doors.RefreshSale(f.V); } catch { }
        }

        public static void ApplyDoor(Room r)
        {
            Front f = r.V.Biz;
            if (f == null) return;
            if (r.BackDoor != null)
            {
                // Owned: the door swings to -100 degrees and every collider under it, inactive
                // ones included, is turned off so the player can pass. Unowned: closed, with
                // colliders back on.
                r.BackDoor.transform.localRotation = Quaternion.Euler(0f, f.Owned ? -100f : 0f, 0f);
                foreach (var c in r.BackDoor.GetComponentsInChildren<Collider>(true)) c.enabled = !f.Owned;
            }
            if (r.SaleSign != null) r.SaleSign.SetActive(!f.Owned);
        }

        // Furnish the room as a business, with the landlord's own things.
        public static void FurnishBack(Room r, Front f)
        {
            Venue v = r.V;
            // Inside the front's own end of the room, away from the divider wall.
            float bz = f.WholeRoom ? -v.HZ : v.HZ;
            float back = v.BackZ;

            // A desk against the inner wall: cash goes in across it, and the
            // day after, comes back out.
            string key = FybCommon.FortifyApi.UseKey.ToString();
            float dz = back - 1.5f;

            r.Put("OFB_LaunderDesk", 0f, dz, 0f, true);
            // The hint gives null while the front is unowned, and otherwise shows today's free
            // capacity through Money.
            r.Spot(0f, dz - 1.0f, 1.4f,
                () => f.Owned ? "[" + key + "] Launder money (" + Money(f.RoomLeft) + " free today)" : null,
                () => Launder.Show(f));

            // Where he keeps things between jobs: two stock shelves.
            for (int s = 0; s < 2; s++)
            {
                // Shelves sit on either side of the centre line: x = -4.5 and 4.5 for a whole
                // room, -4.6 and 4.6 otherwise.
                float sx = (s == 0 ? -1f : 1f) * (f.WholeRoom ? 4.5f : 4.6f);
                r.Put("OFB_StockShelf", sx, back - 0.45f, 0f, true);
                // A copy per pass: a C# for-loop variable is shared by all passes, so lambdas
                // capturing s directly would all see its final value, 2, and index past both
                // shelves.
                int slot = s;
                r.Spot(sx, back - 1.3f, 1.3f,
                    () => f.Owned && !ShelfStore.AnyOpen
                        ? "[" + key + "] Open the stock shelf (" + (f.Shelves[slot]?.Used() ?? 0) + " slots used)"
                        : null,
                    () => f.Shelves[slot]?.Open());
            }

            // A partial room also gets work furniture, two lamps, and the buy spot and sale sign
            // next to its door.
            if (!f.WholeRoom)
            {
                // A kitchen line or a pallet rack, and a stack of crates.
                if (v.Key == "pizza")
                    r.Put("OFB_KitchenLine", v.HX - 0.5f, bz + f.Depth / 2f, 90f, true);
                else
                    r.Put("OFB_PalletRack", v.HX - 0.6f, bz + f.Depth / 2f, 90f, true);
                r.Put("OFB_Crates",
                    -v.HX + 1.2f, bz + 1.5f, 0f, true);
                // Two bare bulbs - a back office, not a showroom.
                r.Lamp(-3f, bz + f.Depth / 2f, 8f, 1.2f, new Color(1f, 0.95f, 0.85f), true);
                r.Lamp(3f, bz + f.Depth / 2f, 8f, 1.2f, new Color(1f, 0.95f, 0.85f), true);

                // The door into it, from the shop side.
                r.Spot(f.DoorX, v.HZ - 0.8f, 1.4f,
                    () => f.Owned ? null : BuyHint(f),
                    () => Buy(f));
                // Kept on the room so ApplyDoor can hide the sign once the front is bought.
                r.SaleSign = r.Put("OFB_SaleSign", f.DoorX + 1.6f, v.HZ - 0.5f, 0f, false);
                if (r.SaleSign != null) r.SaleSign.SetActive(!f.Owned);
            }
            else
            {
                // The sale sign, and the way in.
                r.SaleSign = r.Put("OFB_SaleSign", 2.6f, -v.HZ + 2.6f, -25f, false);
                if (r.SaleSign != null) r.SaleSign.SetActive(!f.Owned);
                r.Spot(2.3f, -v.HZ + 1.9f, 1.5f,
                    () => f.Owned ? null : BuyHint(f),
                    () => Buy(f));
            }
            // Brings the door and sign in line with ownership now that both exist.
            ApplyDoor(r);
        }

        private static string BuyHint(Front f)
        {
            // Guests see the offer but can't buy; Buy refuses them as well.
            if (FybCommon.FortifyApi.IsGuest)
                return "The " + f.Room + " is for sale (the host can buy it)";
            return "[" + FybCommon.FortifyApi.UseKey + "] Buy the " + f.Room + ": " + Money(f.Price)
                + "  (launders " + Money(f.Capacity) + " a day, 2 stock shelves, room to work)";
        }

        /// <summary>
        /// "N0" gives group separators and no decimals in the current culture, for example 2500
        /// gives "$2,500" with en-US settings.
        /// </summary>
        public static string Money(float v)
        {
            return "$" + v.ToString("N0");
        }

        public static void Buy(Front f)
        {
            if (f.Owned || FybCommon.FortifyApi.IsGuest) return;
            float cost = f.Price;
            float cash = Counter.Cash();
            float bank = Counter.Bank();
            // Cash and bank together have to cover the price.
            if (cash + bank < cost)
            {
                Counter.Say("The " + f.Room + " costs " + Money(cost) + ". You have " + Money(cash + bank) + " between cash and bank.", 4f);
                return;
            }
            // Arms the confirmation on a first press, on a press for a different front, or after
            // the five seconds run out.
            if (_confirm != f || Time.unscaledTime > _confirmUntil)
            {
                _confirm = f;
                _confirmUntil = Time.unscaledTime + 5f;
                Counter.Say("Buy " + f.Name + "'s " + f.Room + " for " + Money(cost) + "? Press "
                    + FybCommon.FortifyApi.UseKey + " again to sign.", 5f);
                return;
            }
            _confirm = null;
            // Pay through the game: the bank first, cash on hand for the rest.
            try
            {
                // The bank pays first and cash covers the rest: cost 5000 with 3000 in the bank
                // takes 3000 online and 2000 from cash.
                if (bank >= cost)
                    Cash.Online(f.Name, -cost, 1f, f.Name + " (" + f.Room + ")");
                else
                {
                    if (bank > 0f) Cash.Online(f.Name, -bank, 1f, f.Name + " (" + f.Room + ")");
                    Cash.Change(-(cost - bank), true, true);
                }
            }
            catch (Exception e)
            {
                OfbCore.Log?.Warning("Open For Business: the payment didn't go through (" + e.Message + ").");
                // On an exception the front stays unowned and nothing is saved.
                return;
            }
            f.Owned = true;
            Apply(f);
            FybCommon.FortifyApi.Notify(
                f.Name + ": the " + f.Room + " is yours",
                "Launder up to " + Money(f.Capacity) + " a day at the desk, keep things on the shelves, and make it yours.");
            OfbCore.Log?.Msg("Open For Business: bought " + f.Name + "'s " + f.Room + " for " + Money(cost) + ".");
            // Saved right away, so the purchase is kept even if the game doesn't save again.
            Save();
        }

        // Take cash from the player now, hand it back a day later into the
        // bank account.
        public static bool StartLaundering(Front f, float amount)
        {
            // Whole dollars only, so 250.7 becomes 250. The 0.01 allowance keeps float rounding in
            // RoomLeft or Cash from refusing an exact amount; an unowned front, anything under $1,
            // more than today's room, or more cash than held gives false.
            amount = Mathf.Floor(amount);
            if (!f.Owned || amount < 1f || amount > f.RoomLeft + 0.01f
                || amount > Counter.Cash() + 0.01f)
                return false;
            try
            {
                Cash.Change(-amount, true, true);
            }
            catch (Exception e)
            {
                OfbCore.Log?.Warning("Open For Business: couldn't take the cash (" + e.Message + ").");
                return false;
            }
            // The start time is in game minutes from Now(); Update pays it out 1440 minutes later.
            f.Ops.Add(new Op { Amount = amount, Start = Now() });
            OfbCore.Log?.Msg("Open For Business: laundering " + Money(amount) + " through " + f.Name + ".");
            return true;
        }

        public static void Update()
        {
            // Runs at most once every two real seconds.
            if (!_loaded || Time.unscaledTime < _nextTick) return;
            _nextTick = Time.unscaledTime + 2f;
            // Guests never pay out operations; the host's Update does.
            if (FybCommon.FortifyApi.IsGuest) return; // the host's machine pays them out

            int now = Now();
            // Skips the pass when Now() failed and returned 0.
            if (now <= 0) return;
            foreach (var f in Venues.Fronts)
            {
                // Walks backwards so RemoveAt doesn't skip the entry after a removed one.
                for (int i = f.Ops.Count - 1; i >= 0; i--)
                {
                    var op = f.Ops[i];
                    // A start more than an hour ahead of now is reset to now and the full day
                    // starts again: start 3000 with now at 1500 becomes 1500.
                    if (op.Start > now + 60) op.Start = now; // clock went backwards
                    // A full game day has passed: start 1000 pays out once now reaches 2440.
                    if (now - op.Start >= 1440)
                    {
                        f.Ops.RemoveAt(i);
                        // The operation is removed before Complete runs.
                        Complete(f, op.Amount);
                    }
                }
            }
        }

        /// <summary>
        /// Pays the amount into the bank through the game's online balance. On an exception it logs
        /// and returns without notifying.
        /// </summary>
        private static void Complete(Front f, float amount)
        {
            try
            {
                // The game's own online balance: lands in the bank account.
                Cash.Online("Money laundering", amount, 1f, f.Name);
            }
            catch (Exception e)
            {
                OfbCore.Log?.Warning("Open For Business: couldn't pay in " + Money(amount) + " (" + e.Message + ").");
                return;
            }
            FybCommon.FortifyApi.Notify(
                "Laundering complete",
                Money(amount) + " from " + f.Name + " is in your bank account.");
            OfbCore.Log?.Msg("Open For Business: " + Money(amount) + " laundered through " + f.Name + ".");
        }

        /// <summary>
        /// Minutes until payout, never below 0: start 1000 with now at 1900 leaves 1440 - 900 =
        /// 540.
        /// </summary>
        public static int MinutesLeft(Op o)
        {
            return Mathf.Max(0, 1440 - (Now() - o.Start));
        }

        // Dev: near a shop - finishes its laundering now, or else toggles
        // whether its back room is yours.
        public static void DevToggleNearest()
        {
            // Picks the front whose door or pocket position is closest to the local player.
            Player p = Player.Local;
            if (p == null) return;
            Front best = null;
            float bd = float.MaxValue;
            foreach (var f in Venues.Fronts)
            {
                float d = Mathf.Min(Vector3.Distance(p.transform.position, f.V.Door),
                    Vector3.Distance(p.transform.position, f.V.Pocket));
                if (d < bd) { bd = d; best = f; }
            }
            if (best == null) return;
            if (best.Ops.Count > 0)
            {
                // Moving every start back a day and zeroing _nextTick lets the next Update pay
                // them all.
                foreach (var o in best.Ops) o.Start -= 1440;
                _nextTick = 0f;
                OfbCore.Log?.Msg("Open For Business dev: " + best.Name + "'s laundering finishes now.");
                return;
            }
            // Changes ownership at no cost and doesn't call Save.
            best.Owned = !best.Owned;
            Apply(best);
            OfbCore.Log?.Msg("Open For Business dev: " + best.Name + "'s " + best.Room
                + " is " + (best.Owned ? "yours (free)" : "for sale again") + ".");
        }

        /// <summary>
        /// One pending operation: Amount in dollars and Start in game minutes as given by Now().
        /// </summary>
        public sealed class Op
        {
            public float Amount;
            public int Start;
        }

        /// <summary>
        /// The stored JSON shape. The collections start empty, so a document missing one of them
        /// still loops over nothing.
        /// </summary>
        private sealed class SaveDoc
        {
            public List<string> Owned { get; set; } = new List<string>();
            public List<SaveOp> Ops { get; set; } = new List<SaveOp>();
            public Dictionary<string, string> Shelves { get; set; } = new Dictionary<string, string>();
        }
        /// <summary>
        /// K holds the front key, A the amount and S the start minute, as Save fills them.
        /// </summary>
        private sealed class SaveOp { public string K { get; set; } public float A { get; set; } public int S { get; set; } }
    }
}
