// Stand-in for the Unity engine's object model: Object (live registry, Instantiate, Destroy, null
// after Destroy), GameObject (components, activity, hierarchy lookups, primitives), Component, Behaviour.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's HideFlags values are defined here, with None and DontUnloadUnusedAsset
    /// at Unity's numbers; Unity's other flags, such as those that hide an object in the hierarchy,
    /// cannot be set.
    /// </summary>
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object : Il2CppSystem.Object
    {
        // Every object not yet destroyed, oldest first.
        private static readonly List<Object> Live = new List<Object>();
        private static int _nextId;

        private string _name = "";
        private readonly int _id;
        internal bool Destroyed;

        public Object()
        {
            _id = ++_nextId;
            Live.Add(this);
        }

        // A component's name is its GameObject's, as in Unity.
        public string name
        {
            get => this is Component c && !ReferenceEquals(c.m_GameObject, null) ? c.m_GameObject._name : _name;
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject._name = value ?? "";
                else _name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        private static bool Gone(Object o) => ReferenceEquals(o, null) || o.Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool gx = Gone(x), gy = Gone(y);
            if (gx || gy) return gx && gy;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !Gone(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && Destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // The live objects of type T, oldest first.
        internal static List<T> LiveOf<T>() where T : class
        {
            var list = new List<T>();
            foreach (var o in Live) if (o is T t) list.Add(t);
            return list;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Live)
            {
                if (!(o is T t)) continue;
                if (!includeInactive)
                {
                    var go = o as GameObject ?? (o as Component)?.m_GameObject;
                    if (!ReferenceEquals(go, null) && !go.activeInHierarchy) continue;
                }
                list.Add(t);
            }
            return list.ToArray();
        }

        // Destroys at once (Unity waits for the frame's end): a GameObject with its children and
        // components, or one component. A Transform is not destroyed on its own, as in Unity.
        public static void Destroy(Object obj)
        {
            if (Gone(obj)) return;
            if (obj is GameObject go)
            {
                go.transform.DetachFromParent();
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                // A Transform passed alone returns silently here, while Unity refuses it and logs
                // an error.
                if (c is Transform) return;
                if (!ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_Components.Remove(c);
                c.MarkDestroyed();
            }
            else obj.MarkDestroyed();
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.m_Components) c.MarkDestroyed();
            go.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (Destroyed) return;
            Destroyed = true;
            Live.Remove(this);
        }

        // A GameObject is copied with its components and children; references inside the copied
        // hierarchy point to the copies. (The mod instantiates nothing else.)
        public static T Instantiate<T>(T original) where T : Object
        {
            if (Gone(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return (T)(Object)CloneTree(go);
            // A Component throws here, while Unity's Instantiate copies the component's whole
            // GameObject and returns the matching component on the copy.
            throw new NotSupportedException("only GameObjects are instantiated here");
        }

        private static GameObject CloneTree(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component From, Component To)>();
            var root = CloneShells(original, map, pairs);
            // Fields are copied once every copy exists, so references can be pointed at the copies.
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
                if (to is Transform t)
                {
                    var ft = (Transform)from;
                    t.m_Parent = ReferenceEquals(ft, original.transform) ? null : (Transform)map[ft.m_Parent];
                    t.m_Children = new List<Transform>();
                    foreach (var ch in ft.m_Children) t.m_Children.Add((Transform)map[ch]);
                }
            }
            root.name = original.name + "(Clone)";
            return root;
        }

        private static GameObject CloneShells(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(original.name, withTransform: false);
            copy.m_ActiveSelf = original.m_ActiveSelf;
            copy.hideFlags = original.hideFlags;
            map[original] = copy;
            foreach (var c in original.m_Components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = copy;
                copy.m_Components.Add(cc);
                if (cc is Transform tt) copy.m_Transform = tt;
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in original.transform.m_Children) CloneShells(child.gameObject, map, pairs);
            return copy;
        }

        // Copies the fields declared from the object's own type down to UnityEngine.Object, leaving
        // out identity (pointer, instance id, destroyed) and the component's GameObject.
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (type == typeof(Component) && f.Name == nameof(Component.m_GameObject)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            to.hideFlags = from.hideFlags;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                if (typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        public GameObject(string name) : this(name, withTransform: true) { }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform)
            {
                m_Transform = new Transform { m_GameObject = this };
                m_Components.Add(m_Transform);
            }
        }

        public Transform transform => m_Transform;

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's and
        /// its children's enabled behaviours.
        /// </summary>
        public void SetActive(bool value) => m_ActiveSelf = value;

        // host: active itself and all its parents.
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                if (m_Transform is T already) return already;
                var rt = (Transform)Activator.CreateInstance(typeof(T), true);
                rt.m_GameObject = this;
                rt.TakeOver(m_Transform);
                m_Components[m_Components.IndexOf(m_Transform)] = rt;
                m_Transform.MarkDestroyed();
                m_Transform = rt;
                return (T)(Component)rt;
            }
            // The component is only created and attached here; Unity also runs its Awake and
            // OnEnable and adds components named by RequireComponent.
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }

        // This object's and its descendants' components, depth first; with includeInactive false
        // only objects active in the hierarchy are searched.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components) if (c is T t) list.Add(t);
            foreach (var ch in go.m_Transform.m_Children) Collect(ch.m_GameObject, includeInactive, list);
        }

        // A cube: a unit mesh (bounds centred on 0, size 1), a renderer and a unit box collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every other primitive type throws here, while Unity creates all six.
            if (type != PrimitiveType.Cube) throw new NotSupportedException("only cubes are made here: " + type);
            var go = new GameObject("Cube");
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cube", bounds = new Bounds(Vector3.zero, Vector3.one) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material("Default-Material");
            go.AddComponent<BoxCollider>();
            return go;
        }

        // "a/b/c": a root named a (the first one found, active or not when a path), then its
        // children down the path; a plain name is an active root with that name.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in LiveOf<GameObject>())
            {
                if (!ReferenceEquals(go.m_Transform.m_Parent, null) || go.name != rootName) continue;
                // A plain name is matched only against root objects here, while Unity's
                // GameObject.Find with a plain name also finds active children anywhere in the
                // hierarchy.
                if (slash < 0)
                {
                    if (go.m_ActiveSelf) return go;
                    continue;
                }
                var t = go.m_Transform.Find(path.Substring(slash + 1));
                if (!ReferenceEquals(t, null) && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public T GetComponent<T>() => ReferenceEquals(m_GameObject, null) ? default : m_GameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here; Unity calls OnEnable or OnDisable when it changes on an active
        /// object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }
}
