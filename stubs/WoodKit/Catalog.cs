// Stands in for WoodKit's item catalog: a small working replacement of WoodKit (the maker's
// kit), written from the mod's calls. Items are registered with the game's registry.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace WoodKit
{
    public enum PlaceKind { Ground }

    public class ItemSpec
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float Price { get; set; }
        public PlaceKind Kind { get; set; }
        public int StackLimit { get; set; } = 1;
        public bool NotSold { get; set; }
        public float RotateStep { get; set; }
        public Color IconColor { get; set; }
        public Func<GameObject> BuildModel { get; set; }
    }

    public static class Catalog
    {
        private static readonly Dictionary<string, ItemSpec> Specs = new Dictionary<string, ItemSpec>();

        public static void Add(ItemSpec spec)
        {
            Specs[spec.Id] = spec;
            if (Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(spec.Id) == null)
                Il2CppScheduleOne.Registry.Register(new ItemDefinition(spec.Id, spec.Name, spec.StackLimit));
        }

        // host: the spec added under this id, or null.
        public static ItemSpec Get(string id) => id != null && Specs.TryGetValue(id, out var s) ? s : null;
    }
}
