using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;
using FybCommon;
using WoodKit;

namespace OpenForBusinessMod;

/// <summary>
/// To-go food. Each counter menu item that heals is wrapped as a held item: you hold the carton,
/// click, and eat it to heal (see Held). Each item uses one bundled glTF model picked by name.
/// </summary>
internal static class ToGo
{
    private sealed class Food { public string Id, Name, Model, Verb; public float Heal; }
    /// <summary>
    /// Lookups by item id ignore case.
    /// </summary>
    private static readonly Dictionary<string, Food> ById = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<MenuItem, string> ByItem = new();
    public static void Register()
    {
        foreach (Venue v in Venues.All)
        {
            if (v?.Menu == null) continue;
            foreach (MenuItem m in v.Menu)
            {
                // Only healing items with no Give become to-go food.
                if (m == null || m.Give != null || m.Heal <= 0f) continue; // items that give something aren't to-go
                // ByItem is filled before the duplicate check. Items whose names slug the same, at
                // any venue, share one id and the first registration's Food and spec.
                string id = "ofb_food_" + Slug(m.Name); ByItem[m] = id;
                if (ById.ContainsKey(id)) continue;
                string model = ModelFor(m.Name, out string verb);
                var f = new Food { Id = id, Name = m.Name, Model = model, Heal = m.Heal, Verb = verb };
                ById[id] = f;
                Catalog.Add(new ItemSpec
                {
                    Id = id, Name = Char.ToUpperInvariant(m.Name[0]) + m.Name.Substring(1),
                    Description = $"From {v.Name}. Hold it and click to {verb.ToLowerInvariant()} it (+{m.Heal:0} health).",
                    Price = m.Price, Kind = PlaceKind.Ground, StackLimit = 10,
                    NotSold = true,
                    IconColor = verb == "Drink" ? new Color(0.85f, 0.2f, 0.15f) : new Color(0.9f, 0.85f, 0.75f),
                    BuildModel = () => GltfLoader.LoadEmbedded(model, Models.Root)
                });
                // Held runs while the item is the active slot.
                Kit.CustomPlace[id] = Held;
            }
        }
    }

    /// Picks the bundled model for an item by its name, and whether it is drunk or eaten.
    private static string ModelFor(string name, out string verb)
    {
        // Order matters. "bottle" and "cold beer" are tested before plain "beer", and every drink
        // test runs before the food tests. "Cold Beer" gets the bottle, and anything unmatched is
        // eaten from the box.
        string n = name.ToLowerInvariant();
        verb = "Drink";
        if (n.Contains("bottle") || n.Contains("cold beer")) return "OFB_ToGoBottle.glb";
        if (n.Contains("soda") || n.Contains("coffee") || n.Contains("beer") || n.Contains("water") || n.Contains("shot")) return "OFB_ToGoCup.glb";
        verb = "Eat";
        if (n.Contains("pizza") || n.Contains("pie")) return "OFB_ToGoPizza.glb";
        if (n.Contains("chips") || n.Contains("candy") || n.Contains("nuts")) return "OFB_ToGoBag.glb";
        return "OFB_ToGoBox.glb";
    }

    /// <summary>
    /// Letters and digits are kept, and each run of other characters becomes one '_'. "Mom's Pie!"
    /// becomes "mom_s_pie".
    /// </summary>
    private static string Slug(string s)
    {
        var sb = new StringBuilder();
        string l = s.ToLowerInvariant();
        for (int i = 0; i < l.Length; i++)
        {
            char c = l[i];
            if (Char.IsLetterOrDigit(c)) sb.Append(c);
            else if (sb.Length > 0 && sb[sb.Length - 1] != '_') sb.Append('_');
        }
        return sb.ToString().Trim('_');
    }

    /// Gives the player the to-go item for this menu entry via the inventory. False if the entry
    /// has no to-go form, so the caller can keep another reward instead.
    public static bool Give(MenuItem m)
    {
        // False for null or for items that Register skipped.
        if (m == null || !ByItem.TryGetValue(m, out string id)) return false;
        return Prizes.GiveItem(id);
    }

    /// True for menu entries that have a to-go form (the same test Give uses).
    public static bool IsToGo(MenuItem m) => m != null && ByItem.ContainsKey(m);

    /// Held while it's your active slot (WoodKit.Kit.CustomPlace): a click eats it.
    private static float _ateAt = -10f;
    private static bool Held(ItemSpec spec, Camera cam, Player player, out string hint)
    {
        hint = null;
        // Returns false for specs that aren't to-go food.
        if (!ById.TryGetValue(spec.Id, out Food f)) return false;
        hint = $"[Click] {f.Verb} the {f.Name.ToLowerInvariant()}  (+{f.Heal:0} health)";
        // A visible cursor means a menu owns input.
        if (Cursor.visible) return true;
        // A 0.4 s cooldown after eating stops one press from eating twice. _ateAt starts at -10,
        // so the first click is never blocked.
        if (Time.unscaledTime - _ateAt < 0.4f) return true;
        if (!Input.GetMouseButtonDown(0)) return true;
        Eat(f);
        return true;
    }

    /// The held item is used up and its heal lands as health.
    private static bool Eat(Food f)
    {
        // Heals only if the equipped item was actually taken.
        if (!Prizes.TakeEquipped()) return false;
        _ateAt = Time.unscaledTime;
        Counter.Heal(f.Heal);
        FortifyApi.Notify(f.Verb == "Drink" ? "Refreshing" : "Tasty",
            $"You {f.Verb.ToLowerInvariant()} the {f.Name.ToLowerInvariant()}.");
        return true;
    }

    /// dev: eat whatever food is equipped, without needing a click.
    public static string DevEat()
    {
        string held = null;
        try { held = PlayerSingleton<PlayerInventory>.Instance?.equippedSlot?.ItemInstance?.ID; } catch { }
        // A null id gives the message with an empty name.
        if (held == null || !ById.TryGetValue(held, out Food f)) return "not holding food (" + held + ")";
        return Eat(f) ? "ate " + f.Name : "couldn't";
    }

}
