/*
 * Runs a venue's purchase menu as a static, frame-driven overlay. Show opens it for one venue,
 * Update reads keys each frame to buy or close, and Draw paints the panel plus a separate caption
 * line that appears only while the panel is closed. Every purchase goes through Pay, which charges
 * the wallet first and the bank second, then hands over a to-go item, runs the item's Give
 * callback, or heals on the spot. State lives in static fields shared by all venues, so only one
 * menu is open at a time, and a flag keeps the restroom coroutine from overlapping itself.
 */
using UnityEngine;

namespace OpenForBusinessMod
{
    /// <summary>
    /// The counter menu of a venue: number keys or a click buy, the use key or Esc closes it.
    /// </summary>
    internal static class Counter
    {
        private const string MenuName = "ofb_counter";
        /// <summary>
        /// The venue whose menu is showing; Close clears it, and Draw checks it for null before
        /// reading it.
        /// </summary>
        private static Venue _v;
        /// <summary>
        /// Both messages expire against unscaled time, so they keep counting down while game time
        /// is paused.
        /// </summary>
        private static string _msg; private static float _msgUntil;
        private static string _say; private static float _sayUntil;
        /// <summary>
        /// _openedAt feeds the use-key delay in Update; _restroom is set for as long as
        /// RestroomRoutine runs.
        /// </summary>
        private static bool _restroom; private static float _openedAt;

        public static bool Open { get; private set; }

        public static void Show(Venue v)
        {
            // A second Show while a menu is open is ignored rather than switching venues.
            if (v?.Menu == null || Open) return;
            // Clearing _msg keeps a leftover hint from the last visit out of the new panel.
            _v = v; _msg = null; _openedAt = Time.unscaledTime;
            Open = true;
            FybCommon.FortifyApi.OpenMenu(MenuName);
        }

        public static void Close()
        {
            if (!Open) return;
            Open = false; _v = null;
            FybCommon.FortifyApi.CloseMenu(MenuName);
        }

        /// <summary>A line of text shown near the bottom of the screen while the menu is closed.</summary>
        public static void Say(string text, float seconds)
        {
            _say = text; _sayUntil = Time.unscaledTime + seconds;
        }

        public static void Update()
        {
            if (!Open) return;
            // Walked out while it was open (or someone hit a door): the menu goes with it.
            if (Doors.Current == null || Doors.Busy) { Close(); return; }
            if (FybCommon.FortifyApi.KeyDown(KeyCode.Escape)) { Close(); return; }
            // The key that opened it has to close it, or it opens and shuts the same frame.
            if (FybCommon.FortifyApi.KeyDown(FybCommon.FortifyApi.UseKey) &&
                Time.unscaledTime > _openedAt + 0.2f) { Close(); return; }
            // Alpha1 + i relies on the digit key codes being consecutive. Only the first nine
            // items get keys, so on a twelve-item menu, items ten to twelve can only be clicked.
            for (int i = 0; i < _v.Menu.Length && i < 9; i++)
                if (FybCommon.FortifyApi.KeyDown(KeyCode.Alpha1 + i))
                    Buy(_v, _v.Menu[i]);
        }

        public static void Draw()
        {
            if (!string.IsNullOrEmpty(_say) && Time.unscaledTime < _sayUntil && !Open)
            {
                // Capped at 900 px with a 20 px margin on each side: an 800 px screen gives a 760
                // px strip.
                float sw = Mathf.Min(900f, Screen.width - 40f);
                var sr = new Rect((Screen.width - sw) / 2f, Screen.height * 0.78f, sw, 44f);
                FybCommon.FortifyApi.UiFill(sr, new Color(0f, 0f, 0f, 0.6f));
                FybCommon.FortifyApi.UiText(sr, _say, 17, new Color(1f, 0.95f, 0.85f), TextAnchor.MiddleCenter, true);
            }
            if (!Open || _v == null) return;
            Venue v = _v;

            // Each row adds 58 px and the title and hint add 120, so a four-item menu is 120 + 4 ×
            // 58 = 352 px tall.
            float w = 520f, h = 120f + v.Menu.Length * 58f;
            var panel = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            FybCommon.FortifyApi.UiFill(panel, new Color(0.06f, 0.06f, 0.07f, 0.94f));
            FybCommon.FortifyApi.UiFrame(panel, v.Trim, 2f);
            FybCommon.FortifyApi.UiText(new Rect(panel.x, panel.y + 10f, w, 34f), v.Name.ToUpperInvariant(), 24,
                v.Key == "arcade" ? new Color(1f, 0.45f, 0.75f) : new Color(1f, 0.85f, 0.5f),
                TextAnchor.MiddleCenter, true);

            float y = panel.y + 52f;
            for (int i = 0; i < v.Menu.Length; i++)
            {
                MenuItem m = v.Menu[i];
                var row = new Rect(panel.x + 16f, y, w - 32f, 52f);
                // Prices are shown rounded to a whole dollar; zero or negative reads as free.
                string price = m.Price <= 0 ? "free" : $"${m.Price:0}";
                if (FybCommon.FortifyApi.UiButton(new Rect(row.xMax - 120f, row.y + 6f, 120f, 40f), price,
                        Affordable(m.Price), false, 17))
                    Buy(v, m);
                var num = new Rect(row.x, row.y, row.width - 130f, 26f);
                var note = new Rect(row.x + 22f, row.y + 24f, row.width - 150f, 24f);
                FybCommon.FortifyApi.UiText(num, $"{i + 1}.  {m.Name}", 18, Color.white, TextAnchor.MiddleLeft, true);
                if (!string.IsNullOrEmpty(m.Note))
                    FybCommon.FortifyApi.UiText(note, m.Note, 14, new Color(0.75f, 0.75f, 0.78f),
                        TextAnchor.MiddleLeft, false);
                y += 58f;
            }
            // A fresh message from Tell replaces the cash and controls line for its 2.5 seconds.
            string hint = !string.IsNullOrEmpty(_msg) && Time.unscaledTime < _msgUntil ? _msg
                : $"Cash ${Cash():N0}.  Number keys or click to buy, {FybCommon.FortifyApi.UseKey} or Esc to close.";
            FybCommon.FortifyApi.UiText(new Rect(panel.x + 10f, panel.yMax - 52f, w - 20f, 44f), hint, 15,
                new Color(0.85f, 0.9f, 0.8f), TextAnchor.MiddleCenter, true);
        }

