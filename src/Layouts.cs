/*
 * Each public method furnishes one venue's Room. It places named props with Put, adds interaction
 * spots with Spot, and adds lights with Lamp, with positions measured from the venue half-extents
 * HX and HZ. Spot takes a prompt function and an action. Prompts are built each time they are
 * asked for and read the current use key through Key, so a rebound key shows without rebuilding
 * the room. Actions hand the venue to Counter, Machines or HoopHall, or call Jukebox. The restroom
 * cubicle is built from Block walls using a material derived from the venue's key and wall colour.
 */
using System;
using UnityEngine;
using FybCommon;

namespace OpenForBusinessMod
{
    // Room layouts: props, interaction spots and lamps for each venue.
    internal static class Layouts
    {
        /// <summary>
        /// A property rather than a cached field, so every prompt reflects the use key at the
        /// moment it is drawn.
        /// </summary>
        private static string Key => FortifyApi.UseKey.ToString();

        /// <summary>HYLAND ARCADE — arcade hall, with basketball hoop machines.</summary>
        public static void Arcade(Room r)
        {
            var v = r.V;
            string[] cab = { "OFB_Cabinet1", "OFB_Cabinet2", "OFB_Cabinet3", "OFB_Cabinet4" };
            float[] rowZ = { -3.6f, -1.8f, 0f, 1.8f };
            for (int row = 0; row < rowZ.Length; row++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    // Cabinets sit 0.55 in from each side wall. The left side is rotated -90 and
                    // the right side 90, so both face the aisle.
                    float x = side * (v.HX - 0.55f);
                    // Gives each of the eight cabinets a distinct index. For example, row 2 on the
                    // right side gives 5, which uses prop cab[1] and game ForCabinet(5).
                    int cidx = row * 2 + (side > 0 ? 1 : 0);
                    r.Put(cab[cidx % cab.Length], x, rowZ[row], side < 0 ? -90f : 90f);
                    var game = Machines.ForCabinet(cidx);
                    // The spot sits one unit from the cabinet towards the room centre, in front of
                    // its face.
                    float px = x - side * 1.0f;
                    float pz = rowZ[row];
                    // game and pz are declared inside the loop, so each lambda keeps its own
                    // cabinet's values.
                    r.Spot(px, pz, 1.1f, () => $"[{Key}] Play {game.Name} (${game.Cost:0})", () => Machines.Start(game, v));
                }
            }
            r.Put("OFB_Claw", -5.6f, v.HZ - 1.3f, 0f);
            r.Put("OFB_Claw", 5.6f, v.HZ - 1.3f, 0f);
            var claw = Machines.Claw;
            // Each claw spot is one unit in front of its machine (HZ-2.3 against the machine at
            // HZ-1.3).
            r.Spot(-5.6f, v.HZ - 2.3f, 1.2f, () => $"[{Key}] Try the claw machine (${claw.Cost:0})", () => Machines.Start(claw, v));
            r.Spot(5.6f, v.HZ - 2.3f, 1.2f, () => $"[{Key}] Try the claw machine (${claw.Cost:0})", () => Machines.Start(claw, v));
            r.Put("OFB_PrizeCounter", 0f, v.HZ - 1f, 0f);
            r.Spot(0f, v.HZ - 2f, 1.5f, () => $"[{Key}] Prize counter", () => Counter.Show(v));
            r.Put("OFB_SignArcade", 0f, v.HZ - 0.1f, 0f, false, 2.95f);
            r.Put("OFB_Table2", 0f, -1.5f, 90f);
            // Basketball hoop machines, one on each side.
            for (int side = -1; side <= 1; side += 2)
            {
                GameObject hoop = null;
                // If building a hoop machine throws, the error is logged and that side gets no
                // spot; the other side is still attempted.
                try { hoop = HoopHall.Machine(r.Root.transform, new Vector3(side * 3.3f, 0f, 1.2f), 0f); }
                catch (Exception e) { OfbCore.Log?.Warning($"Open For Business: Hoop Heat machine ({e.Message})."); continue; }
                // A null Hint yields a null prompt. hoop is declared inside the loop, so each spot
                // plays its own machine.
                r.Spot(side * 3.3f, 0.5f, 0.9f, () => { var h = HoopHall.Hint(); return h == null ? null : $"[{Key}] {h}"; }, () => HoopHall.Play(hoop, v));
            }
            // Six lamps in two columns at x ±4 and z -4.5, 0 and 4.5.
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 3; i++)
                    r.Lamp(side * 4f, -4.5f + i * 4.5f, 9f, 1.2f, new Color(0.95f, 0.75f, 1f), true);
            r.Lamp(0f, -4f, 8f, 1f, new Color(0.6f, 0.9f, 1f), true);
        }

        /// <summary>SAUERKRAUT SUPREME — takeaway pizza joint with a kitchen along the back wall.</summary>
        public static void Pizza(Room r)
        {
            var v = r.V;
            r.Put("OFB_CounterPizza", 1.5f, v.HZ - 2.2f, 0f);
            r.Put("OFB_PizzaOven", 1.5f, v.HZ - 0.6f, 0f);
            r.Spot(1.5f, v.HZ - 3.2f, 1.6f, () => $"[{Key}] Order at the counter", () => Counter.Show(v));
            r.Put("OFB_MenuPizza", -1.6f, v.HZ - 0.08f, 0f, false, 1.5f);
            r.Put("OFB_SignPizza", 0f, -v.HZ + 0.1f, 180f, false, 2.72f);
            // Three booths along the left wall at z -3.4, -1.0 and 1.4.
            for (int i = 0; i < 3; i++)
                r.Put("OFB_BoothGreen", -v.HX + 0.92f, -3.4f + i * 2.4f, 90f);
            r.Put("OFB_Table2", 4f, -3.4f, 0f);
            r.Put("OFB_Table2", 4f, -0.9f, 0f);
            r.Put("OFB_Fridge", v.HX - 0.42f, 1.9f, 90f);
            // The fridge stands 0.42 from the right wall and its spot 1.3 from it, so the player
            // stands in front of the door.
            r.Spot(v.HX - 1.3f, 1.9f, 1.3f, () => $"[{Key}] Grab a soda from the fridge ($3)", () => Counter.BuyDirect(v, "Soda"));
            r.Lamp(-3f, -2.5f, 9f, 1.6f, null, true);
            r.Lamp(-3f, 2.5f, 9f, 1.6f, null, true);
            r.Lamp(3f, -2.5f, 9f, 1.6f, null, true);
            r.Lamp(2f, 2.2f, 9f, 1.6f, null, true);
        }

        /// <summary>SLOP SHOP — chrome counter, red booths along the front, a grill.</summary>
        public static void Diner(Room r)
        {
            var v = r.V;
            r.Put("OFB_CounterDiner", 1f, v.HZ - 2.4f, 0f);
            r.Put("OFB_Grill", 1f, v.HZ - 0.5f, 0f);
            // Four stools along the counter's front at x -0.2, 0.6, 1.4 and 2.2.
            for (int i = 0; i < 4; i++)
                r.Put("OFB_StoolRed", -0.2f + i * 0.8f, v.HZ - 3.25f, 0f);
            r.Spot(1f, v.HZ - 3.6f, 1.9f, () => $"[{Key}] Order at the counter", () => Counter.Show(v));
            // Despite the name, these values are x positions; the booths run along the front wall
            // at -HZ+0.92.
            foreach (float z in new[] { -6f, -3.5f, 3.5f, 6f })
                r.Put("OFB_BoothRed", z, -v.HZ + 0.92f, 0f);
            r.Put("OFB_MenuDiner", -4f, v.HZ - 0.08f, 0f, false, 1.5f);
            r.Put("OFB_SignDiner", -v.HX + 0.1f, 0.5f, -90f, false, 2.2f);
            r.Put("OFB_Fridge", v.HX - 0.42f, 0.4f, 90f);
            r.Lamp(-4f, -2f, 9f, 1.6f, null, true);
            r.Lamp(-4f, 2.5f, 9f, 1.6f, null, true);
            r.Lamp(1f, 1f, 9f, 1.6f, null, true);
            r.Lamp(5f, -2f, 9f, 1.6f, null, true);
        }

        /// <summary>THE PISS HUT — cluttered off-licence with a toilet cubicle to one side.</summary>
        public static void PissHut(Room r)
        {
            var v = r.V;
            r.Put("OFB_CounterShop", 3.6f, -1.5f, 90f);
            r.Put("OFB_LiquorShelf", v.HX - 0.3f, -1.5f, 90f);
            r.Spot(2.6f, -1.5f, 1.5f, () => $"[{Key}] Buy something at the till", () => Counter.Show(v));
            r.Put("OFB_SnackShelf", -1.8f, -1f, 0f);
            r.Put("OFB_SnackShelf", -1.8f, -0.45f, 180f);
            r.Put("OFB_Fridge", -v.HX + 0.42f, -2.4f, -90f);
            r.Spot(-v.HX + 1.3f, -2.4f, 1.3f, () => $"[{Key}] Grab a cold beer ($5)", () => Counter.BuyDirect(v, "Cold beer"));
            // restroom cubicle (back-left)
            var wall = WallMat(v);
            // The cubicle's front wall runs at z 1.8 from the left wall to x -1.5. cx1 also marks
            // the left edge of the doorway.
            float cx0 = -v.HX, cx1 = -1.5f, cz0 = 1.8f;
            r.Block(new Vector3((cx0 + cx1) / 2f, v.H / 2f, cz0), new Vector3(cx1 - cx0, v.H, 0.12f), wall);
            // Wall section from x -0.3 to 0.4, leaving a 1.2 wide gap between x -1.5 and -0.3.
            r.Block(new Vector3(0.05f, v.H / 2f, cz0), new Vector3(0.7f, v.H, 0.12f), wall);
            // Header over that gap from height 2.2 up to the ceiling, which makes the doorway 2.2
            // high.
            r.Block(new Vector3(-0.9f, (v.H + 2.2f) / 2f, cz0), new Vector3(1.2f, v.H - 2.2f, 0.12f), wall);
            // The cubicle's side wall at x 0.45 runs from the front wall at z 1.8 back to HZ.
            r.Block(new Vector3(0.45f, v.H / 2f, (cz0 + v.HZ) / 2f), new Vector3(0.12f, v.H, v.HZ - cz0), wall);
            r.Put("OFB_Stall", -4.9f, v.HZ - 0.8f, 0f, false, 0f);
            r.Put("OFB_Toilet", -4.9f, v.HZ - 0.4f, 0f);
            r.Put("OFB_Sink", -2f, v.HZ - 0.32f, 0f);
            // The toilet spot sits 0.8 in front of the toilet, inside the cubicle through the
            // doorway.
            r.Spot(-4.9f, v.HZ - 1.2f, 1.2f, () => $"[{Key}] Use the restroom", () => Counter.Restroom(v));
            r.Spot(-2f, v.HZ - 0.95f, 1.1f, () => $"[{Key}] Wash your hands", () => Counter.Say("You wash your hands. Earl would be proud, if he knew.", 2.5f));
            r.Put("OFB_Crates", 3.2f, v.HZ - 1f, 0f);
            r.Put("OFB_Crates", 5.2f, v.HZ - 0.9f, 90f);
            r.Put("OFB_SignPiss", 1.2f, -v.HZ + 0.1f, 180f, false, 2.55f);
            r.Lamp(-2f, -2.5f, 9f, 1.6f, null, true);
            r.Lamp(3f, -2.5f, 9f, 1.6f, null, true);
            r.Lamp(-3.5f, 3.4f, 6f, 1f, null, true);
            r.Lamp(3f, 3.4f, 6f, 0.8f, null, true);
        }

        /// <summary>
        /// The material name includes the venue key, so each venue has its own wall material.
        /// </summary>
        static UnityEngine.Material WallMat(Venue v) => WoodKit.Models.Mat("ofb_" + v.Key + "_wall", v.Wall, 0f, 0.15f);

        /// <summary>BUD'S BAR — back bar with a pool table, jukebox and high tables.</summary>
        public static void Bar(Room r)
        {
            var v = r.V;
            r.Put("OFB_CounterBar", 2.5f, v.HZ - 2.3f, 0f);
            r.Put("OFB_BackBar", 2.5f, v.HZ - 0.32f, 0f);
            // Four stools in front of the bar at x 1.2 to 3.75, spaced 0.85 apart.
            for (int i = 0; i < 4; i++)
                r.Put("OFB_StoolBar", 1.2f + i * 0.85f, v.HZ - 3.15f, 0f);
            r.Spot(2.5f, v.HZ - 3.5f, 2f, () => $"[{Key}] Order at the bar", () => Counter.Show(v));
            r.Put("OFB_PoolTable", -3.2f, -1.4f, 90f);
            r.Spot(-3.2f, -0.2f, 1.6f, () => $"[{Key}] Rack 'em up", () => Counter.Say("You sink three in a row, then scratch on the eight. Bud pretends not to see.", 3f));
            r.Put("OFB_Jukebox", -v.HX + 0.4f, 1.6f, -90f);
            // The prompt comes straight from Jukebox, so unlike the other spots it adds no key
            // prefix here.
            r.Spot(-v.HX + 1.3f, 1.6f, 1.3f, () => Jukebox.Hint, Jukebox.Use);
            r.Put("OFB_Table2", 5.6f, -3f, 0f);
            r.Put("OFB_Table2", 2.4f, -3.4f, 90f);
            r.Put("OFB_MenuBar", -1.8f, v.HZ - 0.08f, 0f, false, 1.5f);
            r.Put("OFB_SignBar", 0f, -v.HZ + 0.1f, 180f, false, 2.72f);
            r.Lamp(-3.2f, -1.4f, 7f, 1.6f, new Color(1f, 0.85f, 0.6f), true);
            r.Lamp(2.5f, 2.5f, 8f, 1.3f, new Color(1f, 0.7f, 0.45f), true);
            r.Lamp(5f, -2.5f, 7f, 1f, new Color(1f, 0.7f, 0.45f), true);
            r.Lamp(-5f, 3f, 7f, 0.9f, new Color(1f, 0.7f, 0.45f), true);
        }

        /// <summary>HANK'S STOCKROOM — pallet racks along both side walls, crates at the front.</summary>
        public static void Hank(Room r)
        {
            var v = r.V;
            // Four pairs of racks, mirrored 0.6 in from each side wall and rotated -90 or 90 to
            // face the aisle.
            foreach (float z in new[] { -4.5f, -1.5f, 1.5f, 4.5f })
            {
                r.Put("OFB_PalletRack", -v.HX + 0.6f, z, -90f);
                r.Put("OFB_PalletRack", v.HX - 0.6f, z, 90f);
            }
            r.Put("OFB_Crates", -6f, -v.HZ + 1.4f, 0f);
            r.Put("OFB_Crates", 6.2f, -v.HZ + 1.4f, 90f);
            r.Put("OFB_SignHank", 0f, v.HZ - 0.1f, 0f, false, 3.2f);
            // A 3 by 3 grid of lamps at x -5.5, 0 and 5.5 and z -5, 0 and 5. This layout adds no
            // interaction spots.
            for (int x = -1; x <= 1; x++)
                for (int i = 0; i < 3; i++)
                    r.Lamp(x * 5.5f, -5f + i * 5f, 11f, 1.4f, new Color(0.95f, 0.97f, 1f), true);
        }
    }
}
