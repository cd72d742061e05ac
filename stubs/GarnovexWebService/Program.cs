// Starts the stand-in for the platform's gRPC web service: GarnovexWebService.exe [host:port].
using System;
using System.IO;
using System.Threading;

namespace GarnovexWebService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "127.0.0.1:23200";
            var separator = address.LastIndexOf(':');
            var folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var service = new PlatformWebService(folder, Console.Out);
            var port = service.Start(address.Substring(0, separator), int.Parse(address.Substring(separator + 1)));
            Console.WriteLine($"GarnovexWebService stand-in listening on {address.Substring(0, separator)}:{port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
