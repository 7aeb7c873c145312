// Stands in for S1API's custom NPCs: a small working replacement of S1API, written from the
// mod's calls. The host creates every concrete NPC subclass at a save load and drops them on quit.
using System;
using System.Collections.Generic;
using System.Reflection;
using MelonLoader;
using S1API.Entities.Schedule;
using UnityEngine;
using UnityEngine.AI;

namespace S1API.Entities
{
    public abstract class NPC
    {
        private static readonly List<NPC> Live = new List<NPC>();

        // host: the NPCs made by the last CreateAll.
        public static IReadOnlyList<NPC> All => Live;

        public GameObject gameObject { get; private set; }
        public NPCScheduleHandle Schedule { get; } = new NPCScheduleHandle();
        /// <summary>
        /// IsConscious starts true and nothing in this stub sets it false, so Revive never changes
        /// anything. In the game, NPCs can be knocked unconscious.
        /// </summary>
        public bool IsConscious { get; private set; } = true;

        // host: what ConfigurePrefab asked for, and the identity it gave.
        public NPCPrefabBuilder Prefab { get; private set; }
        public string Id => Prefab?.Id;
        public string FirstName => Prefab?.FirstName;
        public string LastName => Prefab?.LastName;

        public virtual bool IsPhysical => false;

        public void Revive() => IsConscious = true;

        protected virtual void ConfigurePrefab(NPCPrefabBuilder builder) { }
        protected virtual void OnCreated() { }

        // host: creates each concrete subclass found in the loaded assemblies, builds its body
        // at the spawn and calls OnCreated.
        public static void CreateAll()
        {
            var log = new MelonLogger.Instance("S1API");
            foreach (var type in ConcreteSubclasses(typeof(NPC)))
            {
                try
                {
                    var npc = (NPC)Activator.CreateInstance(type, true);
                    var builder = new NPCPrefabBuilder();
                    npc.ConfigurePrefab(builder);
                    npc.Prefab = builder;
                    npc.gameObject = Body(builder);
                    Live.Add(npc);
                    npc.OnCreated();
                }
                catch (Exception e) { log.Error("couldn't create NPC " + type.FullName + ": " + e.Message); }
            }
        }

        // host: destroys every NPC's body.
        public static void DestroyAll()
        {
            foreach (var npc in Live)
                if (npc.gameObject != null) UnityEngine.Object.Destroy(npc.gameObject);
            Live.Clear();
        }

        private static GameObject Body(NPCPrefabBuilder b)
        {
            var go = new GameObject(b.Id ?? "NPC");
            go.transform.position = b.SpawnPosition;
            var native = go.AddComponent<Il2CppScheduleOne.NPCs.NPC>();
            native.ID = b.Id;
            var movement = go.AddComponent<Il2CppScheduleOne.NPCs.NPCMovement>();
            movement._agent = go.AddComponent<NavMeshAgent>();
            native.Movement = movement;
            go.AddComponent<CapsuleCollider>();
            native.SetVisible(true, false);
            return go;
        }

        internal static List<Type> ConcreteSubclasses(Type baseType)
        {
            var found = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                    if (t != null && !t.IsAbstract && baseType.IsAssignableFrom(t)) found.Add(t);
            }
            return found;
        }
    }

    // Records what the NPC asks for (host: the getters).
    public class NPCPrefabBuilder
    {
        public string Id { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public Vector3 SpawnPosition { get; private set; }
        public NPCAppearanceDefaults Appearance { get; } = new NPCAppearanceDefaults();

        public NPCPrefabBuilder WithIdentity(string id, string firstName, string lastName)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            return this;
        }

        public NPCPrefabBuilder WithSpawnPosition(Vector3 position)
        {
            SpawnPosition = position;
            return this;
        }

        public NPCPrefabBuilder WithAppearanceDefaults(Action<NPCAppearanceDefaults> configure)
        {
            configure?.Invoke(Appearance);
            return this;
        }

        public NPCPrefabBuilder WithSchedule(Action<NPCSchedulePlan> configure)
        {
            // The plan the callback fills is dropped, so NPCs here stay where they spawned. In the
            // game, NPCs move between places through the day by their schedules.
            configure?.Invoke(new NPCSchedulePlan());
            return this;
        }
    }

    public class NPCAppearanceDefaults
    {
        public float Gender { get; set; }
        public float Height { get; set; }
        public float Weight { get; set; }
        public Color32 SkinColor { get; set; }
        public Color32 LeftEyeLidColor { get; set; }
        public Color32 RightEyeLidColor { get; set; }
        public string HairPath { get; set; }
        public Color HairColor { get; set; }
        // host: the layers asked for, in order.
        public List<(string Path, Color Color)> FaceLayers { get; } = new List<(string, Color)>();
        public List<(string Path, Color Color)> BodyLayers { get; } = new List<(string, Color)>();
        public List<(string Path, Color Color)> AccessoryLayers { get; } = new List<(string, Color)>();

        public NPCAppearanceDefaults WithFaceLayer(string path, Color color) { FaceLayers.Add((path, color)); return this; }
        public NPCAppearanceDefaults WithBodyLayer(string path, Color color) { BodyLayers.Add((path, color)); return this; }
        public NPCAppearanceDefaults WithAccessoryLayer(string path, Color color) { AccessoryLayers.Add((path, color)); return this; }
    }
}
