/*
 * Exercises what the venues sell and offer across the counter, the fridges, food kept to eat
 * later, and the restroom, sink, pool table and jukebox. Enter walks in by a venue's street door
 * from Doors, after 2.5 s outside so any room left without its door is closed first. Slots copies
 * the inventory into ItemSlotView records, which compare by value, so whole arrays of id and
 * quantity can be checked with Assert.Equal. Health and CashNow read the local player and the
 * money manager live, and each test counts its costs and heals from the numbers it set up.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;

namespace OpenForBusiness.Tests
{
    [Collection("mod")]
    public sealed class CounterTests
    {
        // Each venue's street door: where to stand and what to look at.
        private static readonly (string Key, string Tp, string Look)[] Doors =
        {
            ("arcade", "tp -44.6 -3.9 135.5", "look -44.6 -2.7 137.1"),
            ("pizza", "tp -34.5 -3.9 145.85", "look -32.9 -2.7 145.85"),
            ("pisshut", "tp -44.96 0.1 50.6", "look -44.96 1.3 48.97"),
            ("bar", "tp -28.5 -3.9 126.7", "look -28.5 -2.7 125.07"),
        };

        // Walks in by the door (after 2.5 s outside any room left without its door).
        private static string Enter(Play p, string key)
        {
            // First throws when no door has the key.
            var d = Doors.First(x => x.Key == key);
            return p.Run(d.Tp, "wait 2.5", d.Look, "press E", "wait 1");
        }

        private static ItemSlotView[] Slots() => PlayerSingleton<PlayerInventory>.Instance.Slots
            .Select(s => new ItemSlotView(s.ItemInstance?.ID, s.Quantity)).ToArray();
        /// <summary>
        /// A record compares by Id and Qty, so two snapshots of the same pockets are equal.
        /// </summary>
        private record ItemSlotView(string Id, int Qty);

        private static float Health => Player.Local.Health.CurrentHealth;
        private static float CashNow => MoneyManager.Instance.cashBalance;

        [Fact]
        public void ACounterShowsEachItemNoteAndPriceAndClosesByEscapeUseKeyOrLeaving()
        {
            var p = new Play();
            p.Run("load");
            Enter(p, "bar");
            // In front of Bud's counter, facing it.
            p.Run("tp -26.5 880 122.5", "look -26.5 881 123.5");
            Assert.Contains("menu: open ofb_counter", p.Run("press E"));
            var screen = p.Run("screen");
            Assert.Contains("BUD'S BAR", screen);
            // Each row must be found, with its line break, at or after the one before, so the
            // listing must follow this order.
            int at = 0;
            foreach (var row in new[] { "[$5]", "1.  Draft beer", "[$7]", "2.  Whiskey shot", "[$3]", "3.  Bar nuts", "[free]", "4.  Glass of water", "Free, like Bud's advice." })
            {
                int i = screen.IndexOf(row + "\n", at);
                Assert.True(i >= at, row + " in order");
                at = i;
            }
            Assert.Contains("Number keys or click to buy, E or Esc to close.", screen);
            // E at once doesn't close it, after 0.2 s it does.
            Assert.DoesNotContain("menu: closed", p.Run("press E"));
            Assert.Contains("menu: closed ofb_counter", p.Run("wait 0.2", "press E"));
            Assert.Contains("menu: open ofb_counter", p.Run("press E"));
            Assert.Contains("menu: closed ofb_counter", p.Run("press Escape"));
            // Walking out of the room with it open closes it.
            p.Run("press E");
            // Teleporting back to the street door with the menu open closes it within the 2.5 s
            // wait.
            Assert.Contains("menu: closed ofb_counter", p.Run("tp -28.5 -3.9 126.7", "wait 2.5"));
            // No menu is left open after leaving the room.
            Assert.Empty(FybCommon.FortifyApi.OpenMenus);
        }

        [Fact]
        public void PayingTakesCashFirstThenTheBankAndRefusesWhatNeitherCovers()
        {
            var p = new Play();
            p.Run("load");
            Enter(p, "bar");
            p.Run("tp -26.5 880 122.5", "look -26.5 881 123.5", "cash 6", "bank 100", "press E");
            // A number key: the whiskey ($7) is more than the cash, so the bank pays it all.
            p.Run("press Alpha2");
            Assert.Equal(6f, CashNow);
            Assert.Equal(93f, MoneyManager.Instance.onlineBalance);
            Assert.Contains(("Bud's Bar", -7f, 1f, "Whiskey shot"), MoneyManager.Instance.Transactions);
            // A price button: the beer ($5) comes out of the cash.
            p.Run("button $5");
            Assert.Equal(1f, CashNow);
            Assert.Equal(93f, MoneyManager.Instance.onlineBalance);
            Assert.Equal(new[] { "ofb_food_whiskey_shot", "ofb_food_draft_beer" }, Slots().Where(s => s.Id != null).Select(s => s.Id));
            // Neither covers the nuts: refused, nothing given, the button is off.
            p.Run("bank 2");
            var before = Slots();
            p.Run("press Alpha3");
            var screen = p.Run("screen");
            Assert.Contains("You can't afford that.", screen);
            Assert.Contains("[$3] (off)", screen);
            Assert.Equal(before, Slots());
            Assert.Equal(1f, CashNow);
            Assert.Equal(2f, MoneyManager.Instance.onlineBalance);
            // The free water costs nothing and is handed over.
            p.Run("cash 0", "bank 0", "button free");
            Assert.Contains(Slots(), s => s.Id == "ofb_food_glass_of_water");
            Assert.Equal(0f, CashNow + MoneyManager.Instance.onlineBalance);
        }

        [Fact]
        public void PurchasesGoInThePocketsOrAreEatenOrRefundedWhenTheyAreFullAndTheStafferTurns()
        {
            var p = new Play();
            // A save with seven full stacks of bears and one free slot.
            Directory.CreateDirectory(Path.Combine(p.Dir, "saves"));
            // Health 40 and seven stacks of ten bears, leaving slot 8 (index 7) as the only free
            // one.
            File.WriteAllText(Path.Combine(p.Dir, "saves", "full.json"),
                "{\"Health\":40,\"Inventory\":[" + string.Join(",", Enumerable.Repeat("\"ofb_plush 10\"", 7)) + "]}");
            // Staff is turned on before the load, so Dex stands behind the arcade counter.
            p.Run("set OpenForBusiness Staff true", "load full");
            Enter(p, "arcade");
            // To the side of the counter: Dex faces the room until something is bought.
            p.Run("tp -49 760 145.9", "look -48 761 146.5");
            Assert.Contains("Dex Navarro (ofb_staff_dex) at (-48.0, 760.0, 148.0) yaw 180", p.Run("npcs"));
            // Item 3, the candy rope, goes into the free slot and health stays at 40.
            p.Run("press E", "press Alpha3");
            Assert.Contains("Your teeth hurt a little.  (In your pockets - hold it and click to eat it.)", p.Run("screen"));
            Assert.Equal(new ItemSlotView("ofb_food_candy_rope", 1), Slots()[7]);
            Assert.Equal(40f, Health);
            // After a sale Dex has turned from yaw 180 to 205.
            Assert.Contains("Dex Navarro (ofb_staff_dex) at (-48.0, 760.0, 148.0) yaw 205", p.Run("npcs"));
            // Pockets full: the soda is drunk on the spot, the bear's price comes back.
            p.Run("press Alpha2");
            Assert.Contains("Your pockets are full, so you have it right here. Sugar rush.", p.Run("screen"));
            Assert.Equal(46f, Health);
            Assert.Equal(995f, CashNow);
            // A $40 bear with full pockets is refused and cash stays at $995.
            p.Run("button $40");
            Assert.Contains("Your pockets are full.", p.Run("screen"));
            Assert.Equal(995f, CashNow);
            // With a slot free, the bear goes into it.
            p.Run("equip 8", "press Escape", "tp -48 760 140", "click", "wait 0.5", "tp -48 760 145.5", "look -48 761 146.5", "press E", "button $40");
            Assert.Equal(new ItemSlotView("ofb_plush", 1), Slots()[7]);
            Assert.Equal(955f, CashNow);
        }

        [Fact]
        public void FoodToGoIsEatenByAClickNotTwiceInFourTenthsOfASecondNorUnderAMenu()
        {
            var p = new Play();
            p.Run("load", "health 50");
            Enter(p, "arcade");
            // Two sodas and a candy rope, with slot 1 (the sodas) equipped and the menu still
            // open.
            p.Run("tp -48 760 145.5", "look -48 761 146.5", "press E", "press Alpha2", "press Alpha2", "press Alpha3", "equip 1");
            // The menu has the cursor: a click eats nothing.
            p.Run("click");
            Assert.Equal(new ItemSlotView("ofb_food_arcade_soda", 2), Slots()[0]);
            var walk = p.Run("press Escape", "tp -48 760 140");
            Assert.Contains("hint: [Click] Drink the arcade soda  (+6 health)", walk);
            // +6 health: 50 to 56.
            Assert.Contains("notify: Refreshing | You drink the arcade soda.", p.Run("click"));
            Assert.Equal(56f, Health);
            // A second click at once does nothing. Under 0.4 s after eating, no bite counts.
            Assert.DoesNotContain("notify", p.Run("click"));
            Assert.Equal(new ItemSlotView("ofb_food_arcade_soda", 1), Slots()[0]);
            // After 0.4 s the second soda goes: 56 + 6 = 62, and slot 1 is empty.
            p.Run("wait 0.4", "click");
            Assert.Equal(62f, Health);
            Assert.Null(Slots()[0].Id);
            Assert.Contains("hint: [Click] Eat the candy rope  (+4 health)", p.Run("equip 2"));
            // +4 from the rope: 62 to 66.
            Assert.Contains("notify: Tasty | You eat the candy rope.", p.Run("wait 0.4", "click"));
            Assert.Equal(66f, Health);
        }

        [Fact]
        public void FridgesSellStraightAwayOrSayYouCantAffordIt()
        {
            var p = new Play();
            p.Run("load", "health 50", "cash 10");
            Enter(p, "pizza");
            Assert.Contains("hint: [E] Grab a soda from the fridge ($3)", p.Run("tp -23 800 147.2", "look -22.3 801 147.2"));
            // A fridge sells on E with no menu.
            Assert.DoesNotContain("menu: open", p.Run("press E"));
            Assert.Contains("Ice cold.", p.Run("screen"));
            // 10 - 3 = 7. The soda goes in the pockets rather than being drunk, so health stays at
            // 50.
            Assert.Equal(7f, CashNow);
            Assert.Equal(new ItemSlotView("ofb_food_soda", 1), Slots()[0]);   // to go, in the pockets
            Assert.Equal(50f, Health);
            Enter(p, "pisshut");
            Assert.Contains("hint: [E] Grab a cold beer ($5)", p.Run("tp -51 840 44.9", "look -51.7 841 44.9"));
            // $4 is short of the $5 beer, so nothing changes.
            p.Run("cash 4", "press E");
            Assert.Contains("You can't afford that.", p.Run("screen"));
            Assert.Equal(4f, CashNow);
            Assert.Equal(50f, Health);
        }

        [Fact]
        public void RestroomBreakHealsAfterTwoSecondsAndTheSinkAndPoolTableHaveTheirLines()
        {
            var p = new Play();
            p.Run("load", "health 50");
            Enter(p, "pisshut");
            Assert.Contains("hint: [E] Use the restroom", p.Run("tp -51.4 840 50.5", "look -51.4 841 51.1"));
            Assert.Contains("menu: open ofb_restroom", p.Run("press E"));
            // At 2 s nothing has healed yet. By 2.3 s the menu has closed and health is up by 10.
            p.Run("wait 2");
            Assert.Equal(50f, Health);
            Assert.Contains("menu: closed ofb_restroom", p.Run("wait 0.3"));
            Assert.Equal(60f, Health);
            Assert.Contains("*flush*  You feel a lot better. The Piss Hut lives up to its name.", p.Run("screen"));
            // The sink and, below, the pool table only show their lines.
            p.Run("tp -48.5 840 50.8", "look -48.5 841 51.35", "press E");
            Assert.Contains("You wash your hands. Earl would be proud, if he knew.", p.Run("screen"));
            Enter(p, "bar");
            Assert.Contains("hint: [E] Rack 'em up", p.Run("tp -32.2 880 121.5", "look -32.2 881 120.8"));
            p.Run("press E");
            Assert.Contains("You sink three in a row, then scratch on the eight. Bud pretends not to see.", p.Run("screen"));
        }

        [Fact]
        public void JukeboxEatsAQuarterWithoutSongsThenPlaysEachInTurnUntilYouLeave()
        {
            var p = new Play();
            p.Run("load");
            Enter(p, "bar");
            Assert.Contains("hint: [E] Put a song on the jukebox", p.Run("tp -35 880 122.6", "look -35.7 881 122.6"));
            p.Run("press E");
            // With no song files the jukebox only shows this line.
            Assert.Contains("The jukebox eats your quarter.", p.Run("screen"));
            var songs = Path.Combine(p.Dir, "UserData", "YourSongs");
            Directory.CreateDirectory(songs);
            // Two .ogg files in UserData/YourSongs give it two songs to play.
            File.WriteAllBytes(Path.Combine(songs, "Blue Moon.ogg"), new byte[4000]);
            File.WriteAllBytes(Path.Combine(songs, "Night Drive.ogg"), new byte[4000]);
            var first = p.Run("press E");
            var second = p.Run("press E");
            // Names the song that appears both as the sound line and in the hint. Single fails if
            // neither or both match.
            string Playing(string o) => new[] { "Blue Moon", "Night Drive" }.Single(s => o.Contains("sound: " + s) && o.Contains("hint: [E] Jukebox: next song   (playing " + s + ")"));
            // Two presses in a row play different songs.
            Assert.NotEqual(Playing(first), Playing(second));
            // Only one Jukebox audio source exists, and it is playing.
            var speakers = Object.FindObjectsOfType<AudioSource>(true).Where(a => a.name == "Jukebox").ToList();
            Assert.Single(speakers);
            Assert.True(speakers[0].isPlaying);
            // From that spot, E and a 1.5 s wait take the player out of the bar, and the jukebox
            // stops.
            p.Run("tp -29 880 116", "look -29 881 115.4", "press E", "wait 1.5");
            Assert.False(speakers[0].isPlaying);
        }
    }
}
