// A plain stand-in for the game's server: runs it on its own (dotnet run --project stubs/GameServer -- --port N [--data DIR]).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 6004;
            string data = "server-data";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            var server = new Server(data, port);
            server.Start();
            Console.WriteLine("Game server on 127.0.0.1:" + server.Port + ", assets at " + server.AssetsUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
