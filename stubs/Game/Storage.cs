// Stand-in for the game's storage: the slot cap of a storage entity and the storage menu
// that shows an owner's slots.
using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.Storage
{
    public class StorageEntity
    {
        public static int MAX_SLOTS = 20;
    }
}

namespace Il2CppScheduleOne.UI
{
    public class StorageMenu : Singleton<StorageMenu>
    {
        // host: "open TITLE" / "closed TITLE".
        public static event Action<string> Changed;

        public bool IsOpen { get; private set; }
        public IItemSlotOwner OpenOwner { get; private set; } // host: read
        public string Title { get; private set; } // host: read
        public string Subtitle { get; private set; } // host: read
        public UnityEngine.Object[] SlotsUIs { get; } = MakeSlotUIs(20);

        // Binds to the owner's slots, as the game's menu does, so an unusable owner throws here.
        public void Open(IItemSlotOwner owner, string title, string subtitle)
        {
            var slots = owner.ItemSlots;
            if (slots == null) throw new InvalidOperationException("The owner has no slots.");
            IsOpen = true;
            OpenOwner = owner;
            Title = title;
            Subtitle = subtitle;
            Cursor.visible = true;
            Changed?.Invoke("open " + title);
        }

        // host: close the menu.
        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            OpenOwner = null;
            Cursor.visible = false;
            Changed?.Invoke("closed " + Title);
        }

        // host: called once a frame; Escape closes the menu.
        public void HostUpdate()
        {
            if (IsOpen && Input.GetKeyDown(KeyCode.Escape)) Close();
        }

        private static UnityEngine.Object[] MakeSlotUIs(int n)
        {
            var uis = new UnityEngine.Object[n];
            for (int i = 0; i < n; i++) uis[i] = new UnityEngine.Object { name = "ItemSlotUI " + i };
            return uis;
        }
    }
}
