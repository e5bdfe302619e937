/*
 * Chooses how the service process runs from its arguments: with none it hands an IcsService to the
 * Windows service controller, otherwise it runs the console start path under a debugger, plainly,
 * or as a timed liveness check.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Galsarix.Ics.Client.Service
{
    static class Program
    {
        static void Main(string[] args)
        {
            var service = new IcsService();                
            if (args.Length > 0) 
            {
                // Flags are tested in this order, so when several are passed /d wins over /i, and
                // /i wins over /self-check.
                if (args.Contains("/d"))
                {
                    System.Diagnostics.Debugger.Launch();
                    new IcsService().DoStartConsoleApp();
                }
                else if (args.Contains("/i"))
                {
                    new IcsService().DoStartConsoleApp();
                }
                else if(args.Contains("/self-check"))
                {
                    // The check passes only if the worker thread is still alive after the
                    // 15-second wait, and the thread is then aborted; a thread that has already
                    // exited makes Main throw.
                    Thread t = new Thread(() => new IcsService().DoStartConsoleApp());
                    t.Start();
                    Thread.Sleep(15000);
                    if (t.IsAlive)
                        t.Abort();
                    else
                        throw new Exception("Thread died");
                }
                else
                {
                    System.Console.WriteLine("No valid console arguments provided, and not running as a service.");
                    System.Console.WriteLine("/d will start the service in console mode and launch a debugger");
                    System.Console.WriteLine("/i will start the service in console debug mode without launching a debugger.");
                    System.Console.WriteLine("/self-check will do a self-check for 15 seconds.");
                    throw new Exception();
                }
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
