/*
 * Loads arcade cabinet models from embedded glTF files and brings their material colours to gamma
 * space. It also places the cabinet with colliders and runs a paid round of the hoop minigame,
 * turning the score into a cash prize. Init gives Load to HoopGame as its loader, so models that
 * HoopGame loads go through the same colour step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI.Stations;
using WoodKit;
using OpenForBusinessMod.Hoop;

namespace OpenForBusinessMod
{
    // The HOOP HEAT machine: an arcade cabinet loaded from an embedded model.
    // A game costs a few dollars and pays out cash by score.
    internal static class HoopHall
    {
        public const float Cost = 5f;
        public static GameObject Load(string file)
        {
            // The root is named after the file without ".glb".
            var root = new GameObject(file.Replace(".glb", ""));
            var m = GltfLoader.LoadEmbedded(file, root.transform);
            m.name = "Model";
            // Bring each shared material's colour to gamma space, once.
            foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
                foreach (var mat in rend.sharedMaterials)
                {
                    // _fixed holds the instance IDs already converted; converting a shared
                    // material a second time would apply the gamma step twice.
                    if (mat == null || !_fixed.Add(mat.GetInstanceID())) continue;
                    var c = mat.color.gamma;
                    mat.color = c;
                    // Materials that also have _BaseColor get the same colour there.
                    if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
                }
            return root;
        }

        public static void Init()
        {
            HoopGame.Loader = Load;
        }

        /// <summary>Place the machine under a parent, turned by the given yaw.</summary>
        public static GameObject Machine(Transform parent, Vector3 local, float yaw)
        {
            var go = Load("AB_Machine.glb");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            HoopGame.AddColliders(go);
            return go;
        }

        /// <summary>Score to dollars.</summary>
        public static float Payout(int score)
        {
            // Score tiers: 37 points pays $10, 50 or more pays $30, and under 20 pays nothing.
            if (score >= 50) return 30f;
            if (score >= 40) return 20f;
            if (score >= 30) return 10f;
            if (score >= 20) return 5f;
            return 0f;
        }
        public static string Hint()
        {
            return HoopGame.Playing
                ? null
                : "Play Hoop Heat ($" + Cost.ToString("0") + ")  -  20 pts $5, 30 pts $10, 40 pts $20, 50 pts $30";
        }

        public static void Play(GameObject machine, Venue v)
        {
            if (machine == null || HoopGame.Playing) return;
            // Falls back to a fixed name when there is no venue or it has no name.
            string address = (v != null ? v.Name : null) ?? "Hyland Arcade";
            if (!Counter.Pay(Cost, "Hoop Heat", address))
            {
                Counter.Say("You need $" + Cost.ToString("0") + " to play.", 3f);
                return;
            }
            // Cleared before each round so an old result isn't shown.
            HoopGame.EndNote = "";
            HoopGame.Start(machine.transform, "HOOP HEAT",
                (score, tickets) =>
                {
                    // Runs when the round ends; the ticket count isn't used.
                    float win = Payout(score);
                    if (win > 0f) Cash.Change(win);
                    HoopGame.EndNote = win > 0f ? "You win $" + win.ToString("0")
                        : "Score 20 or more to win cash";
                });
        }

        /// <summary>
        /// Static for the whole session, so each material is converted once however many cabinets
        /// are loaded.
        /// </summary>
        private static readonly HashSet<int> _fixed = new HashSet<int>();
    }
}
