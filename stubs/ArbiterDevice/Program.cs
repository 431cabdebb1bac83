// Runs the stand-in Arbiter device on 127.0.0.1 (HTTP port 80, FTP port 21) until Ctrl+C:
//   dotnet run --project stubs/ArbiterDevice -- <folder> <user> <password> [version]
using System;
using System.Net;
using System.Threading;

namespace ArbiterDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ArbiterDevice <folder> <user> <password> [version]");
                return;
            }
            Device device = new Device(args[0], args[1], args[2], IPAddress.Loopback, args.Length > 3 ? args[3] : "1.0.0");
            device.Start();
            Console.WriteLine("Arbiter stand-in on 127.0.0.1: HTTP port 80, FTP port 21 (login " + args[1] + "). Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
