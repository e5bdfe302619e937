// A stand-in for the ICS server (not the real server): a console program that hosts SessionService at the address
// on its command line, with the account and keep-alive timing of its app.config.
using System;
using System.Configuration;
using System.Threading;

namespace IcsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 3)
            {
                Console.WriteLine("Usage: IcsServer.exe <address> [commands folder] [output folder]");
                Console.WriteLine("  e.g. IcsServer.exe http://127.0.0.1:18080/SessionService commands output");
                return 1;
            }

            var settings = ConfigurationManager.AppSettings;
            var service = new SessionService(args.Length > 1 ? args[1] : "commands", args.Length > 2 ? args[2] : "output", settings["Username"], settings["Password"])
            {
                KeepAliveInterval = TimeSpan.Parse(settings["KeepAliveInterval"]),
                KeepAliveIntervalWhenActive = TimeSpan.Parse(settings["KeepAliveIntervalWhenActive"]),
                IncreaseIntervalWhenInactive = TimeSpan.Parse(settings["IncreaseIntervalWhenInactive"]),
            };

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (service.Open(args[0]))
            {
                Console.WriteLine("ICS server stand-in on " + args[0] + ", commands from " + service.CommandsFolder + ", output to " + service.OutputFolder);
                stop.WaitOne();
            }

            return 0;
        }
    }
}
