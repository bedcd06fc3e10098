// Stand-in for the game's PHP web server: command-line host, port from args[0] or the fifth line of GameInfo.txt.
using System;
using System.IO;
using System.Threading;

namespace Zalritor.Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0])
                : new Uri(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "GameInfo.txt"))[4].Trim()).Port;
            port = new GameServer().Start(port);
            Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
