// Stand-in for the game server: runs it on its own, on the loopback port given (0 picks a free one),
// with each place's starting balance as an optional second argument.
using System;
using System.Threading;

namespace Stubs.GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new GameServer { Log = Console.WriteLine };
            if (args.Length > 1) server.StartBalance = long.Parse(args[1]);
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine($"Game server stand-in listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
