// Stand-in for Il2CppInterop's object base and Il2CppSystem.Object: every object carries a
// unique native pointer, as Il2Cpp objects do; injected objects are found again by theirs.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next = 0x10000;
        // Injected objects, by pointer (ClassInjector.DerivedConstructorBody fills it).
        internal static readonly Dictionary<IntPtr, Il2CppObjectBase> Injected = new Dictionary<IntPtr, Il2CppObjectBase>();

        public IntPtr Pointer { get; }

        public Il2CppObjectBase() { Pointer = NextPointer(); }
        public Il2CppObjectBase(IntPtr pointer) { Pointer = pointer; }

        // A fresh native pointer (the class injector hands these out too).
        public static IntPtr NextPointer() => new IntPtr(System.Threading.Interlocked.Add(ref _next, 16));

        // The injected object that owns this pointer, or null (for the slot-owner wrapper).
        public static Il2CppObjectBase Resolve(IntPtr pointer) => Injected.TryGetValue(pointer, out var o) ? o : null;
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
    }
}
