using System.Collections.Generic;
using UnityEngine;
using FybCommon;
using WoodKit;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.DevUtilities;

namespace OpenForBusinessMod
{
    /// <summary>
    /// A shop behind a venue's door that can be bought and used to launder money.
    /// </summary>
    internal sealed class Front
    {
        public string Key;
        public string Name;
        public string Room;               // the room out back
        public float BasePrice;
        public float BaseCapacity;
        // The whole room is the unit, not just the back of it.
        public bool WholeRoom;
        public float DoorX;
        public float Depth = 6f;
        public Venue V;
        public bool Owned;

        /// <summary>
        /// The multiplier is floored at 0.05, and a missing setting counts as 1: a base of 20000 at
        /// 0 costs 1000.
        /// </summary>
        public float Price => Mathf.Round(BasePrice * Mathf.Max(0.05f, OfbCore.PriceMultiplier?.Value ?? 1f));
        public float Capacity => Mathf.Round(BaseCapacity * Mathf.Max(0.05f, OfbCore.CapacityMultiplier?.Value ?? 1f));

        public float Laundering
        {
            get { float l = 0f; foreach (var o in Ops) l += o.Amount; return l; }
        }

        /// <summary>
        /// Never negative, even when more is being laundered than the capacity allows.
        /// </summary>
        public float RoomLeft => Mathf.Max(0f, Capacity - Laundering);

        // Whether a point is in the back part of the venue's room (or anywhere in it,
        // for a whole-room unit).
        public bool InBack(Vector3 world)
        {
            var p = world - V.Pocket;
            // The back part runs from HZ to BackZ; a whole-room unit starts at -HZ instead.
            float d = WholeRoom ? -V.HZ : V.HZ;
            return Mathf.Abs(p.x) < V.HX && p.z > d && p.z < V.BackZ && p.y > -1f && p.y < V.H + 0.5f;
        }
        public readonly ShelfStore[] Shelves = new ShelfStore[2];
        public readonly List<Fronts.Op> Ops = new List<Fronts.Op>();
    }
}
