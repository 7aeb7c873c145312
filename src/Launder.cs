/*
 * A modal laundering panel for one owned front. Show captures the front and preloads an amount.
 * Update closes the panel when the door state changes or Escape or the use key is pressed. Draw
 * renders the panel each frame and submits the chosen amount to Fronts.StartLaundering. The three
 * share the static Open flag, the captured front, the amount and a status message, so only one
 * panel exists at a time. Draw re-clamps the amount every frame because pocket cash and the
 * front's room can change while the panel is open.
 */
using UnityEngine;
using FybCommon;

namespace OpenForBusinessMod
{
    // Money laundering: the player feeds pocket cash into an owned front, up to the
    // room it has left for the day. It lands in the bank account a day later.
    internal static class Launder
    {
        private const string MenuName = "ofb_launder";
        public static bool Open { get; private set; }
        private static Front _f;
        private static float _amount;
        /// <summary>
        /// Unscaled time when Show ran. Update ignores a use-key press within 0.2 seconds of this,
        /// so that press does not close the panel right after it opens.
        /// </summary>
        private static float _openedAt;
        /// <summary>
        /// Null means Draw shows the default pocket-cash note. A laundering attempt sets it, and
        /// only the next Show clears it.
        /// </summary>
        private static string _msg;

        public static void Show(Front f)
        {
            // A second Show while open is ignored, so the first front stays captured. Unowned or
            // null fronts never open the panel.
            if (Open) return;
            if (f == null || !f.Owned) return;
            _f = f;
            // Preloads the largest whole amount allowed. For example, room left 2500 and cash
            // 1834.6 give 1834.
            _amount = Mathf.Min(f.RoomLeft, Mathf.Floor(Counter.Cash()));
            _msg = null;
            _openedAt = Time.unscaledTime;
            Open = true;
            FortifyApi.OpenMenu(MenuName);
        }

        public static void Close()
        {
            if (!Open) return;
            Open = false;
            FortifyApi.CloseMenu(MenuName);
        }

        public static void Update()
        {
            if (!Open) return;
            // Closes once there is no current door or Doors is busy, as well as on Escape or a
            // late use-key press.
            if (Doors.Current == null || Doors.Busy
                || FortifyApi.KeyDown(KeyCode.Escape)
                || (FortifyApi.KeyDown(FortifyApi.UseKey) && Time.unscaledTime > _openedAt + 0.2f))
                Close();
        }

        public static void Draw()
        {
            if (!Open || _f == null) return;
            float w = 560f, h = 430f;
            var panel = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            FortifyApi.UiFill(panel, new Color(0.05f, 0.07f, 0.05f, 0.95f));
            FortifyApi.UiFrame(panel, new Color(0.35f, 0.75f, 0.35f), 2f);
            FortifyApi.UiText(new Rect(panel.x, panel.y + 10f, w, 34f), _f.Name.ToUpperInvariant() + "  -  LAUNDERING", 22, new Color(0.6f, 1f, 0.6f), TextAnchor.MiddleCenter, true);

            float cap = _f.Capacity, going = _f.Laundering, free = _f.RoomLeft, cash = Counter.Cash();
            FortifyApi.UiText(new Rect(panel.x + 20f, panel.y + 50f, w - 40f, 24f),
                $"Capacity {Fronts.Money(cap)} a day.   Going through now {Fronts.Money(going)}.   Free {Fronts.Money(free)}.",
                15, Color.white, TextAnchor.MiddleCenter, true);

            float oy = panel.y + 82f;
            if (_f.Ops.Count == 0)
            {
                FortifyApi.UiText(new Rect(panel.x + 20f, oy, w - 40f, 22f), "Nothing going through right now.",
                    14, new Color(0.75f, 0.8f, 0.75f), TextAnchor.MiddleCenter, true);
                oy += 24f;
            }
            // At most five operations are listed; any beyond the fifth are not drawn.
            for (int i = 0; i < _f.Ops.Count && i < 5; i++)
            {
                var op = _f.Ops[i];
                int m = Fronts.MinutesLeft(op);
                // MinutesLeft is split into hours and zero-padded minutes, so 125 shows as "2h
                // 05m".
                FortifyApi.UiText(new Rect(panel.x + 20f, oy, w - 40f, 22f), $"{Fronts.Money(op.Amount)}  -  clean in {m / 60}h {m % 60:00}m",
                    14, new Color(0.8f, 0.9f, 0.8f), TextAnchor.MiddleLeft, false);
                oy += 22f;
            }

            // Cash being fed in: the lesser of what's cash-held and room left, ready to go.
            float max = Mathf.Floor(Mathf.Min(free, cash));
            // If cash drops elsewhere while open, for example from 1834 to 900, the amount shrinks
            // to 900 on the next frame.
            _amount = Mathf.Clamp(_amount, 0f, max);

            float row = panel.y + 220f;
            FortifyApi.UiText(new Rect(panel.x, row, w, 40f), Fronts.Money(_amount), 34, new Color(0.7f, 1f, 0.7f), TextAnchor.MiddleCenter, true);
            float bx = panel.x + 30f, bw = 76f;
            string[] lbl = { "-1000", "-100", "+100", "+1000", "All" };
            // Deltas line up with the labels by index. A zero marks "All", which jumps straight to
            // max instead of adding.
            float[] dl = { -1000f, -100f, 100f, 1000f, 0f };
            for (int i = 0; i < lbl.Length; i++)
                if (FortifyApi.UiButton(new Rect(bx + i * (bw + 22f), row + 52f, bw, 38f), lbl[i], true, false, 15))
                    _amount = dl[i] == 0f ? max : Mathf.Clamp(_amount + dl[i], 0f, max);

            // Below 1 the button is passed false, which covers the case where there is no cash or
            // no room left.
            bool ok = _amount >= 1f && _amount <= max;
            if (FortifyApi.UiButton(new Rect(panel.center.x - 110f, row + 104f, 220f, 46f), "Launder it", ok, false, 18))
            {
                // On success the amount resets to 0, so another click needs a new amount before
                // anything else is submitted.
                if (Fronts.StartLaundering(_f, _amount))
                {
                    _msg = Fronts.Money(_amount) + " is going through. It lands in your bank account in 24 hours.";
                    _amount = 0f;
                }
                else _msg = "That didn't go through.";
            }

            string note = _msg ?? "Cash in your pockets " + Fronts.Money(cash) + ".  It comes out clean in your bank account a day later.";
            FortifyApi.UiText(new Rect(panel.x + 10f, panel.yMax - 44f, w - 20f, 36f), note, 14, new Color(0.85f, 0.9f, 0.85f), TextAnchor.MiddleCenter, true);
        }
    }
}
