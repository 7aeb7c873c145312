// Stand-in for the game's save data types: a storage container's contents as JSON, and
// the player's save record (whose constructor the mod patches with Harmony).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.Persistence.Datas
{
    public class ItemSet
    {
        // Each slot's item id ("" when empty) and quantity.
        private readonly List<(string Id, int Quantity)> _items = new List<(string, int)>();

        private ItemSet() { }

        public ItemSet(Il2CppSystem.Collections.Generic.List<ItemSlot> itemSlots)
        {
            for (int i = 0; i < itemSlots.Count; i++)
            {
                var inst = itemSlots[i]?.ItemInstance;
                _items.Add((inst?.ID ?? "", inst?.Quantity ?? 0));
            }
        }

        public string GetJSON()
        {
            var items = new JsonArray();
            foreach (var (id, quantity) in _items) items.Add(new JsonObject { ["ID"] = id, ["Quantity"] = quantity });
            return new JsonObject { ["Items"] = items }.ToJsonString();
        }

        public static bool TryDeserialize(string json, out ItemSet itemSet)
        {
            itemSet = null;
            try
            {
                if (!(JsonNode.Parse(json)?["Items"] is JsonArray items)) return false;
                var set = new ItemSet();
                foreach (var item in items)
                    set._items.Add(((string)item["ID"] ?? "", (int)item["Quantity"]));
                itemSet = set;
                return true;
            }
            catch (Exception) { return false; }
        }

        // Fills the slots in order; empty entries and items the registry doesn't know clear the slot.
        public void LoadTo(Il2CppSystem.Collections.Generic.List<ItemSlot> slots)
        {
            for (int i = 0; i < slots.Count && i < _items.Count; i++)
            {
                var (id, quantity) = _items[i];
                var slot = slots[i];
                if (slot == null) continue;
                var def = Registry.GetItem<ItemDefinition>(id);
                if (def != null && quantity > 0) slot.SetStoredItem(def.GetDefaultInstance(quantity), true);
                else slot.ClearStoredInstance(true);
            }
        }
    }

    public class PlayerData
    {
        public Vector3 Position { get; set; }
        public float Rotation { get; set; }

        // Not inlined, so a Harmony patch on it always runs.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerData(string playerCode, Vector3 playerPos, float playerRot, bool introCompleted)
        {
            Position = playerPos;
            Rotation = playerRot;
        }
    }
}
