// Stand-in for game namespaces the mod imports but takes nothing from.
namespace Il2CppScheduleOne.Messaging
{
    public static class __UsingOnly_Messaging { }
}

namespace Il2CppScheduleOne.Networking
{
    public static class __UsingOnly_Networking { }
}

namespace Il2CppScheduleOne.UI.Stations
{
    public static class __UsingOnly_Stations { }
}
