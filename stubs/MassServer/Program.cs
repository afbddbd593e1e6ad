// Stand-in tracking server's console program: MassServer SITE.json [PORT]. It listens on
// 127.0.0.1 only, and every [NAME, PAYLOAD] line typed on its standard input goes to every client.
using System;
using System.IO;
using System.Threading;

namespace MassServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: MassServer SITE.json [PORT]");
                return;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 3000;
            var server = new TrackingServer(File.ReadAllText(args[0]), port);
            server.Start();
            Console.WriteLine("listening on ws://127.0.0.1:" + port + "/");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    server.Push(line);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
