// Stand-in for Il2CppSystem's generic list: a plain managed list.
namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Il2CppSystem.Object
    {
        private readonly global::System.Collections.Generic.List<T> _items = new global::System.Collections.Generic.List<T>();
        public int Count => _items.Count;
        public T this[int index] => _items[index];
        public void Add(T item) => _items.Add(item);
        public bool Contains(T item) => _items.Contains(item);
        // host: empty the list.
        public void Clear() => _items.Clear();
    }
}
