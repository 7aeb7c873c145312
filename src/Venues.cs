/*
 * Builds a fixed list of venues and buyable fronts once, in a static constructor, and offers
 * lookups by key and by world position. Each venue is filled in field by field and then passed to
 * Add, which gives it an index and starts Door and Out from the fallback values. Fronts are
 * attached afterwards through AddFront, which links front and venue both ways, so every venue a
 * front names must already be in All. The lookups scan in order and return the first match or
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OpenForBusinessMod
{
    /// <summary>All the venues.</summary>
    internal static class Venues
    {
        /// <summary>
        /// Venues in the order they were added, so a venue's Index equals its position here.
        /// Removing or reordering entries after construction would leave Index values pointing at
        /// the wrong venue.
        /// </summary>
        public static readonly List<Venue> All;
        /// <summary>
        /// Each front's V points to its venue, and that venue's Biz points back to the front.
        /// </summary>
        public static readonly List<Front> Fronts;   // the fronts you can buy

        /// <summary>
        /// Runs once, before Venues is first used. Every Add must come before the AddFront calls,
        /// because AddFront finds its venue in All.
        /// </summary>
        static Venues()
        {
            All = new List<Venue>();
            Fronts = new List<Front>();

            var arcade = new Venue();
            arcade.Key = "arcade";
            arcade.Name = "Hyland Arcade";
            arcade.Building = "Arcade";
            arcade.Area = "Northtown";
            arcade.CounterName = "the prize counter";
            arcade.StaffName = "Dex";
            arcade.Pocket = new Vector3(-48f, 760f, 141.5f);
            arcade.HX = 9f; arcade.HZ = 7f; arcade.H = 4.2f;
            // Add copies these into Door and Out, so they must be set before Add is called. Each
            // Out value here is a single unit axis, such as (0, 0, -1).
            arcade.FallbackDoor = new Vector3(-45.1f, -3.9f, 137.1f); arcade.FallbackOut = new Vector3(0, 0, -1);
            arcade.Wall = new Color(0.16f, 0.06f, 0.24f); arcade.Trim = new Color(1f, 0.2f, 0.6f); arcade.Floor = new Color(0.07f, 0.04f, 0.1f);
            arcade.StaffSpot = new Vector3(0f, 0.02f, 6.5f); arcade.StaffYaw = 180f;
            // Only the plush entry sets Give, and it sets no Heal. The other entries set Heal and
            // no Give.
            arcade.Menu = new[]
            {
                new MenuItem { Name = "Prize plush bear",  Price = 40f, Note = "A pink plush bear to put on a shelf at home.", Says = "Dex hands you a plush bear.", Give = Prizes.GivePlush },
                new MenuItem { Name = "Arcade soda",  Price = 3f, Heal = 6f,  Note = "Fizzy, very blue.",                  Says = "Sugar rush." },
                new MenuItem { Name = "Candy rope",   Price = 2f, Heal = 4f,  Note = "A metre of sour candy.",             Says = "Your teeth hurt a little." }
            };
            // Stores the Layouts.Arcade method group without calling it.
            arcade.Furnish = Layouts.Arcade;
            // Arcade is added first, so its Index is 0. Pizza gets 1, and so on through hank at 5.
            Add(arcade);

            var pizza = new Venue();
            pizza.Key = "pizza";
            pizza.Name = "Sauerkraut Supreme";
            pizza.Building = "Sauerkraut Supreme";
            pizza.Area = "Northtown";
            pizza.CounterName = "the counter";
            pizza.StaffName = "Gino";
            pizza.Pocket = new Vector3(-28f, 800f, 145.3f);
            pizza.HX = 7f; pizza.HZ = 6f; pizza.H = 3.6f;
            pizza.FallbackDoor = new Vector3(-32.9f, -3.9f, 145.35f); pizza.FallbackOut = new Vector3(-1, 0, 0);
            pizza.Wall = new Color(0.86f, 0.8f, 0.66f); pizza.Trim = new Color(0.08f, 0.32f, 0.12f); pizza.Floor = new Color(0.8f, 0.78f, 0.72f);
            // Only pizza and diner set FloorTile. The other venues leave it at its default.
            pizza.FloorTile = "OFB_FloorRed";
            pizza.StaffSpot = new Vector3(1.5f, 0.02f, 4.55f); pizza.StaffYaw = 180f;
            pizza.Menu = new[]
            {
                new MenuItem { Name = "Slice of pizza",   Price = 8f,  Heal = 25f,  Note = "Pepperoni and, yes, sauerkraut.", Says = "Hot, greasy, and somehow it works." },
                new MenuItem { Name = "Whole pie",        Price = 30f, Heal = 100f, Note = "Eight slices. Fills you right up.", Says = "You eat the whole thing. No regrets." },
                new MenuItem { Name = "Garlic knots",     Price = 6f,  Heal = 15f,  Note = "Six of them, swimming in butter.", Says = "Your breath could stop a car." },
                new MenuItem { Name = "Soda",             Price = 3f,  Heal = 5f,   Note = "From the fountain.",             Says = "Ice cold." }
            };
            pizza.Furnish = Layouts.Pizza;
            Add(pizza);

            var diner = new Venue();
            diner.Key = "diner";
            diner.Name = "Slop Shop";
            diner.Building = "Slop Shop";
            diner.Area = "Downtown";
            diner.CounterName = "the counter";
            diner.StaffName = "Darlene";
            diner.Pocket = new Vector3(-6.5f, 760f, 40f);
            diner.HX = 8f; diner.HZ = 5.5f; diner.H = 3.5f;
            diner.FallbackDoor = new Vector3(-6.5f, 0f, 35.3f); diner.FallbackOut = new Vector3(0, 0, -1);
            diner.Wall = new Color(0.84f, 0.88f, 0.86f); diner.Trim = new Color(0.05f, 0.4f, 0.42f); diner.Floor = new Color(0.85f, 0.85f, 0.83f);
            diner.FloorTile = "OFB_FloorChecker";
            diner.StaffSpot = new Vector3(1f, 0.02f, 4.05f); diner.StaffYaw = 180f;
            diner.Menu = new[]
            {
                new MenuItem { Name = "Slop Burger",      Price = 10f, Heal = 35f, Note = "Double patty, mystery sauce.", Says = "Messy. Delicious. Mostly delicious." },
                new MenuItem { Name = "Slop Bowl",        Price = 6f,  Heal = 20f, Note = "The house special. Don't ask what's in it.", Says = "It tastes better than it looks." },
                new MenuItem { Name = "Stack of pancakes",Price = 7f,  Heal = 25f, Note = "With syrup, served all day.",    Says = "Fluffy." },
                new MenuItem { Name = "Cup of coffee",    Price = 3f,  Heal = 5f,  Note = "Bottomless, burnt, perfect.", Says = "Darlene tops you up twice." }
            };
            diner.Furnish = Layouts.Diner;
            Add(diner);

            var hut = new Venue();
            hut.Key = "pisshut";
            hut.Name = "The Piss Hut";
            hut.Building = "The Piss Hut";
            hut.Area = "the Docks";
            hut.CounterName = "the till";
            hut.StaffName = "Earl";
            hut.Pocket = new Vector3(-46.5f, 840f, 47.3f);
            hut.HX = 6.5f; hut.HZ = 5f; hut.H = 3.4f;
            hut.FallbackDoor = new Vector3(-44.46f, 0.1f, 48.97f); hut.FallbackOut = new Vector3(0, 0, 1);
            hut.Wall = new Color(0.78f, 0.74f, 0.58f); hut.Trim = new Color(0.75f, 0.55f, 0.08f); hut.Floor = new Color(0.5f, 0.5f, 0.47f);
            // Unlike the other staffed venues, which use 180, this yaw is -90 and the staff spot
            // sits off to the side on X.
            hut.StaffSpot = new Vector3(4.6f, 0.02f, -1.5f); hut.StaffYaw = -90f;
            hut.Menu = new[]
            {
                new MenuItem { Name = "Cold beer",        Price = 5f, Heal = 5f,  Note = "A tall can of something local.", Says = "Earl doesn't ask for ID." },
                new MenuItem { Name = "Bag of chips",     Price = 2f, Heal = 6f,  Note = "Extra salty.",                  Says = "Crunch." },
                new MenuItem { Name = "Hot dog from the roller", Price = 3f, Heal = 12f, Note = "It's been rolling since Tuesday.", Says = "Brave." },
                new MenuItem { Name = "Bottle of water",  Price = 1f, Heal = 4f,  Note = "",                             Says = "Refreshing." }
            };
            hut.Furnish = Layouts.PissHut;
            Add(hut);

            var bar = new Venue();
            bar.Key = "bar";
            bar.Name = "Bud's Bar";
            bar.Building = "Bud's Bar";
            bar.Area = "Northtown";
            bar.CounterName = "the bar";
            bar.StaffName = "Bud";
            bar.Pocket = new Vector3(-29f, 880f, 121f);
            bar.HX = 8f; bar.HZ = 6f; bar.H = 3.6f;
            bar.FallbackDoor = new Vector3(-29f, -3.9f, 125.07f); bar.FallbackOut = new Vector3(0, 0, 1);
            bar.Wall = new Color(0.32f, 0.08f, 0.06f); bar.Trim = new Color(0.75f, 0.55f, 0.2f); bar.Floor = new Color(0.3f, 0.17f, 0.08f);
            bar.StaffSpot = new Vector3(2.5f, 0.02f, 4.7f); bar.StaffYaw = 180f;
            bar.Menu = new[]
            {
                new MenuItem { Name = "Draft beer",       Price = 5f,  Heal = 5f,  Note = "Whatever's on tap.",   Says = "Bud slides it down the bar." },
                new MenuItem { Name = "Whiskey shot",     Price = 7f,  Heal = 3f,  Note = "Bottom shelf, top shelf price.", Says = "That burns." },
                new MenuItem { Name = "Bar nuts",         Price = 3f,  Heal = 8f,  Note = "Don't think about the bowl.", Says = "Salty." },
                new MenuItem { Name = "Glass of water",   Price = 0f,  Heal = 3f,  Note = "Free, like Bud's advice.",  Says = "Bud nods. Smart." }
            };
            bar.Furnish = Layouts.Bar;
            Add(bar);

            // Hank's venue is built with an object initializer. It leaves Building, CounterName
            // and StaffName null and sets InsideShop. It is the only venue that sets Exit, and it
            // has no Menu, StaffSpot or StaffYaw.
            Add(new Venue
            {
                Key = "hank", Name = "Hank's Stockroom", Building = null, Area = "Handy Hank's Hardware",
                CounterName = null, StaffName = null, InsideShop = true,
                Pocket = new Vector3(116f, 760f, 25.5f),
                HX = 10f, HZ = 8f, H = 6f,
                FallbackDoor = new Vector3(108.7f, 0.1f, 22.5f), FallbackOut = new Vector3(-1, 0, 0),
                Wall = new Color(0.55f, 0.57f, 0.58f), Trim = new Color(0.9f, 0.7f, 0.1f), Floor = new Color(0.45f, 0.45f, 0.43f),
                Exit = "Back to the shop", Furnish = Layouts.Hank
            });
            // This must run after the Add above, because AddFront looks up "hank" in All. Fronts
            // is filled in this order: hank, pizza, bar.
            AddFront("hank", new Front { Key = "hank", Name = "Hank's Stockroom", Room = "stockroom",
                BasePrice = 35000f, BaseCapacity = 10000f, WholeRoom = true });

            // Pizza and bar fronts set Depth and DoorX instead of WholeRoom, which only the hank
            // front sets.
            AddFront("pizza", new Front { Key = "pizza", Name = "Sauerkraut Supreme", Room = "kitchen", BasePrice = 15000f, BaseCapacity = 5500f, Depth = 6f, DoorX = -4.5f });
            AddFront("bar",   new Front { Key = "bar",   Name = "Bud's Bar",           Room = "back room", BasePrice = 8000f,  BaseCapacity = 3000f, Depth = 6f, DoorX = -5.5f });
        }

        /// <summary>
        /// Sets Index from All.Count before adding, so indexes run 0, 1, 2, … with no gaps. Door
        /// and Out start as copies of the fallback values.
        /// </summary>
        private static void Add(Venue v)
        {
            v.Index = All.Count;
            v.Door = v.FallbackDoor;
            v.Out = v.FallbackOut;
            All.Add(v);
        }

        /// <summary>
        /// The venue key and the front's own Key are passed separately. Every call here uses the
        /// same string for both. If no venue has the given key, Get returns null and setting v.Biz
        /// throws a NullReferenceException while the static constructor runs.
        /// </summary>
        private static void AddFront(string venue, Front f)
        {
            var v = Get(venue);
            f.V = v; v.Biz = f;
            Fronts.Add(f);
        }

        /// <summary>
        /// Both lookups scan in list order and return the first entry whose Key matches exactly, or
        /// null for an unknown key. GetFront matches the front's Key, not its venue's.
        /// </summary>
        public static Venue Get(string key) { foreach (var v in All) if (v.Key == key) return v; return null; }
        public static Front GetFront(string key) { foreach (var f in Fronts) if (f.Key == key) return f; return null; }

        /// <summary>
        /// Returns the first venue, in All order, whose Contains accepts p, or null if none does.
        /// If two venues both accept the point, the one added earlier wins.
        /// </summary>
        public static Venue At(Vector3 p) { foreach (var v in All) if (v.Contains(p)) return v; return null; }
    }
}
