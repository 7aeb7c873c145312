// Stand-in for the maker's compatibility helpers: finds an NPC's capsule collider.
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace EldeLio.Compat
{
    public static class WS_Compat
    {
        public static CapsuleCollider Cap(NPCMovement movement) => movement == null ? null : movement.gameObject.GetComponent<CapsuleCollider>();
    }
}
