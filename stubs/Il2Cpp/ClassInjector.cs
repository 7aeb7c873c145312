// Stand-in for Il2CppInterop's class injector: hands out native pointers for injected
// objects, remembers them under those pointers, and records which interfaces each
// injected type was registered with.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly Dictionary<Type, HashSet<Type>> Registered = new Dictionary<Type, HashSet<Type>>();

        public static void RegisterTypeInIl2Cpp<T>(RegisterTypeOptions options) where T : class
        {
            if (!Registered.TryGetValue(typeof(T), out var set)) Registered[typeof(T)] = set = new HashSet<Type>();
            if (options?.Interfaces != null) set.UnionWith(options.Interfaces.Types);
        }

        public static IntPtr DerivedConstructorPointer<T>() => Il2CppObjectBase.NextPointer();

        public static void DerivedConstructorBody(Il2CppObjectBase objectBase) => Il2CppObjectBase.Injected[objectBase.Pointer] = objectBase;

        // Whether the type was registered with that interface (the wrappers check it).
        internal static bool IsRegisteredWith(Type type, Type iface) => Registered.TryGetValue(type, out var set) && set.Contains(iface);
    }

    public class RegisterTypeOptions
    {
        public Il2CppInterfaceCollection Interfaces { get; set; }
    }

    public class Il2CppInterfaceCollection
    {
        internal readonly List<Type> Types;
        public Il2CppInterfaceCollection(IEnumerable<Type> interfaces) { Types = new List<Type>(interfaces); }
    }
}
