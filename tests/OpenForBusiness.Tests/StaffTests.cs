/*
 * Checks the venue staff NPCs, the phone app that lists businesses, the map markers, saving inside
 * a room, and a full quit and reload. Staffers are read both from the NPC list and from the npcs
 * command, which prints each one's position, yaw, visibility and collider state. A staffer is
 * hidden at their building while the venue is closed and is shown behind the counter once the
 * player enters. Tests that change a setting restore it in a finally block, because every test in
 * the collection shares one running game.
 */
using System.Linq;
using FybCommon;
using S1API.Map;
using S1API.PhoneApp;
using UnityEngine;
using Xunit;
using Npc = S1API.Entities.NPC;

namespace OpenForBusiness.Tests
{
    [Collection("mod")]
    public sealed class StaffTests
    {
        // Walks in by the arcade's street door, as the README's session does.
        private static readonly string[] IntoArcade = { "tp -44.6 -3.9 135.5", "look -44.6 -2.7 137.1", "press E", "wait 1" };
        /// <summary>
        /// The put-away state of the arcade's staffer, matched again after leaving, with staff off,
        /// and after a quit and reload.
        /// </summary>
        private const string DexHome = "Dex Navarro (ofb_staff_dex) at (-44.6, -3.8, 143.1) yaw 0 hidden, collider off";

        [Fact]
        public void StaffComeOutBehindTheCounterTurnToABuyerAndArePutAwayOnLeaving()
        {
            var p = new Play();
            p.Run("load");
            Assert.Equal(new[] { "ofb_staff_bud", "ofb_staff_darlene", "ofb_staff_dex", "ofb_staff_earl", "ofb_staff_gino" },
                Npc.All.Select(n => n.Id).OrderBy(i => i));
            var dex = Npc.All.Single(n => n.Id == "ofb_staff_dex").Prefab;
            Assert.Equal(new Vector3(-44.8f, -3.9f, 134.6f), dex.SpawnPosition);
            Assert.Equal("Avatar/Hair/Spiky/Spiky", dex.Appearance.HairPath);
            Assert.Contains(dex.Appearance.AccessoryLayers, l => l.Path == "Avatar/Accessories/Head/Cap/Cap");
            // Closed: every staffer is put away at their building, hidden, without a collider.
            var npcs = p.Run("npcs");
            Assert.Contains(DexHome, npcs);
            Assert.Contains("Bud Hollis (ofb_staff_bud) at (-28.5, -3.8, 119.1) yaw 0 hidden, collider off", npcs);
            // No staffer is shown while every venue is closed.
            Assert.DoesNotContain("shown", npcs);

            p.Run(IntoArcade);
            // Behind the prize counter: Pocket (-48, 760, 141.5) + StaffSpot (0, 0.02, 6.5), facing 180.
            npcs = p.Run("npcs");
            Assert.Contains("Dex Navarro (ofb_staff_dex) at (-48.0, 760.0, 148.0) yaw 180 shown, collider on", npcs);
            Assert.Contains("Gino Bauer (ofb_staff_gino) at (-26.9, -3.8, 145.9) yaw 0 hidden, collider off", npcs);
            Assert.Contains("Dex: \"Tokens are on the machines, prizes at the counter.\"", p.Run("screen"));

            // A soda bought from off to one side: Dex turns to face the buyer.
            var buy = p.Run("tp -47 760.05 145.5", "look -48 761 146.5", "press E", "press Alpha2", "wait 0.1");
            Assert.Contains("menu: open ofb_counter", buy);
            // The buyer at (-47, 145.5) is offset (1, -2.5) from the staffer at (-48, 148).
            // atan2(1, -2.5) is about 158 degrees, so the staffer has turned from 180 to face
            // them.
            Assert.Contains("Dex Navarro (ofb_staff_dex) at (-48.0, 760.0, 148.0) yaw 158 shown, collider on", p.Run("npcs"));

            // Escape closes the counter menu before the walk to the exit.
            var leave = p.Run("press Escape", "tp -48 760.05 135.5", "look -48 761 134.6", "press E", "wait 1.5");
            Assert.Contains("hint: [E] Leave", leave);
            Assert.Contains(DexHome, p.Run("npcs"));
        }

        [Fact]
        public void WithStaffOffNobodyComesOutAndNobodyGreets()
        {
            var p = new Play();
            // The wait lets any greeting still on screen from an earlier test run out.
            p.Run("load", "wait 3");
            try
            {
                Assert.Contains("set OpenForBusiness.Staff = false", p.Run("set OpenForBusiness Staff false"));
                p.Run(IntoArcade);
                // The room still opens as a shelter with staff off; only the staffer stays away.
                Assert.Contains("shelters: ofb_arcade", p.Run("status"));
                var npcs = p.Run("npcs");
                Assert.Contains(DexHome, npcs);
                Assert.DoesNotContain("shown", npcs);
                Assert.DoesNotContain("Dex:", p.Run("screen"));
            }
            finally { p.Run("set OpenForBusiness Staff true"); }
        }

