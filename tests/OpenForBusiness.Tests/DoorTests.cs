/*
 * Drives the mod through console commands on a Play session and checks venue doors end to end: the
 * hint shown when looking at a door, the venue name shown during the fade, and where the player
 * lands and faces. It also checks which room objects are built nearby and when the room is torn
 * down again. Each test builds a fresh Play, runs "load", and reads results from the text that Run
 * returns or from the live scene. Forget clears a once-per-process flag through reflection, so
 * for-sale assertions don't depend on which test ran first. The "mod" collection runs these tests
 * one after another against shared state.
 */
using System.Collections.Generic;
using System.Reflection;
using Host;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;

namespace OpenForBusiness.Tests
{
    [Collection("mod")]
    public sealed class DoorTests
    {
        // The "for sale" line is said once a process per venue: forget it, so this test hears it.
        private static void Forget(string key) =>
            ((HashSet<string>)Game.Mod.GetType().Assembly.GetType("OpenForBusinessMod.Doors")
                .GetField("ToldForSale", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(key);

        /// <summary>
        /// Asserts the local player is within 0.05 units of (x, y, z) and that the yaw matches to
        /// whole degrees, because precision 0 rounds both values. eulerAngles.y lies in 0..360, so
        /// an expected yaw must be given in that range, for example 270 and not -90.
        /// </summary>
        private static void At(float x, float y, float z, float yaw)
        {
            var t = Player.Local.transform;
            Assert.True(Vector3.Distance(t.position, new Vector3(x, y, z)) < 0.05f, "player at " + t.position);
            Assert.Equal(yaw, t.rotation.eulerAngles.y, 0);
        }

        /// <summary>
        /// True when the fortify API reports at least one shelter covering the player's position,
        /// which these tests treat as a sign that a venue room is live around them.
        /// </summary>
        private static bool Shelter() => FybCommon.FortifyApi.SheltersAt(Player.Local.transform.position).Count > 0;

        [Fact]
        public void GoingInFadesBuildsTheRoomPutsYouInsideAndSaysWhatTheBackRoomCosts()
        {
            var p = new Play();
            // Staff is set on explicitly, so a setting left by another test can't silence the
            // greeting checked at the end.
            p.Run("set OpenForBusiness Staff true", "load");
            // Cleared after load, so the for-sale line below is said on this first entry even if
            // an earlier test already entered the venue.
            Forget("pizza");
            Assert.Contains("hint: [E] Go into Sauerkraut Supreme", p.Run("tp -34.4 -3.9 145.85", "look -32.9 -2.7 145.85"));
            // A 0.25 s wait catches the screen mid-fade while the venue name is shown; the further
            // second lets the move finish before the position check.
            p.Run("press E", "wait 0.25");
            Assert.Contains("Sauerkraut Supreme", p.Run("screen"));
            p.Run("wait 1");
            // The room is built far above the town, at y about 800, so being at that height shows
            // the player was moved inside.
            At(-28f, 800.05f, 140.8f, 0f);
            Assert.True(Shelter());
            var near = p.Run("near 20");
            // Exact coordinates pin the room's root, one cube and the exit door; bare names only
            // require that the fitting exists somewhere within 20 units.
            foreach (var part in new[] { "ofb_pizza at (-28.0, 800.0, 145.3)", "Cube at (-35.2, 801.8, 148.3)", "OFB_FloorRed at",
                         "OFB_DoorExit at (-28.0, 800.0, 139.4)", "OFB_CounterPizza at", "OFB_Lamp at", "Light at", "BackDoor at", "OFB_KitchenLine at" })
                Assert.Contains(part, near);
            Assert.Contains("The kitchen out back is for sale: $", p.Run("screen"));
            // Out and in again: now Gino has his say.
            p.Run("look -28 801 139.7", "press E", "wait 1.2", "look -32.9 -2.7 145.85", "press E", "wait 1.2");
            Assert.Contains("Gino: \"Welcome to Sauerkraut Supreme.", p.Run("screen"));
        }

        [Fact]
        public void HanksDoorLooksRoundTheStockroomForSaleAndOnceBoughtLeadsIntoYours()
        {
            var p = new Play();
            // The cash lets the purchase at the sale sign go through.
            p.Run("load", "cash 1000000");
            Forget("hank");
            Assert.Contains("hint: [E] Look round the stockroom (for sale)", p.Run("tp 107.2 0.1 22.5", "look 108.7 1.3 22.5"));
            p.Run("press E", "wait 0.25");
            Assert.Contains("Hank's Stockroom", p.Run("screen"));
            p.Run("wait 1");
            At(116f, 760.05f, 19f, 0f);
            Assert.Contains("This stockroom is for sale: $", p.Run("screen"));
            var near = p.Run("near 15");
            foreach (var part in new[] { "ofb_hank at (116.0, 760.0, 25.5)", "OFB_DoorExit at (116.0, 760.0, 17.6)", "OFB_PalletRack at",
                         "OFB_SaleSign at (118.6, 760.0, 20.1)", "OFB_LaunderDesk at", "OFB_StockShelf at", "OFB_Lamp at", "Light at" })
                Assert.Contains(part, near);
            // Standing by the sale sign, two E presses are needed before the purchase line
            // appears.
            Assert.Contains("bought Hank's Stockroom's stockroom", p.Run("tp 118.3 760.1 18.5", "look 118.3 761 19.4", "press E", "press E"));
            Assert.Contains("hint: [E] Back to the shop", p.Run("tp 116 760.1 19", "look 116 761 17.9"));
            p.Run("press E", "wait 0.25");
            Assert.Contains("Handy Hank's Hardware", p.Run("screen"));
            p.Run("wait 1");
            // Leaving puts the player 1.6 units out from the stockroom door, which stands at x
            // 108.7 and faces (-1, 0), so 108.7 - 1.6 = 107.1. The player faces 270, away from the
            // door.
            At(107.1f, 0.2f, 22.5f, 270f);
            // Once bought, the same street-side door offers the player's own stockroom instead of
            // a viewing.
            Assert.Contains("hint: [E] Go into your stockroom", p.Run("look 108.7 1.3 22.5"));
        }

        [Fact]
        public void InAVehicleOnASkateboardOrWantedTheDoorSaysWhyAndStaysShut()
        {
            var p = new Play();
            p.Run("load", "tp -28.5 -3.9 126.6", "look -28.5 -2.7 125.07");
            foreach (var (state, why) in new[] { ("vehicle", "get out of the vehicle first"), ("skate", "get off the skateboard first"),
                         ("wanted", "not with the cops on your tail") })
            {
                // Each blocked state swaps the door hint for its reason. Pressing E must then
                // leave the player where they stood and build no room.
                Assert.Contains("hint: Bud's Bar: " + why, p.Run("player " + state));
                p.Run("press E", "wait 1.2");
                At(-28.5f, -3.9f, 126.6f, 180f);
                Assert.Null(GameObject.Find("ofb_bar"));
            }
            // Clearing the state brings back the normal entry hint.
            Assert.Contains("hint: [E] Go into Bud's Bar", p.Run("player free"));
        }

        [Fact]
        public void LeavingByTheDoorPutsYouOutsideFacingOutAndPullsTheRoomDown()
        {
            var p = new Play();
            p.Run("load", "tp -28.5 -3.9 126.6", "look -28.5 -2.7 125.07", "press E", "wait 1.2");
            Assert.NotNull(GameObject.Find("ofb_bar"));
            Assert.Contains("hint: [E] Leave", p.Run("look -29 881 115.4"));
            p.Run("press E", "wait 0.25");
            Assert.Contains("Northtown", p.Run("screen"));
            p.Run("wait 1");
            // Back outside, 1.6 units beyond the bar door at z 125.1, which faces (0, 1), so z is
            // about 126.7. Yaw 0 points along +z, away from the door.
            At(-28.5f, -3.8f, 126.67f, 0f);
            Assert.Null(GameObject.Find("ofb_bar"));
            Assert.False(Shelter());
            // Standing where the room stood, status reports no shelters, so the room was removed
            // and not just hidden.
            Assert.Contains("shelters: none", p.Run("tp -29 880.1 116.5", "status"));
        }

        [Fact]
        public void WalkingOutOfARoomWithoutTheDoorClosesItAfterTwoSeconds()
        {
            var p = new Play();
            p.Run("load", "tp -34.4 -3.9 145.85", "look -32.9 -2.7 145.85", "press E", "wait 1.2");
            // After 1.5 s outside nothing has happened yet; the next second passes the two-second
            // mark and the room is closed.
            Assert.DoesNotContain("without the door", p.Run("tp 0 0.1 0", "wait 1.5"));
            Assert.NotNull(GameObject.Find("ofb_pizza"));
            Assert.Contains("you left Sauerkraut Supreme without the door; closing it up.", p.Run("wait 1"));
            Assert.Null(GameObject.Find("ofb_pizza"));
            // The player stays where they walked to and is not moved back to the door.
            At(0f, 0.1f, 0f, 0f);
        }

        [Fact]
        public void StandingWhereAClosedVenuesInsideGoesPutsYouBackOutsideItsDoor()
        {
            var p = new Play();
            p.Run("load");
            // Teleporting into a closed venue's interior position triggers the return to the
            // street, at the same spot the exit door uses.
            Assert.Contains("you were up where Hank's Stockroom's inside goes while it was closed; putting you back outside.", p.Run("tp 116 760.1 25.5"));
            At(107.1f, 0.2f, 22.5f, 270f);
        }

        [Fact]
        public void DevKeysStepToTheNextDoorTakeYouOutAndDropYouIntoAClosedVenue()
        {
            var p = new Play();
            p.Run("load");
            // The dev keys do nothing until dev mode is turned on.
            Assert.DoesNotContain("dev: at", p.Run("press LeftControl F9"));
            p.Run("dev on");
            // Step on to the arcade (the count lives for the whole process).
            for (int i = 0; i < 6 && !p.Run("press LeftControl F9").Contains("dev: at Hyland Arcade's door."); i++) { }
            At(-44.6f, -3.8f, 135.1f, 0f);
            Assert.Contains("hint: [E] Go into Hyland Arcade", p.Run("screen"));
            // The counter menu is opened, so the dev exit below can be shown to close it.
            p.Run("press E", "wait 1.2", "tp -48 760.1 146.5", "look -48 761 148.5");
            Assert.Contains("menu: open ofb_counter", p.Run("press E"));
            var outLog = p.Run("press LeftControl F9", "wait 1.2");
            Assert.Contains("menu: closed ofb_counter", outLog);
            // The dev exit lands 1.6 units beyond the arcade door at z 137.1, which faces (0, -1),
            // so z is 135.5. The player faces 180, away from the door.
            At(-44.6f, -3.8f, 135.5f, 180f);
            Assert.Null(GameObject.Find("ofb_arcade"));
            for (int i = 0; i < 6 && !p.Run("press LeftControl F9").Contains("dev: at Hank's Stockroom's door."); i++) { }
            // Stepping to a door stands the player 2 units out from it (108.7 - 2 = 106.7), facing
            // 90, toward the door.
            At(106.7f, 0.2f, 22.5f, 90f);
            // The drop sets off the closed-venue return at once, so both lines appear in the same
            // log.
            var drop = p.Run("press LeftControl LeftShift F9");
            Assert.Contains("dev: dropped you where Hank's Stockroom's inside goes", drop);
            Assert.Contains("you were up where Hank's Stockroom's inside goes while it was closed", drop);
            At(107.1f, 0.2f, 22.5f, 270f);
        }

        [Fact]
        public void LoadHangsTheOpenSignsLightsSaleSignsAndHanksStockSign()
        {
            var p = new Play();
            p.Run("load");
            var near = p.Run("tp -32.9 -3.9 145.85", "near 3");
            foreach (var s in new[] { "OFB_OpenSign at (-32.9, -2.2, 147.4)", "OpenLight at (-33.5, -2.1, 147.4)", "SaleSign_pizza at (-33.4, -3.9, 144.2)" })
                Assert.Contains(s, near);
            near = p.Run("tp 108.7 0.1 22.5", "near 3");
            // The stockroom door gets a stock sign and a cube, but no open sign like the street
            // venues have.
            Assert.Contains("OFB_StockSign at (108.7, 2.4, 22.5)", near);
            Assert.Contains("Cube at (108.7, 1.2, 22.5)", near);
            Assert.DoesNotContain("OFB_OpenSign", near);
        }
    }
}
