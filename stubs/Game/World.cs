// Stand-in for the game's world types: buildings NPCs enter and their doors, the game's
// own NPCs and their movement, owned businesses, and the typing flag of the game's input.
using Il2CppScheduleOne.Doors;
using UnityEngine;
using UnityEngine.AI;

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        // Nothing is typed into here.
        public static bool IsTyping => false;
    }
}

namespace Il2CppScheduleOne.Doors
{
    public class StaticDoor : Component
    {
        public Transform AccessPoint { get; set; } // host: set
    }
}

namespace Il2CppScheduleOne.Map
{
    public class NPCEnterableBuilding : Component
    {
        public string BuildingName { get; set; } // host: set
        public StaticDoor[] Doors { get; set; } // host: set
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : Component
    {
        public string ID { get; set; } // host: set
        public bool isVisible { get; private set; } = true;
        public NPCMovement Movement { get; set; } // host: set

        public void SetVisible(bool visible, bool networked) => isVisible = visible;
    }

    // Name invented: the type of NPC.Movement.
    public class NPCMovement : Component
    {
        public NavMeshAgent _agent;
    }
}

namespace Il2CppScheduleOne.Property
{
    public class Business
    {
        public static Il2CppSystem.Collections.Generic.List<Business> OwnedBusinesses { get; } = new Il2CppSystem.Collections.Generic.List<Business>();

        public string PropertyName { get; set; } // host: set
        public float LaunderCapacity { get; set; } // host: set
        public float currentLaunderTotal { get; }
        public Il2CppSystem.Collections.Generic.List<Il2CppSystem.Object> LaunderingOperations { get; } = new Il2CppSystem.Collections.Generic.List<Il2CppSystem.Object>();
    }
}