        [Fact]
        public void PhoneListsBusinessesAndBackRoomsAndRefreshesWhileOpen()
        {
            var p = new Play();
            var phone = p.Run("load", "phone", "phone close");
            // Carriage returns are dropped so that multi-line matches don't depend on line
            // endings.
            Assert.Contains("[Businesses]\nYOUR BUSINESSES\nYou don't own a business yet.", phone.Replace("\r", ""));
            Assert.Contains("Bud's Bar (back room) - for sale\n$8,000.  Launders $3,000 a day.  Ask inside Bud's Bar, Northtown.", phone.Replace("\r", ""));
            Assert.Contains("$35,000.  Launders $10,000 a day.  Through the door at the back of Handy Hank's Hardware.", phone);

            // One of the game's own businesses, and Bud's back room bought and $1,000 put through it.
            p.Run("bank 10000", "business Laundromat 2000", "tp -28.5 -3.9 126.7", "look -28.5 -2.7 125.07", "press E", "wait 1",
                "tp -34.5 880.05 125", "look -34.5 881 126.2", "press E", "press E", "wait 0.5",
                "tp -29 880.05 129.5", "look -29 881 130.5", "press E", "button Launder it", "press Escape");
            phone = p.Run("phone").Replace("\r", "");
            // One $2,000 business plus the $3,000 back room gives $5,000 a day, and the $1,000 put
            // through the back room leaves $2,000 of it free.
            Assert.Contains("Laundering $1,000 of $5,000 a day across your fronts.", phone);
            Assert.Contains("Laundromat\nLaunders $2,000 a day.  Going through: $0.  Free: $2,000", phone);
            Assert.Contains("Bud's Bar (back room)\nLaunders $3,000 a day.  Going through: $1,000.  Free: $2,000.  Next clean in 24h 00m.", phone);
            Assert.Contains("Sauerkraut Supreme (kitchen) - for sale", phone);

            // Still open: an hour on, it redraws itself.
            var app = PhoneApp.All.Single();
            p.Run("clock 60", "wait 1.2");
            // The countdown can only read 23h 00m if the open app redrew itself after the clock
            // moved. The true argument also searches inactive Text components.
            Assert.Contains(app.Container.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text.Contains("Next clean in 23h 00m."));
            p.Run("phone close");
        }

        [Fact]
        public void MarkersForTheStreetVenuesOnlyNoneWithShowOnMapOffAndGoneOnQuit()
        {
            var p = new Play();
            p.Run("load");
            var map = p.Run("map");
            // There are six doors but five markers, because the stockroom door inside the hardware
            // shop gets none.
            Assert.Equal(5, MapPOI.All.Count);
            Assert.Contains("marker: Hyland Arcade at (-44.6, -3.9, 137.1)", map);
            Assert.Contains("marker: Bud's Bar at (-28.5, -3.9, 125.1)", map);
            Assert.DoesNotContain("Hank", map);
            p.Run("quit");
            // Quit removes every marker, so the next load starts from none.
            Assert.Empty(MapPOI.All);
            try
            {
                p.Run("set OpenForBusiness ShowOnMap false");
                Assert.Contains("no markers", p.Run("load", "map"));
            }
            finally { p.Run("set OpenForBusiness ShowOnMap true"); }
        }

        [Fact]
        public void SavingInsideARoomPutsThePlayerOutsideItsDoorFacingOut()
        {
            var p = new Play();
            p.Run("load");
            p.Run(IntoArcade);
            var dev = p.Run("dev on", "press LeftControl LeftShift F9");
            // Inside an open room, the same dev keys report where a save would place the player,
            // without moving them.
            Assert.Contains("dev: a save right now would put you at (-44.6, -3.8, 135.5); outside Hyland Arcade's door: True.", dev);
            var save = p.Run("save");
            Assert.Contains("player at (-44.6, -3.8, 135.5) yaw 180", save);
            p.Run("quit");
            // After a quit and reload, the saved outside position and facing still hold.
            Assert.Contains("position (-44.6, -3.8, 135.5) yaw 180", p.Run("load", "status"));
        }

        [Fact]
        public void QuitTearsEverythingDownAndTheNextLoadPlacesItAfresh()
        {
            var p = new Play();
            p.Run("load");
            p.Run(IntoArcade);
            Assert.Contains("menu: open ofb_counter", p.Run("tp -47 760.05 145.5", "look -48 761 146.5", "press E"));
            var quit = p.Run("quit");
            Assert.Contains("menu: closed ofb_counter", quit);
            // Quit must close open menus, remove shelters and staff NPCs, and destroy every room
            // and front object, inactive ones included.
            Assert.Empty(FortifyApi.OpenMenus);
            Assert.Empty(FortifyApi.SheltersAt(new Vector3(-48f, 761f, 141.5f)));
            Assert.Empty(Npc.All);
            Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(true), g => g.name == "ofb_arcade" || g.name.StartsWith("ofb_front_"));

            var load = p.Run("load");
            Assert.Contains("Hyland Arcade door at (-44.6, -3.9, 137.1)", load);
            // Load recreates six front objects, one per door, five markers and five staffers, all
            // hidden with colliders off.
            Assert.Equal(6, Object.FindObjectsOfType<GameObject>(true).Count(g => g.name.StartsWith("ofb_front_")));
            Assert.Equal(5, MapPOI.All.Count);
            var npcs = p.Run("npcs");
            Assert.Contains(DexHome, npcs);
            Assert.Equal(5, npcs.Split('\n').Count(l => l.Contains("hidden, collider off")));
        }
    }
}
