/*
 * Boots the game with the mod and checks the boot log for a clean start. After load, each of the
 * six doors must report its expected position and facing, and quit must return to the menu with no
 * warnings.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace OpenForBusiness.Tests
{
    [Collection("mod")]
    public sealed class StartTests
    {
        [Fact]
        public void LoadPlacesEveryDoorAtTheTownsRealDoorAndQuitUnloads()
        {
            var p = new Play();
            Assert.Contains("Open For Business loaded", p.Game.Boot);
            Assert.DoesNotContain("couldn't start", p.Game.Boot);
            var log = p.Run("load", "wait 1");
            // Facing is a horizontal (x, z) unit vector pointing out from the door; players are
            // placed outside along it.
            foreach (var door in new[] { "Hyland Arcade door at (-44.6, -3.9, 137.1) facing (0.00, -1.00)",
                         "Sauerkraut Supreme door at (-32.9, -3.9, 145.9) facing (-1.00, 0.00)",
                         "Slop Shop door at (-6.0, 0.0, 35.3) facing (0.00, -1.00)",
                         "The Piss Hut door at (-45.0, 0.1, 49.0) facing (0.00, 1.00)",
                         "Bud's Bar door at (-28.5, -3.9, 125.1) facing (0.00, 1.00)",
                         "Hank's Stockroom door at (108.7, 0.1, 22.5) facing (-1.00, 0.00)" })
                Assert.Contains(door, log);
            Assert.DoesNotContain("usual spot", log);
            var quit = p.Run("quit");
            // Any warning logged while tearing down fails the test.
            Assert.DoesNotContain("WARNING", quit);
            Assert.Contains("back at the menu", quit);
        }
    }
}
