// Stand-in for the game's networking library types that the mod's storage owner takes
// as parameters; nothing here is networked, so they carry nothing.
namespace Il2CppFishNet.Connection
{
    public class NetworkConnection { }
}

namespace Il2CppFishNet.Object
{
    public class NetworkObject { }
}
