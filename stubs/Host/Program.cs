// The host's start: boots the mod, then reads one command a line from standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var game = new Game(args.Length > 0 ? args[0] : null);
            Console.Write(game.Boot);
            string line;
            while (!game.Exited && (line = Console.ReadLine()) != null)
                Console.Write(game.Run(line));
        }
    }
}
