// Stands in for MelonLoader's logger: a small working replacement of MelonLoader, written from
// the mod's calls. Lines go to the host through Output (or the console when nobody listens).
using System;

namespace MelonLoader
{
    public static class MelonLogger
    {
        // host: every logged line, as "[NAME] text", "[NAME] [WARNING] text" or "[NAME] [ERROR] text".
        public static event Action<string> Output;

        private static void Write(string line)
        {
            var output = Output;
            if (output != null) output(line);
            else Console.WriteLine(line);
        }

        public class Instance
        {
            private readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string txt) => Write("[" + _name + "] " + txt);
            public void Warning(string txt) => Write("[" + _name + "] [WARNING] " + txt);
            public void Error(string txt) => Write("[" + _name + "] [ERROR] " + txt);
        }
    }
}
