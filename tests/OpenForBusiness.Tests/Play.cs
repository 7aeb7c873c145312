using System;
using System.IO;
using Host;
using Xunit;

namespace OpenForBusiness.Tests
{
    // The mod keeps static state, so every test runs in this one collection, one at a time.
    [CollectionDefinition("mod", DisableParallelization = true)]
    public sealed class ModCollection { }

    /// <summary>A host game in a folder of its own, driven by typed commands.</summary>
    internal sealed class Play
    {
        public readonly Game Game;
        public readonly string Dir;

        public Play()
        {
            Dir = Path.Combine(Path.GetTempPath(), "ofb-tests", Guid.NewGuid().ToString("N"));
            Game = new Game(Dir);
        }

        /// <summary>Runs each line and returns all they printed.</summary>
        public string Run(params string[] lines)
        {
            var all = "";
            foreach (var l in lines) all += Game.Run(l);
            return all;
        }
    }
}
