// Stand-in for the game's player types: the local player, its crime state and health,
// camera, movement and inventory.
using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence.Datas;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : Component
    {
        public static Player Local { get; set; } // host: set
        public bool IsInVehicle { get; set; } // host: set
        public bool IsSkating { get; set; } // host: set
        public PlayerCrimeData CrimeData { get; } = new PlayerCrimeData();
        public PlayerHealth Health { get; } = new PlayerHealth();

        public PlayerData GetPlayerData() => new PlayerData("local", transform.position, transform.rotation.eulerAngles.y, true);
    }

    public class PlayerCrimeData
    {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }
        public EPursuitLevel CurrentPursuitLevel { get; set; } // host: set
    }

    // Name invented: the type of Player.Health.
    public class PlayerHealth
    {
        public float CurrentHealth { get; set; } = 100f; // host: get/set
        // Capped at full health, 100.
        public void RecoverHealth(float recovery) => CurrentHealth = Math.Min(100f, CurrentHealth + recovery);
    }

    // Lives on a child of the player's GameObject, 1.6 m up (the host builds it).
    public class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        // Turns at once, whatever the duration.
        public void LookAt(Vector3 point, float duration)
        {
            var d = point - transform.position;
            if (d.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(d, Vector3.up);
        }
    }

    public class PlayerMovement : PlayerSingleton<PlayerMovement>
    {
        public bool CanMove { get; set; } = true;

        public void Teleport(Vector3 position, Quaternion rotation, bool flag)
        {
            var p = Player.Local;
            if (p == null) return;
            p.transform.position = position;
            p.transform.rotation = rotation;
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam != null) cam.transform.localRotation = Quaternion.identity;
        }
    }

    public class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public ItemSlot[] Slots { get; set; } = { new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot(), new ItemSlot() }; // host: the hotbar
        public int EquippedIndex { get; set; } = -1; // host: the equipped slot, -1 for none
        public bool EquippingEnabled { get; private set; } = true; // host: read

        public ItemSlot equippedSlot => EquippedIndex >= 0 && EquippedIndex < Slots.Length ? Slots[EquippedIndex] : null;

        public void SetEquippingEnabled(bool enabled) => EquippingEnabled = enabled;

        public bool CanItemFitInInventory(ItemInstance item, int quantity)
        {
            if (item == null) return false;
            int room = 0, limit = Limit(item);
            foreach (var s in Slots)
            {
                if (s == null || s.IsLocked) continue;
                if (s.ItemInstance == null) room += limit;
                else if (s.ItemInstance.ID == item.ID) room += Math.Max(0, limit - s.Quantity);
            }
            return room >= quantity;
        }

        // Tops up stacks of the same item first, then fills empty slots; what doesn't fit is lost.
        public void AddItemToInventory(ItemInstance item)
        {
            if (item == null) return;
            int left = item.Quantity, limit = Limit(item);
            foreach (var s in Slots)
            {
                if (left <= 0 || s == null || s.IsLocked || s.ItemInstance == null || s.ItemInstance.ID != item.ID) continue;
                int n = Math.Min(Math.Max(0, limit - s.Quantity), left);
                s.ChangeQuantity(n, false);
                left -= n;
            }
            foreach (var s in Slots)
            {
                if (left <= 0 || s == null || s.IsLocked || s.ItemInstance != null) continue;
                int n = Math.Min(limit, left);
                s.SetStoredItem(new ItemInstance(item.Definition, n), false);
                left -= n;
            }
        }

        private static int Limit(ItemInstance item) => Math.Max(1, item.Definition?.StackLimit ?? 1);
    }
}
