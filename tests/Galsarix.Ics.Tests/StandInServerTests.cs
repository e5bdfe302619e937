using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Core.Server;
using Galsarix.Ics.Client.Service;
using IcsServer;
using Xunit;

/// <summary>
/// The ICS server stand-in hosted in this process (commands and output under a folder of the test's own) and the
/// services that a test starts against it, as Program starts them.
/// </summary>
public abstract class StandInServerTests : IDisposable
{
    protected readonly string _folder;
    protected readonly SessionService _server;
    private readonly ServiceHost _host;
    private readonly string _address;
    private readonly List<IcsService> _services = new List<IcsService>();

    // The parallel tests hold pool threads in calls that wait on other pool threads; Mono adds threads slowly, which
    // stalled a keep-alive here for seconds. Threads are made on demand up to this number.
    static StandInServerTests() => ThreadPool.SetMinThreads(64, 64);

    protected StandInServerTests(TimeSpan keepAliveInterval, TimeSpan whenActive)
    {
        _folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
        _server = new SessionService(Path.Combine(_folder, "commands"), Path.Combine(_folder, "output"), "demo", "secret")
        {
            KeepAliveInterval = keepAliveInterval,
            KeepAliveIntervalWhenActive = whenActive,
            IncreaseIntervalWhenInactive = whenActive,
        };
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/SessionService";
        listener.Stop();
        _host = _server.Open(_address);
    }

    public void Dispose()
    {
        // Mono's WCF can throw when the proxy is aborted while a keep-alive opens it (Client.Dispose takes no lock);
        // the container's Dispose hands that on inside an AggregateException.
        _services.ForEach(s => { try { s.Stop(); } catch (Exception e) when (e is InvalidOperationException || e is AggregateException) { } });
        _host.Abort();
        Directory.Delete(_folder, true);
    }

    protected Client NewClient(string password = "secret") => new Client(
        new Configuration { Username = "demo", Password = password },
        () => new SessionServiceClient(SessionService.CreateBinding(), new EndpointAddress(_address)));

    protected IcsService Start(Client client)
    {
        var service = new IcsService();
        _services.Add(service);
        service.Start(client);
        return service;
    }

    /// <summary>Puts a command, or a file that the stand-in serves, in its commands folder.</summary>
    protected void Queue(object command, string name = "command")
    {
        var file = Path.Combine(_server.CommandsFolder, name + ".xml");
        using (var stream = File.Create(file + ".tmp"))
        {
            new DataContractSerializer(command.GetType()).WriteObject(stream, command);
        }

        File.Move(file + ".tmp", file);
    }

    protected string[] Posted(string operation) =>
        Directory.GetFiles(_server.OutputFolder, "*-" + operation + ".xml").OrderBy(f => f).Select(File.ReadAllText).ToArray();

    protected static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(50);
        }
    }
}
