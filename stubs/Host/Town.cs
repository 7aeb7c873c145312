// The host's town: the five buildings with their doors, the hardware store's door frames, and
// ground slabs, all with box colliders, as the game's map would have them.
using System.Collections.Generic;
using Il2CppScheduleOne.Doors;
using Il2CppScheduleOne.Map;
using UnityEngine;

namespace Host
{
    internal static class Town
    {
        public static List<GameObject> Build()
        {
            var all = new List<GameObject>();
            var arcade = Building(all, "Arcade", new Vector3(-44.6f, -3.9f, 137.1f), new Vector3(0, 0, -1));
            Door(arcade, new Vector3(-45.1f, -3.9f, 149.1f), new Vector3(0, 0, 1));
            Building(all, "Sauerkraut Supreme", new Vector3(-32.9f, -3.9f, 145.85f), new Vector3(-1, 0, 0));
            Building(all, "Slop Shop", new Vector3(-6.0f, 0f, 35.3f), new Vector3(0, 0, -1));
            Building(all, "The Piss Hut", new Vector3(-44.96f, 0.1f, 48.97f), new Vector3(0, 0, 1));
            Building(all, "Bud's Bar", new Vector3(-28.5f, -3.9f, 125.07f), new Vector3(0, 0, 1));

            // The hardware store: found by its path from the map's root.
            var map = new GameObject("Map");
            all.Add(map);
            var store = Child(Child(Child(Child(map.transform, "Hyland Point"), "Region_Downtown"), "HardwardStore"), "hardwarestore");
            Child(store, "DoorFrame (1)").position = new Vector3(108.7f, 0.1f, 22.5f);
            Child(store, "DoorFrame").position = new Vector3(107.7f, 0.1f, 22.6f);
            Box(all, "Handy Hank's Hardware", new Vector3(114.7f, 3.1f, 22.5f), Quaternion.identity, new Vector3(12f, 6f, 10f));
            Box(all, "Ground", new Vector3(108.7f, -0.4f, 22.5f), Quaternion.identity, new Vector3(20f, 1f, 20f));
            return all;
        }

        // A building 10 m wide along its front wall, 12 m deep and 6 m high, its front wall
        // through the door, and a slab in front whose top is at the door's height.
        private static NPCEnterableBuilding Building(List<GameObject> all, string name, Vector3 door, Vector3 outward)
        {
            var go = new GameObject(name);
            all.Add(go);
            go.transform.SetPositionAndRotation(door - outward * 6f, Quaternion.LookRotation(outward, Vector3.up));
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 3f, 0f);
            box.size = new Vector3(10f, 6f, 12f);
            var b = go.AddComponent<NPCEnterableBuilding>();
            b.BuildingName = name;
            b.Doors = new StaticDoor[0];
            Door(b, door, outward);
            Box(all, "Ground", door - Vector3.up * 0.5f, Quaternion.identity, new Vector3(20f, 1f, 20f));
            return b;
        }

        // A door on the building's wall, with its access point 1 m out.
        private static void Door(NPCEnterableBuilding b, Vector3 at, Vector3 outward)
        {
            var go = new GameObject("Door");
            go.transform.SetParent(b.transform, false);
            go.transform.position = at;
            var d = go.AddComponent<StaticDoor>();
            var ap = new GameObject("AccessPoint");
            ap.transform.SetParent(go.transform, false);
            ap.transform.position = at + outward;
            d.AccessPoint = ap.transform;
            var doors = new List<StaticDoor>(b.Doors) { d };
            b.Doors = doors.ToArray();
        }

        private static void Box(List<GameObject> all, string name, Vector3 at, Quaternion rot, Vector3 size)
        {
            var go = new GameObject(name);
            all.Add(go);
            go.transform.SetPositionAndRotation(at, rot);
            go.AddComponent<BoxCollider>().size = size;
        }

        private static Transform Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }
    }
}
