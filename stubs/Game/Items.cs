// Stand-in for the game's item types: definitions, the registry that finds them, stacks
// (instances), slots, and the slot-owner wrapper that reaches an injected owner object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.ItemFramework;

namespace Il2CppScheduleOne
{
    public static class Registry
    {
        private static readonly Dictionary<string, ItemDefinition> Items = new Dictionary<string, ItemDefinition>();

        // host: add an item (WoodKit's catalog does this).
        public static void Register(ItemDefinition def) => Items[def.ID] = def;

        public static T GetItem<T>(string id) where T : ItemDefinition
            => id != null && Items.TryGetValue(id, out var def) ? def as T : null;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition
    {
        public string ID { get; }
        public string Name { get; }
        public int StackLimit { get; }

        // host: a new item definition.
        public ItemDefinition(string id, string name, int stackLimit) { ID = id; Name = name; StackLimit = stackLimit; }

        public ItemInstance GetDefaultInstance(int quantity) => new ItemInstance(this, quantity);
    }

    public class ItemInstance
    {
        public ItemDefinition Definition { get; } // the inventory's stack limit
        public string ID => Definition.ID;
        public int Quantity { get; set; }

        internal ItemInstance(ItemDefinition definition, int quantity) { Definition = definition; Quantity = quantity; }
    }

    public class SlotFilter { }

    public class ItemSlot
    {
        public ItemInstance ItemInstance { get; private set; }
        public int Quantity => ItemInstance?.Quantity ?? 0;
        public bool IsLocked { get; private set; } // the inventory skips locked slots

        public void SetStoredItem(ItemInstance instance, bool internalOnly) => ItemInstance = instance;
        public void ClearStoredInstance(bool internalOnly) => ItemInstance = null;

        // Zero or less empties the slot.
        public void SetQuantity(int quantity, bool internalOnly)
        {
            if (ItemInstance == null) return;
            if (quantity <= 0) ItemInstance = null;
            else ItemInstance.Quantity = quantity;
        }

        public void ChangeQuantity(int change, bool internalOnly) => SetQuantity(Quantity + change, internalOnly);
        public void ApplyLock(NetworkObject lockOwner, string lockReason, bool internalOnly) => IsLocked = true;
        public void RemoveLock(bool internalOnly) => IsLocked = false;
        // Nothing here filters what a player may put in, or needs the slot's owner.
        public void SetPlayerFilter(SlotFilter filter, bool internalOnly) { }
        public void SetSlotOwner(IItemSlotOwner owner) { }
    }

    // The game's slot-owner interface as Il2Cpp exposes it: a wrapper over a native pointer.
    // Each member calls the injected object under that pointer, which must be of a type
    // registered with this interface.
    public class IItemSlotOwner : Il2CppSystem.Object
    {
        public IItemSlotOwner(IntPtr pointer) : base(pointer) { }

        // host: what the game's storage menu calls (the host's store command stores through it).
        public Il2CppSystem.Collections.Generic.List<ItemSlot> ItemSlots => (Il2CppSystem.Collections.Generic.List<ItemSlot>)Call("get_ItemSlots");
        public void SetStoredInstance(NetworkConnection conn, int itemSlotIndex, ItemInstance instance) => Call("SetStoredInstance", conn, itemSlotIndex, instance);
        public void SetItemSlotQuantity(int itemSlotIndex, int quantity) => Call("SetItemSlotQuantity", itemSlotIndex, quantity);

        private Il2CppObjectBase Target()
        {
            var target = Il2CppObjectBase.Resolve(Pointer) ?? throw new InvalidOperationException("No injected object at this pointer.");
            if (!ClassInjector.IsRegisteredWith(target.GetType(), typeof(IItemSlotOwner)))
                throw new InvalidCastException(target.GetType().Name + " was not registered with IItemSlotOwner.");
            return target;
        }

        private object Call(string name, params object[] args)
        {
            var target = Target();
            MethodInfo method = null;
            foreach (var m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                if (m.Name == name && m.GetParameters().Length == args.Length) { method = m; break; }
            if (method == null) throw new MissingMethodException(target.GetType().Name, name);
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
