/*
 * Checks each venue's back room from end to end: the buy prompt and its two-step sign, laundering
 * jobs run at the desk and paid into the bank later, the stock shelf's storage, and what a save
 * keeps or leaves untouched. Each test loads a save and walks in with In, which runs a door's tp
 * and look commands and then uses the door. At stands one metre short of a spot, on the room's
 * floor, and faces it. The spots are sums of a venue's Pocket and the local offsets named above
 * them. Cash and Bank read the money manager live, and saved business data is read through
 * FortifyApi.GetData and the save file.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Xunit;

namespace OpenForBusiness.Tests
{
    // The three back rooms: buying, laundering at the desk, the stock shelves, the save, the
    // settings and the dev key. Spots are the venue's Pocket plus FurnishBack's local x,z.
    [Collection("mod")]
    public sealed class BackRoomTests
    {
        // Walks in by the street door (stand 1.5 m out, look at the door 1.2 m up, E).
        private const string PizzaDoor = "tp -34.5 -3.9 145.85|look -32.9 -2.7 145.85";
        private const string BarDoor = "tp -28.5 -3.9 126.6|look -28.5 -2.7 125.07";
        private const string HankDoor = "tp 107.2 0.1 22.5|look 108.7 1.3 22.5";

        /// <summary>
        /// Splits the door string at '|' into its tp and look commands, then presses E and waits 1
        /// s for the walk-in to finish.
        /// </summary>
        private static string In(Play p, string door) => p.Run(door.Split('|').Concat(new[] { "press E", "wait 1" }).ToArray());

        // Stands 1 m short of a spot (in -z) at the room's floor and looks at it.
        private static string At(Play p, float x, float floor, float z) => p.Run(
            string.Format(CultureInfo.InvariantCulture, "tp {0} {1} {2}", x, floor + 0.1f, z - 1f),
            string.Format(CultureInfo.InvariantCulture, "look {0} {1} {2}", x, floor + 1f, z));

        // Pizza Pocket (-28, 800, 145.3): door (-4.5, 5.2), desk (0, 9.5), shelf 1 (-4.6, 10.7), counter (1.5, 2.8).
        private static string PizzaBuy(Play p) => At(p, -32.5f, 800f, 150.5f);
        /// <summary>
        /// Shelf 1 is Pocket (-28, 145.3) + (-4.6, 10.7) = (-32.6, 156), so At stands at z 155 and
        /// looks there.
        /// </summary>
        private static string PizzaShelf(Play p) => At(p, -32.6f, 800f, 156f);
        // Bar Pocket (-29, 880, 121): door (-5.5, 5.2), desk (0, 9.5).
        private static string BarBuy(Play p) => At(p, -34.5f, 880f, 126.2f);
        /// <summary>
        /// Pocket (-29, 121) + desk (0, 9.5) = (-29, 130.5).
        /// </summary>
        private static string BarDesk(Play p) => At(p, -29f, 880f, 130.5f);
        // Hank Pocket (116, 760, 25.5): the sale sign by the way in (2.3, -6.1), desk (0, 5.5), shelf 1 (-4.5, 6.7).
        private static string HankBuy(Play p) => At(p, 118.3f, 760f, 19.4f);
        /// <summary>
        /// Pocket (116, 25.5) + desk (0, 5.5) = (116, 31). The sale sign above is (116 + 2.3, 25.5
        /// - 6.1) = (118.3, 19.4).
        /// </summary>
        private static string HankDesk(Play p) => At(p, 116f, 760f, 31f);
        /// <summary>
        /// (116 - 4.5, 25.5 + 6.7) = (111.5, 32.2).
        /// </summary>
        private static string HankShelf(Play p) => At(p, 111.5f, 760f, 32.2f);

        private static string Screen(Play p) => p.Run("screen");
        private static float Cash => MoneyManager.Instance.cashBalance;
        /// <summary>
        /// The bank balance. Buying a room takes from it before cash.
        /// </summary>
        private static float Bank => MoneyManager.Instance.onlineBalance;

        // Buys two to-go slices at Sauerkraut Supreme's counter (inventory slot 1).
        private static void BuySlices(Play p)
        {
            // The counter at local (1.5, 2.8): (-28 + 1.5, 145.3 + 2.8). E opens it, Alpha1 twice
            // buys two of item 1, and E closes it.
            At(p, -26.5f, 800f, 148.1f);
            p.Run("press E", "wait 1", "press Alpha1", "press Alpha1", "wait 1", "press E");
        }

        // A new save: two slices in the pockets and the kitchen bought, standing at its door.
        private static void OwnKitchenWithSlices(Play p)
        {
            p.Run("load", "wait 1");
            In(p, PizzaDoor);
            BuySlices(p);
            PizzaBuy(p);
            // $20,000 covers the $15,000 kitchen. The first E asks and the second, within 5 s,
            // signs.
            p.Run("cash 20000", "press E", "press E");
        }

        /// <summary>
        /// A 3 m ray forward (+z) from in front of the kitchen door, ignoring triggers. A hit means
        /// the closed door is in the way.
        /// </summary>
        private static bool DoorBlocks() =>
            Physics.Raycast(new Vector3(-32.5f, 801.2f, 149.5f), Vector3.forward, out _, 3f, ~0, QueryTriggerInteraction.Ignore);

        [Fact]
        public void BuyingAsksTwiceRefusesWhatCantBePaidAndOpensTheKitchen()
        {
            var p = new Play();
            p.Run("load", "wait 1");
            In(p, PizzaDoor);
            Assert.Contains("hint: [E] Buy the kitchen: $15,000  (launders $5,500 a day, 2 stock shelves, room to work)", PizzaBuy(p));
            Assert.True(DoorBlocks());

            // A guest only sees the notice, and E does nothing.
            Assert.Contains("hint: The kitchen is for sale (the host can buy it)", p.Run("guest on"));
            // As a guest both presses do nothing, so cash stays at $1,000.
            p.Run("press E", "press E", "guest off");
            Assert.Equal(1000f, Cash);

            // $1,000 cash and $500 in the bank don't cover $15,000.
            p.Run("bank 500", "press E");
            // $1,000 cash + $500 bank = $1,500, short of $15,000.
            Assert.Contains("The kitchen costs $15,000. You have $1,500 between cash and bank.", Screen(p));
            p.Run("press E");
            Assert.Equal(1000f, Cash);

            // The first E asks; a second one after 5 s only asks again; one within 5 s buys.
            p.Run("cash 10000", "bank 6000", "press E");
            Assert.Contains("Buy Sauerkraut Supreme's kitchen for $15,000? Press E again to sign.", Screen(p));
            // After 6 s the question has lapsed, so this E only asks again and nothing is paid.
            p.Run("wait 6", "press E");
            Assert.Equal(10000f, Cash);
            var bought = p.Run("press E");
            Assert.Contains("notify: Sauerkraut Supreme: the kitchen is yours | Launder up to $5,500 a day", bought);
            // The bank pays first, cash the rest.
            Assert.Equal(0f, Bank);
            Assert.Equal(1000f, Cash);
            Assert.Contains("\"pizza\"", FortifyApi.GetData("Fronts"));   // saved at once
            Assert.False(DoorBlocks());
            // Single also fails if there isn't exactly one BackDoor.
            var door = Object.FindObjectsOfType<GameObject>(true).Single(g => g.name == "BackDoor");
            Assert.Equal(260f, door.transform.localRotation.eulerAngles.y, 1);   // swung open by 100 degrees
            // One sign is found by its SaleSign_pizza name, the other as OFB_SaleSign under
            // ofb_pizza.
            var signs = Object.FindObjectsOfType<GameObject>(true).Where(g => g.name.StartsWith("SaleSign_pizza")
                || (g.name == "OFB_SaleSign" && g.transform.parent?.name == "ofb_pizza")).ToList();
            Assert.Equal(2, signs.Count);   // in the room and on the street front
            Assert.All(signs, s => Assert.False(s.activeInHierarchy));
            // Standing inside the kitchen, status lists its build area.
            p.Run("tp -28 800.1 153");
            Assert.Contains("build areas: ofb_back_pizza", p.Run("status"));
        }

        [Fact]
        public void LaunderingAtTheDeskRunsJobsAndPaysIntoTheBankADayLater()
        {
            var p = new Play();
            p.Run("load", "wait 1");
            In(p, BarDoor);
            BarBuy(p);
            p.Run("cash 13000", "press E", "press E");   // $8,000: $5,000 left
            Assert.Contains("hint: [E] Launder money ($3,000 free today)", BarDesk(p));
            Assert.Contains("menu: open ofb_launder", p.Run("press E", "wait 1"));
            var s = Screen(p);
            Assert.Contains("Capacity $3,000 a day.   Going through now $0.   Free $3,000.", s);
            Assert.Contains("Nothing going through right now.", s);

            // The amount starts at the $3,000 free: -1000, -100 and +100 leave $2,000, which takes
            // cash from 5,000 to 3,000.
            p.Run("button -1000", "button -100", "button +100", "button Launder it");
            Assert.Equal(3000f, Cash);
            // With $1,000 free, +1000 stays at $1,000 and -100 leaves $900: 3,000 - 900 = 2,100.
            p.Run("button +1000", "button -100", "button Launder it");   // +1000 stops at the $1,000 free
            Assert.Equal(2100f, Cash);
            // All adds no job here, as cash stays at $2,100: the two jobs make $2,900, leaving
            // 3,000 - 2,900 = $100 free.
            p.Run("button All");
            s = Screen(p);
            Assert.Contains("Going through now $2,900.   Free $100.", s);
            Assert.Contains("$2,000  -  clean in 24h 00m", s);
            Assert.Contains("$900  -  clean in 24h 00m", s);
            Assert.Contains("menu: closed ofb_launder", p.Run("press E"));

            // After clock 600 both jobs show 10 hours less, 14h 00m.
            p.Run("clock 600", "press E", "wait 1");
            Assert.Contains("$900  -  clean in 14h 00m", Screen(p));
            Assert.Contains("menu: closed ofb_launder", p.Run("press Escape"));

            // Clock 840 brings both jobs due, and within 3 s each pays and says so.
            var paid = p.Run("clock 840", "wait 3");
            Assert.Contains("notify: Laundering complete | $2,000 from Bud's Bar is in your bank account.", paid);
            Assert.Contains("notify: Laundering complete | $900 from Bud's Bar is in your bank account.", paid);
            // 2,000 + 900 reach the bank. Cash is not touched.
            Assert.Equal(2900f, Bank);
            Assert.Equal(2100f, Cash);
        }

        [Fact]
        public void StockShelfOpensTheStorageMenuAndKeepsWhatIsStored()
        {
            var p = new Play();
            OwnKitchenWithSlices(p);
            Assert.Contains("hint: [E] Open the stock shelf (0 slots used)", PizzaShelf(p));
            Assert.Contains("storage: open Sauerkraut Supreme shelf 1", p.Run("press E"));
            var menu = Singleton<StorageMenu>.Instance;
            // The shelf opens as a 20-slot storage.
            Assert.Equal(20, menu.OpenOwner.ItemSlots.Count);
            // Slot 1 holds the slices. Storing into slot 3 puts them at index 2 of ItemSlots.
            Assert.Contains("stored ofb_food_slice_of_pizza x2 in slot 3", p.Run("equip 1", "store 3"));
            // Closing the menu shows the new count in the shelf hint at once.
            Assert.Contains("hint: [E] Open the stock shelf (1 slots used)", p.Run("press Escape"));
            p.Run("press E");
            Assert.Equal("1 of 20 slots used", menu.Subtitle);
            Assert.Equal("ofb_food_slice_of_pizza", menu.OpenOwner.ItemSlots[2].ItemInstance.ID);
            Assert.Equal(2, menu.OpenOwner.ItemSlots[2].Quantity);
        }

        [Fact]
        public void SaveKeepsRoomsJobsAndShelvesAndAFreshSaveHasNone()
        {
            var p = new Play();
            OwnKitchenWithSlices(p);
            PizzaShelf(p);
            // Puts the slices in shelf slot 1, then saves, quits and loads again before buying a
            // second room.
            p.Run("press E", "equip 1", "store 1", "press Escape", "save", "quit", "load", "wait 1");
            In(p, HankDoor);
            HankBuy(p);
            // $40,000 covers Hank's stockroom at $35,000, twice the $17,500 that a 0.5 price
            // setting gives below.
            p.Run("cash 40000", "press E", "press E");
            HankDesk(p);
            // Launder it with the amount left as it opens: $5,000, the whole day's capacity.
            p.Run("press E", "wait 1", "button Launder it", "press Escape");   // $5,000
            // After clock 60 and a reload the job shows 23h 00m, so the hour that passed was saved
            // with it.
            p.Run("clock 60", "save", "quit");

            Assert.Contains("2 of 3 back rooms are yours", p.Run("load", "wait 1"));
            In(p, HankDoor);
            Assert.Contains("[E] Launder money ($5,000 free today)", HankDesk(p));
            p.Run("press E", "wait 1");
            Assert.Contains("$5,000  -  clean in 23h 00m", Screen(p));
            p.Run("press Escape", "quit", "load", "wait 1");
            In(p, PizzaDoor);
            PizzaShelf(p);
            p.Run("press E");
            Assert.Equal("ofb_food_slice_of_pizza", Singleton<StorageMenu>.Instance.OpenOwner.ItemSlots[0].ItemInstance.ID);

            // A fresh save starts with no rooms, whatever the earlier saves held.
            Assert.Contains("0 of 3 back rooms are yours", p.Run("quit", "load fresh", "wait 1"));

            // Businesses that can't be read from a save are kept as they are, not saved over empty.
            var file = Path.Combine(p.Dir, "saves", "test.json");
            var save = JsonNode.Parse(File.ReadAllText(file));
            // TrimEnd('}') strips the closing braces, so the Fronts text no longer parses.
            string broken = save["Data"]["Fronts"].GetValue<string>().TrimEnd('}');
            save["Data"]["Fronts"] = broken;
            File.WriteAllText(file, save.ToJsonString());
            // The load reports the failure, and the save that follows writes the same broken text
            // back, character for character.
            Assert.Contains("couldn't read the businesses", p.Run("quit", "load", "wait 1", "save"));
            Assert.Equal(broken, JsonNode.Parse(File.ReadAllText(file))["Data"]["Fronts"].GetValue<string>());
        }

        [Fact]
        public void PriceAndCapacitySettingsMultiplyAndStopAtAFloor()
        {
            var p = new Play();
            p.Run("load", "wait 1");
            try
            {
                In(p, HankDoor);
                // 0.5 × $35,000 = $17,500, and 2 × $10,000 = $20,000 a day.
                p.Run("set OpenForBusiness BusinessPrice 0.5", "set OpenForBusiness LaunderCapacity 2");
                Assert.Contains("hint: [E] Buy the stockroom: $17,500  (launders $20,000 a day", HankBuy(p));
                // Price 0 and capacity 0.01 would give $0 and $100. The floors hold them at $1,750
                // and $500 instead.
                Assert.Contains("hint: [E] Buy the stockroom: $1,750  (launders $500 a day",
                    p.Run("set OpenForBusiness BusinessPrice 0", "set OpenForBusiness LaunderCapacity 0.01"));
                Assert.Contains("bought Hank's Stockroom's stockroom for $1,750", p.Run("cash 2000", "press E", "press E"));
                // 2,000 - 1,750 = 250.
                Assert.Equal(250f, Cash);
                Assert.Contains("[E] Launder money ($500 free today)", HankDesk(p));
            }
            finally { p.Run("set OpenForBusiness BusinessPrice 1", "set OpenForBusiness LaunderCapacity 1"); }
        }

        [Fact]
        public void DevKeyFinishesLaunderingElseTogglesTheRoomForFree()
        {
            var p = new Play();
            p.Run("load", "wait 1", "dev on");
            In(p, BarDoor);
            // One key does three things by state: gives the room when it's for sale, finishes
            // laundering when a job runs, and otherwise sells the room back.
            const string Key = "press LeftControl LeftAlt F9";
            // The room comes free, so cash stays at $1,000.
            Assert.Contains("dev: Bud's Bar's back room is yours (free).", p.Run(Key));
            Assert.Equal(1000f, Cash);
            BarDesk(p);
            p.Run("press E", "wait 1", "button Launder it", "press Escape");   // $1,000
            // With a job running the key finishes it instead, and it pays within 3 s.
            var done = p.Run(Key, "wait 3");
            Assert.Contains("dev: Bud's Bar's laundering finishes now.", done);
            Assert.Contains("notify: Laundering complete | $1,000 from Bud's Bar is in your bank account.", done);
            Assert.Equal(1000f, Bank);
            // With nothing running, the third press puts the room up for sale again at its normal
            // $8,000.
            Assert.Contains("dev: Bud's Bar's back room is for sale again.", p.Run(Key));
            Assert.Contains("hint: [E] Buy the back room: $8,000", BarBuy(p));
        }
    }
}
