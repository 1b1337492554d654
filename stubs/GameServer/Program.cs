// Part of the stand-in for the game's login server, forward server and file host: the console
// program. Settings are key=value arguments (see Server). It runs until "quit" on standard input or
// until killed; a closed standard input keeps it running.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Server server = new Server(args);
            server.Start();
            Console.WriteLine("login 127.0.0.1:" + server.LoginPort + " forward 127.0.0.1:" + server.ForwardPort
                + " http 127.0.0.1:" + server.HttpPort);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    server.Stop();
                    return;
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
