/*
 * Phone app that lists the game's businesses the player owns and every back-room front, with a
 * header totalling capacity and money in progress. Build lays out the title, the header and a
 * scroll list once, when the UI is created. Tick is static and works on the last created instance:
 * while the app is open it calls Fill at most once per real second. Fill redraws the rows only
 * when their combined text differs from the last one shown. A closed app clears that text, so the
 * screen is always redrawn when it opens again.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using S1API.PhoneApp;
using S1API.UI;
using Il2CppScheduleOne.Property;

namespace OpenForBusinessMod
{
    // The phone app: what you run, and how it is doing - the game's own
    // businesses and yours, with what each one puts through in a day.
    public sealed class FrontsApp : PhoneApp
    {
        /// <summary>
        /// Static so the static Tick can reach the app; set in OnCreated.
        /// </summary>
        private static FrontsApp _instance;
        private RectTransform _list;
        private Text _head;
        /// <summary>
        /// The last rows and header drawn, joined; null forces the next Fill to redraw.
        /// </summary>
        private string _shown = "";
        private static Sprite _icon;
        private static float _nextFill;

        protected override string AppName { get { return "OpenForBusiness_Businesses"; } }
        protected override string AppTitle { get { return "Businesses"; } }
        protected override string IconLabel { get { return "Business"; } }
        protected override string IconFileName { get { return AppName + ".png"; } }
        /// <summary>
        /// The icon is made once by MakeIcon and cached in a static field.
        /// </summary>
        protected override Sprite IconSprite { get { return _icon != null ? _icon : (_icon = MakeIcon()); } }

        protected override void OnCreated()
        {
            base.OnCreated();
            _instance = this;
        }

        protected override void OnCreatedUI(GameObject container)
        {
            // A failure is logged and the screen is left as far as it got.
            try { Build(container); }
            catch (Exception e)
            {
                try { OfbCore.Log?.Warning("Businesses app: couldn't build its screen (" + e.Message + ")."); }
                catch { }
            }
        }

        private void Build(GameObject container)
        {
            GameObject root = UIFactory.Panel("BizPanel", container.transform,
                new Color(0.06f, 0.08f, 0.07f));
            Place(UIFactory.Text("Title", "YOUR BUSINESSES", root.transform, 26,
                TextAnchor.UpperCenter, FontStyle.Bold).rectTransform, -8f, 40f, 20f);

            _head = UIFactory.Text("Head", "", root.transform, 16,
                TextAnchor.UpperCenter, FontStyle.Normal);
            _head.color = new Color(0.72f, 0.88f, 0.72f);
            _head.horizontalOverflow = HorizontalWrapMode.Wrap;
            _head.supportRichText = true;
            Place(_head.rectTransform, -44f, 46f, 30f);

            _list = UIFactory.ScrollableVerticalList("BizList", root.transform, out ScrollRect scroll);
            // Sets the list's width delta to zero and keeps its height.
            _list.sizeDelta = new Vector2(0f, _list.sizeDelta.y);
            // Stop inside the panel: the game's own lists fill all the way
            // down, and the last line hangs off the bottom of the screen.
            var box = scroll.GetComponent<RectTransform>();
            if (box != null)
            {
                box.anchorMin = new Vector2(0f, 0f);
                box.anchorMax = new Vector2(1f, 1f);
                box.offsetMin = new Vector2(10f, 10f);
                // 10 px margins, and 96 px at the top to clear the title (y -8, 40 tall) and the
                // header (y -44, 46 tall, ending at -90).
                box.offsetMax = new Vector2(-10f, -96f);
            }
            // Scroll at least 40 pixels a click.
            if (scroll != null) scroll.scrollSensitivity = Mathf.Max(scroll.scrollSensitivity, 40f);
            // Cleared so this first Fill always draws.
            _shown = null;
            Fill();
        }

        /// <summary>
        /// Stretches the element across the top of its parent, measured down from the top edge by
        /// y. A negative width delta of margin makes it margin narrower than the parent, split
        /// evenly, so 20 leaves 10 px per side.
        /// </summary>
        private static void Place(RectTransform rt, float y, float h, float margin)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(-margin, h);
            rt.anchoredPosition = new Vector2(0f, y);
        }

        public static void Tick()
        {
            if (_instance == null || Time.unscaledTime < _nextFill) return;
            _nextFill = Time.unscaledTime + 1f;
            bool open = false;
            try { open = _instance.IsOpen(); } catch { }
            // A closed app clears _shown, so the first Fill after opening redraws even if nothing
            // changed.
            if (!open) { _instance._shown = null; return; }
            try { _instance.Fill(); } catch { }
        }

        private void Fill()
        {
            // Both are null until Build has run.
            if (_list == null || _head == null) return;
            var rows = new List<string>();
            float cap = 0f;
            float going = 0f;

            // The game's own businesses that you own.
            try
            {
                // An exception while reading the game's businesses is swallowed; the rows added
                // before it stay and the fronts still follow.
                var owned = Business.OwnedBusinesses;
                for (int i = 0; owned != null && i < owned.Count; i++)
                {
                    Business b = owned[i];
                    if (b == null) continue;
                    float c = b.LaunderCapacity;
                    float l = b.currentLaunderTotal;
                    int n = 0;
                    try { n = b.LaunderingOperations != null ? b.LaunderingOperations.Count : 0; }
                    catch { }
                    cap += c;
                    going += l;
                    rows.Add("<b>" + Safe(b.PropertyName) + "</b>\n<size=15>Launders "
                        + Fronts.Money(c) + " a day.  Going through: " + Fronts.Money(l)
                        + (n > 0 ? " (" + n + ")" : "")
                        + ".  Free: " + Fronts.Money(Mathf.Max(0f, c - l)) + "</size>");
                }
            }
            catch { }

            // Yours: the back rooms.
            foreach (Front f in Venues.Fronts)
            {
                if (f.Owned)
                {
                    cap += f.Capacity;
                    going += f.Laundering;
                    string done = "";
                    // Starts at int.MaxValue and keeps the smallest time left across the front's
                    // operations; with none it stays there and no "next clean" text is shown. 545
                    // minutes reads as "9h 05m".
                    int left = int.MaxValue;
                    foreach (var op in f.Ops)
                        left = Math.Min(left, Fronts.MinutesLeft(op));
                    if (left != int.MaxValue)
                        done = "  Next clean in " + (left / 60) + "h " + (left % 60).ToString("00") + "m.";
                    rows.Add("<b>" + f.Name + " (" + f.Room + ")</b>\n<size=15>Launders "
                        + Fronts.Money(f.Capacity) + " a day.  Going through: "
                        + Fronts.Money(f.Laundering) + ".  Free: " + Fronts.Money(f.RoomLeft) + "." + done + "</size>");
                }
                else
                {
                    rows.Add("<color=#c8c8b0><b>" + f.Name + " (" + f.Room + ") - for sale</b>\n<size=15>"
                        + Fronts.Money(f.Price) + ".  Launders " + Fronts.Money(f.Capacity) + " a day.  " + Where(f) + "</size></color>");
                }
            }

            // The header counts both kinds of business; a capacity of zero gets the text for
            // owning none.
            _head.text = cap > 0f
                ? "Laundering " + Fronts.Money(going) + " of " + Fronts.Money(cap) + " a day across your fronts."
                : "You don't own a business yet. Ray sells the town's own; three back rooms are for sale in their shops.";

            // Rows plus header form the signature; an unchanged signature leaves the current rows
            // alone.
            string sig = string.Join("|", rows) + _head.text;
            if (sig == _shown) return;
            _shown = sig;
            // Old rows are destroyed back to front before the new ones are built.
            for (int i = _list.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(_list.GetChild(i).gameObject);
            foreach (string r in rows)
            {
                GameObject row = new GameObject("Row");
                row.transform.SetParent(_list, false);
                row.AddComponent<RectTransform>();
                LayoutElement le = row.AddComponent<LayoutElement>();
                // Every row gets a fixed height of 76 px.
                le.preferredHeight = 76f;
                le.minHeight = 76f;
                Image bg = row.AddComponent<Image>();
                bg.color = new Color(0.12f, 0.15f, 0.13f);
                Text t = UIFactory.Text("Text", r, row.transform, 19, TextAnchor.MiddleLeft, FontStyle.Normal);
                t.horizontalOverflow = HorizontalWrapMode.Wrap;
                t.supportRichText = true;
                RectTransform rt = t.rectTransform;
                rt.anchorMin = new Vector2(0f, 0f);
                rt.anchorMax = new Vector2(1f, 1f);
                rt.offsetMin = new Vector2(12f, 3f);
                rt.offsetMax = new Vector2(-12f, -3f);
            }
        }

        /// <summary>
        /// One front key gets a fixed direction; the others are sent inside the shop, with its
        /// area.
        /// </summary>
        private static string Where(Front f)
        {
            return f.Key == "hank"
                ? "Through the door at the back of Handy Hank's Hardware."
                : "Ask inside " + f.Name + ", " + f.V.Area + ".";
        }

        private static string Safe(string s)
        {
            // Returns the fallback name when the property name is null or empty.
            return string.IsNullOrEmpty(s) ? "Business" : s;
        }

        /// <summary>
        /// Draws a 128 by 128 shop icon pixel by pixel. Later tests overwrite earlier ones, so the
        /// window, door and handle go over the cream front. z counts rows from the bottom, as
        /// SetPixels32 does. The awning alternates 12 px stripes: x 18-29 red, 30-41 cream, and so
        /// on.
        /// </summary>
        private static Sprite MakeIcon()
        {
            var px = new Color32[128 * 128];
            var green = new Color(0.12f, 0.36f, 0.20f);
            var cream = new Color(0.96f, 0.94f, 0.88f);
            var red = new Color(0.85f, 0.20f, 0.18f);
            var window = new Color(0.55f, 0.80f, 0.95f);
            for (int z = 0; z < 128; z++)
            for (int x = 0; x < 128; x++)
            {
                Color c = green;
                // shop front, striped awning, window, door and handle
                if (x >= 22 && x <= 106 && z >= 20 && z <= 78) c = cream;
                if (x >= 18 && x <= 110 && z > 78 && z <= 98) c = ((x - 18) / 12 % 2 == 0) ? red : cream;
                if (z > 98 && z <= 104 && x >= 18 && x <= 110) c = red;
                if (x >= 30 && x <= 60 && z >= 34 && z <= 66) c = window;
                if (x >= 72 && x <= 96 && z >= 20 && z <= 66) c = new Color(0.35f, 0.22f, 0.12f);
                if (x >= 90 && x <= 93 && z >= 40 && z <= 44) c = new Color(0.95f, 0.80f, 0.30f);
                px[z * 128 + x] = c;
            }
            var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            tex.SetPixels32(px);
            tex.Apply();
            // Both the texture and the sprite are kept from unused-asset unloading so the cached
            // icon stays valid.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var spr = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
            spr.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return spr;
        }
    }
}
