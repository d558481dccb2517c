// Starts the stand-in server of Server.cs: PlatformServer.exe [port] [data folder].
using System;
using System.Threading;

namespace PlatformServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string dataDir = args.Length > 1 ? args[1] : "PlatformData";
            using (Server server = new Server(dataDir, port))
            {
                server.Start();
                Console.WriteLine("Stand-in platform server on " + server.BaseUrl + ", data in " + server.DataDir);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