        public static float Cash()
        {
            // Any failure reading the balance counts as zero, so the drawing loop never throws and
            // the item just reads as unaffordable.
            try { return OpenForBusinessMod.Cash.Balance(); } catch { return 0f; }
        }

        /// <summary>What the bank account can cover.</summary>
        public static float Bank()
        {
            try { return OpenForBusinessMod.Cash.Online(); } catch { return 0f; }
        }

        /// <summary>Cash pays first, and the bank covers it when the wallet is short.</summary>
        public static bool Affordable(float price)
            => price <= 0 || Cash() >= price || Bank() >= price;

        /// <summary>
        /// Returns true when nothing is owed or one charge went through. A price is never split:
        /// with 30 owed, 20 in the wallet and 50 in the bank, the bank pays all 30. An exception is
        /// logged and treated as not paid.
        /// </summary>
        public static bool Pay(float price, string what, string where)
        {
            if (price <= 0) return true;
            try
            {
                if (Cash() >= price) { OpenForBusinessMod.Cash.Change(-price, true, true); return true; }
                if (Bank() >= price) { OpenForBusinessMod.Cash.Online(where, -price, 1f, what); return true; }
            }
            catch (System.Exception ex) { OfbCore.Log?.Warning("Open For Business: the payment didn't go through (" + ex.Message + ")."); }
            return false;
        }

        private static void Buy(Venue v, MenuItem m)
        {
            // Payment comes before the item is handed over, which is why a failed Give below has
            // to put money back.
            if (!Pay(m.Price, m.Name, v.Name)) { Tell("You can't afford that."); return; }
            if (ToGo.IsToGo(m))
            {
                // The verb in the message comes from matching words in the lower-cased item name;
                // any name without them gets "eat".
                if (ToGo.Give(m))
                    Tell((m.Says ?? "Thanks!") + "  (In your pockets - hold it and click to " +
                         (m.Name.ToLowerInvariant().Contains("water") || m.Name.ToLowerInvariant().Contains("soda") ||
                          m.Name.ToLowerInvariant().Contains("coffee") || m.Name.ToLowerInvariant().Contains("beer") ||
                          m.Name.ToLowerInvariant().Contains("shot") ? "drink" : "eat") + " it.)");
                else
                { Heal(m.Heal); Tell("Your pockets are full, so you have it right here. " + m.Says); }
                Staff.Nod(v);
                return;
            }
            // A Give callback that throws counts the same as one reporting the item didn't fit.
            if (m.Give != null)
            {
                bool had = false;
                try { had = m.Give(); } catch { }
                if (!had)
                {
                    // The item didn't fit: the money goes back.
                    try { if (m.Price > 0) OpenForBusinessMod.Cash.Change(m.Price, true, false); }
                    catch { }
                    Tell("Your pockets are full."); return;
                }
            }
            Heal(m.Heal);
            Tell(m.Says ?? "Thanks!");
            Staff.Nod(v);
        }

        /// <summary>Buy an item by name.</summary>
        public static void BuyDirect(Venue v, string name)
        {
            // Buys the first item whose name matches exactly; an unknown name does nothing.
            // Messages go to the caption, which shows only while the panel is closed.
            if (v?.Menu == null) return;
            foreach (MenuItem m in v.Menu)
                // A to-go item goes in your pockets; one that doesn't fit is used on the spot.
                if (m.Name == name) { if (!Pay(m.Price, m.Name, v.Name)) { Say("You can't afford that.", 2f); return; } if (!ToGo.Give(m)) Heal(m.Heal);
                    Say(m.Says ?? "Thanks!", 2.5f); return; }
        }

        /// <summary>
        /// This hint is drawn only inside the open panel.
        /// </summary>
        private static void Tell(string s) { _msg = s; _msgUntil = Time.unscaledTime + 2.5f; }

        public static void Heal(float amount)
        {
            // Zero or negative amounts skip the call entirely.
            if (amount <= 0) return;
            try
            {
                var p = Il2CppScheduleOne.PlayerScripts.Player.Local;
                p?.Health?.RecoverHealth(amount);
            }
            catch { }
        }

        // -- Restroom ------------------------------------------------------------------
        public static void Restroom(Venue v)
        {
            // A call while the sequence is already running is ignored.
            if (!_restroom) MelonLoader.MelonCoroutines.Start(RestroomRoutine());
        }

        private static System.Collections.IEnumerator RestroomRoutine()
        {
            _restroom = true;
            Say("...", 2.2f);
            FybCommon.FortifyApi.OpenMenu("ofb_restroom");
            float t = 0;
            // Counting unscaled time makes the wait 2.2 real seconds, matching how long the "..."
            // caption stays up.
            while (t < 2.2f) { t += Time.unscaledDeltaTime; yield return null; }
            FybCommon.FortifyApi.CloseMenu("ofb_restroom");
            Heal(10f);
            Say("*flush*  You feel a lot better. The Piss Hut lives up to its name.", 3.5f);
            // The flag is only cleared here, after the heal and the closing message.
            _restroom = false;
        }
    }
}
