/*
 * Drives the arcade of a running game through Play's scripted commands and checks Lucky Lights,
 * Stop the Clock, the claw machines and Hoop Heat by what they show, sound and pay. Each test
 * makes its own Play, loads a save, walks in by the street door with Enter, then stands at a
 * cabinet with At, which turns room-local x, z into world spots off the room's origin at (-48,
 * 760, 141.5). Results come back as the text Run returns (hint, menu, sound and notify lines), the
 * "screen" command, the money manager's cash and, for Hoop Heat, the lit segments of its displays.
 * All tests sit in the "mod" collection, so xUnit runs them one after another and never side by
 * side.
 */
using System;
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
    public sealed class ArcadeTests
    {
        /// <summary>
        /// Read live on every use. After a plain load the tests count from $1,000, so each cost or
        /// prize is checked as a difference from that.
        /// </summary>
        private static float CashNow => MoneyManager.Instance.cashBalance;

        // Walks in by the arcade's street door.
        private static void Enter(Play p) =>
            p.Run("tp -44.6 -3.9 135.5", "look -44.6 -2.7 137.1", "press E", "wait 1");

        // Stands on a spot of the room (Pocket (-48, 760, 141.5) + local x, z) and looks at it.
        private static string At(Play p, float x, float z) => p.Run(
            FormattableString.Invariant($"tp {-48 + x} 760 {141.5 + z}"),
            FormattableString.Invariant($"look {-48 + x} 761 {141.5 + z}"));

        /// <summary>
        /// The text on screen right now; the asserts search it with Contains rather than matching
        /// it whole.
        /// </summary>
        private static string Screen(Play p) => p.Run("screen");

        [Fact]
        public void CabinetsOpenWithTheirRulesAndLuckyLightsPaysThePrizeItShows()
        {
            var p = new Play();
            p.Run("load");
            Enter(p);
            // Both cabinets get the same round: the hint names the $5 price, E opens the ofb_game
            // menu, the screen shows the name in capitals and the rules, and Escape closes it.
            foreach (var (name, x, rules) in new[] {
                         ("Lucky Lights", -7.45f, "Stop the light. It coasts on a little. Jackpot $40, gold $10, silver $5."),
                         ("Stop the Clock", 7.45f, "Stop the clock on exactly 10.00 seconds. Spot on $50, close $15, near $5.") })
            {
                // Local z -3.6 puts the player at world z 137.9, in front of the cabinet at local
                // x -7.45 (world -55.45) or 7.45 (world -40.55).
                Assert.Contains("hint: [E] Play " + name + " ($5)", At(p, x, -3.6f));
                Assert.Contains("menu: open ofb_game", p.Run("press E"));
                var open = Screen(p);
                Assert.Contains(name.ToUpperInvariant(), open);
                Assert.Contains(rules, open);
                Assert.Contains("menu: closed ofb_game", p.Run("press Escape"));
            }

            At(p, -7.45f, -3.6f);
            // Two E presses at once: the first opens the cabinet and the second comes too soon to
            // start a go, so no $5 is taken yet.
            p.Run("press E", "press E");
            Assert.Equal(1000f, CashNow);                     // the E that opened it doesn't buy a go
            // The two arrays pair up by index. The result line the screen shows picks the prize,
            // so "You win $10" at index 1 means cash ends at before - 5 + 10.
            string[] results = { "JACKPOT! $40", "You win $10", "You win $5", "So close. Again?" };
            float[] prizes = { 40f, 10f, 5f, 0f };
            // A go can start from E or from Return, so each loop pass tries one of them.
            foreach (var go in new[] { "press E", "press Return" })
            {
                float before = CashNow;
                // The 0.3 s wait lets the go key count. Right after it the $5 is gone and the
                // light is running.
                p.Run("wait 0.3", go);
                Assert.Equal(before - 5f, CashNow);
                Assert.Contains("Space: STOP", Screen(p));
                // The light is stopped 0.4 s in, then 2.5 s lets it coast and settle before the
                // result is read.
                p.Run("wait 0.4", "press Space", "wait 2.5");
                var shown = Screen(p);
                // FindIndex with shown.Contains takes the first listed line the screen holds. -1
                // means none matched, and the assert then prints the screen.
                int r = Array.FindIndex(results, shown.Contains);
                Assert.True(r >= 0, shown);
                Assert.Equal(before - 5f + prizes[r], CashNow);
            }
        }

        [Fact]
        public void StopTheClockPaysByHowCloseToTenItStopsAndStopsItselfAtThirteen()
        {
            var p = new Play();
            p.Run("load");
            Enter(p);
            At(p, 7.45f, -3.6f);
            // E opens Stop the Clock. From here on, Space both starts a go and stops it.
            p.Run("press E");
            // The go's two frames, the wait, then the frame of the stop: 10.00, 10.05 and 10.08 on the clock.
            foreach (var (wait, line, won) in new[] { ("9.967", "10.00 s.  PERFECT! $50", 50f),
                         ("10.017", "10.05 s.  You win $15", 15f), ("10.05", "10.08 s.  You win $5", 5f) })
            {
                float before = CashNow;
                // The first Space starts the clock, the wait sets where it stops, and the second
                // Space stops it. Each wait is 0.033 s under the reading it aims at because of the
                // frames noted above.
                p.Run("press Space", "wait " + wait, "press Space");
                Assert.Contains(line, Screen(p));
                // Each go costs $5 and pays its prize, so the net is +45, +10 and 0 in turn.
                Assert.Equal(before - 5f + won, CashNow);
            }
            // A go that is never stopped: after 14 s the clock has stopped itself at 13.02 and
            // paid nothing.
            p.Run("press Space", "wait 14");
            Assert.Contains("13.02 s.  Not even close. Again?", Screen(p));
            // $1,000 plus 45 (PERFECT), 10 ($15 win) and 0 ($5 win), minus 5 for the go that
            // stopped itself.
            Assert.Equal(1000f + 45f + 10f - 5f, CashNow);
            p.Run("press Escape");

            // Turbo runs 1.6 times fast: 10.00 comes after 6.25 s.
            At(p, 7.45f, -1.8f);
            // 10 / 1.6 = 6.25 s. The wait is 6.217, the same 0.033 s margin as 9.967 against 10.00
            // above.
            p.Run("press E", "press Space", "wait 6.217", "press Space");
            Assert.Contains("10.00 s.  PERFECT! $50", Screen(p));
        }

        [Fact]
        public void LeavingTheRoomMidGoWalksAwayFromTheCabinet()
        {
            var p = new Play();
            p.Run("load");
            Enter(p);
            At(p, -7.45f, 0f);
            // E opens the cabinet and Space starts a go, so a go is running when the player
            // leaves.
            p.Run("press E", "press Space");
            Assert.Contains("Space: STOP", Screen(p));

            // Teleports back to the street-door spot without using the door. Within 2.5 s the
            // leaving is reported and the cabinet menu closes.
            var left = p.Run("tp -44.6 -3.9 135.5", "wait 2.5");
            Assert.Contains("you left Hyland Arcade without the door", left);
            Assert.Contains("menu: closed ofb_game", left);
        }

        [Fact]
        public void TheClawGivesTheBearOrTwentyDollarsWithFullPocketsOrLetsGo()
        {
            var p = new Play();
            // A save whose pockets have room for one more bear: seven stacks of ten and one of nine.
            Directory.CreateDirectory(Path.Combine(p.Dir, "saves"));
            // Seven "ofb_plush 10" stacks and one "ofb_plush 9": 79 bears, one short of filling
            // eight slots of ten.
            var stacks = string.Join(",", Enumerable.Range(0, 8).Select(i => i < 7 ? "\"ofb_plush 10\"" : "\"ofb_plush 9\""));
            // Written into the Play's saves folder before "load", so the load picks up this
            // inventory.
            File.WriteAllText(Path.Combine(p.Dir, "saves", "test.json"), "{\"Inventory\":[" + stacks + "]}");
            p.Run("load");
            Enter(p);
            // Adds up every filled slot, not only bears. With only plush in the save, that is the
            // bear count.
            int Bears() => PlayerSingleton<PlayerInventory>.Instance.Slots.Sum(s => s.ItemInstance == null ? 0 : s.Quantity);

            // The right-hand machine, dropped at once: nowhere near the bear.
            Assert.Contains("hint: [E] Try the claw machine ($10)", At(p, 5.6f, 4.7f));
            // E opens it, Space sets the claw going, an immediate Space drops it where it is, and
            // 1.3 s lets the drop finish. The $10 is taken anyway: 1000 to 990.
            p.Run("press E", "press Space", "press Space", "wait 1.3");
            Assert.Contains("The claw closes on nothing.", Screen(p));
            Assert.Equal(990f, CashNow);
            p.Run("press Escape");

            // The left-hand one, dropped halfway across, over the bear, until it has grabbed twice.
            At(p, -5.6f, 4.7f);
            p.Run("press E");
            int grabs = 0;
            // Up to 40 goes, until two grabs. A slip costs $10 and leaves the bears as they were,
            // so it is counted as a retry.
            for (int go = 0; go < 40 && grabs < 2; go++)
            {
                float cash = CashNow;
                int bears = Bears();
                // 0.88 s of travel puts the claw halfway across, over the bear.
                p.Run("press Space", "wait 0.88", "press Space", "wait 1.3");
                var shown = Screen(p);
                if (shown.Contains("It slipped right out of the claw!")) { Assert.Equal(cash - 10f, CashNow); Assert.Equal(bears, Bears()); continue; }
                grabs++;
                // First grab: 79 bears, so the bear fits and makes 80 for $10. Second grab: 80
                // bears, pockets full, so $20 comes back instead, a net of +10.
                if (bears < 80)
                {
                    Assert.Contains("Got one! A plush bear for your collection.", shown);
                    Assert.Equal((cash - 10f, 80), (CashNow, Bears()));
                }
                else
                {
                    Assert.Contains("Got one, but your pockets are full. Dex gives you $20 instead.", shown);
                    Assert.Equal((cash + 10f, 80), (CashNow, Bears()));
                }
            }
            Assert.Equal(2, grabs);
        }

        // The number a Hoop Heat display (Score, Time, High) of the nearest machine shows, read off its lit segments.
        private static int Display(string name)
        {
            // masks[i] is the set of lit segments that shows digit i, with segment s at bit s, so
            // the index of a read mask is its digit.
            int[] masks = { 0b0111111, 0b0000110, 0b1011011, 0b1001111, 0b1100110, 0b1101101, 0b1111101, 0b0000111, 0b1111111, 0b1101111 };
            var me = Player.Local.transform.position;
            // Looks through all GameObjects, inactive ones too, and takes the nearest display of
            // that name, because each Hoop Heat machine has its own.
            var root = UnityEngine.Object.FindObjectsOfType<GameObject>(true).Where(g => g.name == "hp_Disp_" + name)
                .OrderBy(g => Vector3.Distance(g.transform.position, me)).First().transform;
            int value = 0;
            // Digit0 is read first and each lit digit shifts the value up by ten. A dark digit
            // (mask 0) adds nothing, so a blank leading digit before "18" still reads 18.
            for (int d = 0; d < 3; d++)
            {
                int mask = 0;
                for (int s = 0; s < 7; s++)
                    if (root.Find("Digit" + d).Find("Seg" + s).GetComponent<Renderer>().sharedMaterial.name != "hp_seg_off") mask |= 1 << s;
                if (mask != 0) value = value * 10 + Array.IndexOf(masks, mask);
            }
            return value;
        }

        /// <summary>
        /// A ball is in hand when any hp_Ball, active or not, is within 0.6 m of the main camera.
        /// </summary>
        private static bool BallInHand() => UnityEngine.Object.FindObjectsOfType<GameObject>(true)
            .Any(g => g.name == "hp_Ball" && Vector3.Distance(g.transform.position, Camera.main.transform.position) < 0.6f);

        [Fact]
        public void HoopHeatScoresBasketsShotAtTheMetersMiddleAndPaysByScore()
        {
            var p = new Play();
            p.Run("load");
            Enter(p);
            Assert.Contains("Play Hoop Heat ($5)", At(p, -3.3f, 0.5f));
            // The $5 comes off as soon as the round starts (995), and the player is held at the
            // machine.
            var start = p.Run("press E");
            Assert.Equal(995f, CashNow);
            // At the machine's front, facing the hoop; a ball comes into the hand.
            Assert.True(Vector3.Distance(new Vector3(-51.3f, 760f, 142.25f), Player.Local.transform.position) < 0.01f);
            // Yaw 0, to one decimal place: facing +z, toward the hoop.
            Assert.Equal(0f, Player.Local.transform.rotation.eulerAngles.y, 1);
            Assert.False(PlayerSingleton<PlayerMovement>.Instance.CanMove);
            Assert.Contains("sound: hp_beep x2", start);
            // The countdown shows 3, 2 and 1 a second apart, each with a beep, then hp_go. The
            // ball is in hand from the first second.
            Assert.Contains("\n3\n", Screen(p));
            Assert.Contains("sound: hp_beep", p.Run("wait 1"));
            Assert.True(BallInHand());
            Assert.Contains("\n2\n", Screen(p));
            Assert.Contains("sound: hp_beep", p.Run("wait 1"));
            Assert.Contains("\n1\n", Screen(p));
            Assert.Contains("sound: hp_go", p.Run("wait 1"));

            // The meter runs 0-1-0 every 1.11 s from the moment a ball is in hand: the first shot
            // then lands at 0.49, each next one after 0.82 s at 0.50. One more, after 0.48 s, goes long.
            var shots = p.Run("wait 0.02", "click");
            for (int i = 0; i < 8; i++) shots += p.Run("wait 0.82", "click");
            shots += p.Run("wait 0.48", "click", "wait 1.5");
            // Splitting on a marker gives one more piece than the number of times it occurs.
            Assert.Equal(10, shots.Split("sound: hp_toss").Length - 1);
            Assert.Equal(9, shots.Split("sound: hp_swish").Length - 1);
            Assert.Contains("SCORE 18", Screen(p));
            Assert.Equal(18, Display("Score"));

            // In the last ten seconds a basket counts 3 (the meter is back at 0.50 every 200 frames).
            p.Run("wait 42.65", "click", "wait 1");
            Assert.Contains("+3  HEAT!", Screen(p));
            // 8 s more runs out the clock and sounds the buzzer.
            var end = p.Run("wait 8");
            Assert.Contains("sound: hp_buzzer", end);
            var panel = Screen(p);
            // 21 is over the 20 needed to win, so the $5 comes back and cash is back to $1,000.
            Assert.Contains("FINAL SCORE\n21\n10 of 11 shots    10 tickets\n", panel);
            Assert.True(Display("High") >= 21);
            // The high-score line depends on earlier rounds: either a new high, or the stored one,
            // which the High display must match.
            Assert.Contains(panel.Contains("NEW HIGH SCORE!") ? "NEW HIGH SCORE!    You win $5" : "High score " + Display("High") + "    You win $5", panel);
            Assert.Equal(1000f, CashNow);
            Assert.Equal((21, 0), (Display("Score"), Display("Time")));

            // 4 s after the round the player is let go: moving and equipping work again and the
            // ball is gone.
            p.Run("wait 4");
            Assert.True(PlayerSingleton<PlayerMovement>.Instance.CanMove);
            Assert.True(PlayerSingleton<PlayerInventory>.Instance.EquippingEnabled);
            Assert.False(BallInHand());
        }

        [Fact]
        public void HoopHeatNeedsFiveDollarsAndXEndsTheRoundEarly()
        {
            var p = new Play();
            p.Run("load");
            Enter(p);
            // With $4 the machine only says what it costs and takes nothing.
            p.Run("cash 4");
            At(p, 3.3f, 0.5f);
            p.Run("press E");
            Assert.Contains("You need $5 to play.", Screen(p));
            Assert.Equal(4f, CashNow);

            // At exactly $5 the round takes all of it. 4 s later, the 3 s countdown plus 1, the
            // Time display reads 59.
            p.Run("cash 5", "press E", "wait 4");
            Assert.Equal((0f, 59), (CashNow, Display("Time")));
            // A basket still in the air when the round ends scores nothing.
            Assert.Contains("sound: hp_buzzer", p.Run("wait 0.13", "click", "press X"));
            p.Run("wait 1.5");
            var panel = Screen(p);
            Assert.Contains("FINAL SCORE\n0\n0 of 1 shots    1 tickets\n", panel);
            Assert.Contains("Score 20 or more to win cash", panel);
            Assert.Equal((0f, 0), (CashNow, Display("Score")));
            p.Run("wait 4");
            Assert.True(PlayerSingleton<PlayerMovement>.Instance.CanMove);
            Assert.True(PlayerSingleton<PlayerInventory>.Instance.EquippingEnabled);
        }
    }
}
