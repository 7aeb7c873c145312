// Stand-in for Il2CppInterop's array wrapper (a plain managed array here) and its
// Fields namespace, which the mod only imports.
using System;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> : Il2CppSystem.Object where T : unmanaged
    {
        private readonly T[] _items;
        public Il2CppStructArray(long size) { _items = new T[size]; }
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public T[] ToArray() => (T[])_items.Clone();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Fields
{
    // Placeholder: the namespace only has to exist for a using.
    public static class __UsingOnly_Fields { }
}
