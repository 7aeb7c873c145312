// Stand-in for the game's singleton bases: one instance per type, set by the host.
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public class PlayerSingleton<T> : Component
    {
        public static T Instance { get; set; } // host: set
    }

    public class Singleton<T>
    {
        public static T Instance { get; set; } // host: set
    }
}
