// Stands in for WoodKit's glTF loader: a small working replacement of WoodKit (the maker's kit),
// written from the mod's calls. It reads a .glb embedded in a loaded assembly with SharpGLTF and
// builds its node tree; glTF's right-handed axes become Unity's left-handed ones by mirroring x.
using System;
using System.Collections.Generic;
using System.IO;
using SharpGLTF.Schema2;
using UnityEngine;
using N = System.Numerics;

namespace WoodKit
{
    public static class GltfLoader
    {
        // The model in the manifest resource named file, as a tree under a root named after the
        // file (without .glb), parented under parent.
        public static GameObject LoadEmbedded(string file, Transform parent)
        {
            ModelRoot model;
            using (var stream = Open(file))
                model = ModelRoot.ReadGLB(stream, new ReadSettings());
            var root = new GameObject(file.EndsWith(".glb", StringComparison.OrdinalIgnoreCase) ? file.Substring(0, file.Length - 4) : file);
            root.transform.SetParent(parent, false);
            var scene = model.DefaultScene ?? (model.LogicalScenes.Count > 0 ? model.LogicalScenes[0] : null);
            var mats = new Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material>();
            if (scene != null)
                foreach (var node in scene.VisualChildren) Build(node, root.transform, mats);
            return root;
        }

        private static Stream Open(string file)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                var s = asm.GetManifestResourceStream(file);
                if (s != null) return s;
            }
            throw new FileNotFoundException("no embedded model named " + file, file);
        }

        private static void Build(Node node, Transform parent, Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material> mats)
        {
            var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" : node.Name);
            var t = go.transform;
            t.SetParent(parent, false);
            var trs = node.LocalTransform.GetDecomposed();
            t.localPosition = new Vector3(0f - trs.Translation.X, trs.Translation.Y, trs.Translation.Z);
            t.localRotation = new Quaternion(trs.Rotation.X, 0f - trs.Rotation.Y, 0f - trs.Rotation.Z, trs.Rotation.W);
            t.localScale = new Vector3(trs.Scale.X, trs.Scale.Y, trs.Scale.Z);
            if (node.Mesh != null) AddMesh(go, node.Mesh, mats);
            foreach (var child in node.VisualChildren) Build(child, t, mats);
        }

        // A MeshFilter whose bounds hold every primitive's positions, and a renderer with the
        // first primitive's material colour.
        private static void AddMesh(GameObject go, SharpGLTF.Schema2.Mesh mesh, Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material> mats)
        {
            bool any = false;
            var bounds = new Bounds();
            UnityEngine.Material first = null;
            foreach (var prim in mesh.Primitives)
            {
                var pos = prim.GetVertexAccessor("POSITION");
                if (pos != null && MinMax(pos, out var min, out var max))
                {
                    // Mirroring x swaps which end is the minimum.
                    var lo = new Vector3(0f - max.X, min.Y, min.Z);
                    var hi = new Vector3(0f - min.X, max.Y, max.Z);
                    if (!any) bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
                    else { bounds.Encapsulate(lo); bounds.Encapsulate(hi); }
                    any = true;
                }
                if (first == null) first = MaterialFor(prim.Material, mats);
            }
            go.AddComponent<MeshFilter>().sharedMesh = new UnityEngine.Mesh { name = mesh.Name ?? go.name, bounds = bounds };
            go.AddComponent<MeshRenderer>().sharedMaterial = first ?? MaterialFor(null, mats);
        }

        // The accessor's min and max: from the file when it has them, else from the positions.
        private static bool MinMax(Accessor a, out N.Vector3 min, out N.Vector3 max)
        {
            var (lo, hi) = a.Bounds;
            if (lo != null && hi != null && lo.Count >= 3 && hi.Count >= 3)
            {
                min = new N.Vector3((float)lo[0], (float)lo[1], (float)lo[2]);
                max = new N.Vector3((float)hi[0], (float)hi[1], (float)hi[2]);
                return true;
            }
            min = new N.Vector3(float.MaxValue);
            max = new N.Vector3(float.MinValue);
            foreach (var p in a.AsVector3Array())
            {
                min = N.Vector3.Min(min, p);
                max = N.Vector3.Max(max, p);
            }
            return a.Count > 0;
        }

        private static UnityEngine.Material MaterialFor(SharpGLTF.Schema2.Material src, Dictionary<SharpGLTF.Schema2.Material, UnityEngine.Material> mats)
        {
            if (src != null && mats.TryGetValue(src, out var m)) return m;
            var c = src?.FindChannel("BaseColor")?.Color ?? N.Vector4.One;
            m = new UnityEngine.Material(src?.Name ?? "Default") { color = new Color(c.X, c.Y, c.Z, c.W) };
            if (src != null) mats[src] = m;
            return m;
        }
    }
}
