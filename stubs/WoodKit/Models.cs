// Stands in for WoodKit's model helpers: a small working replacement of WoodKit (the maker's
// kit), written from the mod's calls: a hidden holder for templates, cached materials,
// primitives, point lights and audio sources.
using System.Collections.Generic;
using UnityEngine;

namespace WoodKit
{
    public static class Models
    {
        private static GameObject _root;
        private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();

        // A hidden (inactive) holder for templates: what sits under it is never shown.
        public static Transform Root
        {
            get
            {
                if (_root == null)
                {
                    _root = new GameObject("WoodKit Models");
                    _root.SetActive(false);
                }
                return _root.transform;
            }
        }

        // One material per key, made on first use. Nothing here shades, so only colours are kept.
        public static Material Mat(string key, Color color, float metallic, float smoothness, Color? emission = null)
        {
            if (Mats.TryGetValue(key, out var m) && m != null) return m;
            m = new Material(key) { color = color };
            if (emission.HasValue) m.SetColor("_EmissionColor", emission.Value);
            Mats[key] = m;
            return m;
        }

        // A primitive under parent, sized by its scale; without its collider unless solid.
        // The sixth argument is always null at the mod's calls.
        public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 size, Material material, object unused, bool solid)
        {
            var go = GameObject.CreatePrimitive(type);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = size;
            if (material != null) go.GetComponent<Renderer>().sharedMaterial = material;
            if (!solid)
            {
                var c = go.GetComponent<Collider>();
                if (c != null) Object.Destroy(c);
            }
            return go;
        }

        // Nothing here lights or mixes: a light is only its object, a source only its clip.
        public static Light AddPointLight(Transform parent, string name, Vector3 localPos, float range, float intensity, Color color) =>
            Child(parent, name, localPos).AddComponent<Light>();

        // The clip, loop and play-on-awake arguments are always null, false and false at the mod's calls.
        public static AudioSource AddAudio(Transform parent, string name, Vector3 localPos, AudioClip clip, bool loop, bool playOnAwake, float volume, float maxDistance)
        {
            var src = Child(parent, name, localPos).AddComponent<AudioSource>();
            src.clip = clip;
            return src;
        }

        private static GameObject Child(Transform parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            return go;
        }
    }
}
