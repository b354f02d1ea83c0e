// Stand-in for the game's backend: runs the Server on http://127.0.0.1:<port>/ until killed.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        // Port: the first argument, else GAME_SERVER_PORT, else 5123. Store: GAME_SERVER_STORE, else <temp>/coinpusher-server.
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            string store = Environment.GetEnvironmentVariable("GAME_SERVER_STORE");
            var server = new Server();
            server.Start(string.IsNullOrEmpty(port) ? 5123 : int.Parse(port), string.IsNullOrEmpty(store) ? Path.Combine(Path.GetTempPath(), "coinpusher-server") : store);
            Console.WriteLine("Game backend stand-in on http://127.0.0.1:" + server.Port + "/, store " + server.StoreDir);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
