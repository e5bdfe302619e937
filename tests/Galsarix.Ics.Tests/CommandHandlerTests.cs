using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Core.Server;
using Galsarix.Ics.Client.Service;
using ICSharpCode.SharpZipLib.Zip;
using IcsServer;
using Unity;
using Xunit;
using SC = Galsarix.Ics.ServiceContracts;

/// <summary>
/// The command handlers as the service runs them, against the ICS server stand-in. The keep-alive asks once, so each
/// later command (a GetDriveInformation marker) can only come as the answer to the handler's finishing call.
/// </summary>
public class CommandHandlerTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "CommandHandlerTests-" + Guid.NewGuid().ToString("N"));
    private readonly SessionService _server;
    private readonly ServiceHost _host;
    private readonly string _address;
    private readonly Client _client;
    private IcsService _service;

    public CommandHandlerTests()
    {
        _server = new SessionService(Path.Combine(_folder, "commands"), Path.Combine(_folder, "output"), "demo", "secret")
        {
            KeepAliveInterval = TimeSpan.FromHours(1),
            KeepAliveIntervalWhenActive = TimeSpan.FromHours(1),
            IncreaseIntervalWhenInactive = TimeSpan.FromHours(1),
        };
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/SessionService";
        listener.Stop();
        _host = _server.Open(_address);
        _client = new Client(new Configuration { Username = "demo", Password = "secret" }, () => new SessionServiceClient(SessionService.CreateBinding(), new EndpointAddress(_address)));
        _client.ClientInformation.CurrentKeepAliveInterval = TimeSpan.FromHours(1);
    }

    public void Dispose()
    {
        _service?.Stop();
        _host.Abort();
        Directory.Delete(_folder, true);
    }

    private void Run(params SC.ClientCommand[] commands)
    {
        for (var i = 0; i < commands.Length; i++)
        {
            using (var stream = File.Create(Path.Combine(_server.CommandsFolder, i + ".xml")))
            {
                new DataContractSerializer(commands[i].GetType()).WriteObject(stream, commands[i]);
            }
        }

        _service = new IcsService();
        _service.Start(_client);
    }

    private string[] Posted(string operation) =>
        Directory.GetFiles(_server.OutputFolder, "*-" + operation + ".xml").OrderBy(f => f).Select(File.ReadAllText).ToArray();

    private static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(50);
        }
    }

    private void RunAndWaitForTheMarker(SC.ClientCommand command)
    {
        Run(command, new SC.GetDriveInformationCommand());
        WaitFor(() => Posted("PostDriveInformation").Any());
    }

    [Theory]
    [InlineData("ExecuteProcess", "ran")]
    [InlineData("DownloadFile", "from url")]
    [InlineData("DownloadBatchFile", "old+new")]
    [InlineData("DownloadBatchFileOverwrite", "new")]
    public void CommandsWriteTheirFileAndFinish(string command, string expected)
    {
        var target = Path.Combine(_folder, "target.txt");
        File.WriteAllText(target, "old+");
        File.WriteAllText(Path.Combine(_server.CommandsFolder, "DownloadFile.9"), "new");
        File.WriteAllText(Path.Combine(_folder, "source.txt"), "from url");

        RunAndWaitForTheMarker(
            command == "ExecuteProcess" ? new SC.ExecuteProcessCommand("/bin/sh", "-c \"printf ran > target.txt\"", _folder, null)
            : command == "DownloadFile" ? new SC.DownloadFileCommand { FromUrl = new Uri(Path.Combine(_folder, "source.txt")).AbsoluteUri, ToPath = target }
            : (SC.ClientCommand)new SC.DownloadBatchFileCommand { BatchFileId = 9, ToPath = target, Overwrite = command.EndsWith("Overwrite") });

        Assert.Equal(expected, File.ReadAllText(target));
    }

    [Theory]
    [InlineData("ExecuteBatchScript", "Failed to execute batch script")]
    [InlineData("DetectServices", "Failed to detect services")]
    [InlineData("ManageService", "Failed to manage service cron")]
    public void CommandsTheHostCannotRunReportTheFailureAndFinish(string command, string expected)
    {
        RunAndWaitForTheMarker(
            command == "ExecuteBatchScript" ? new SC.ExecuteBatchScriptCommand("echo x")
            : command == "DetectServices" ? new SC.DetectServicesCommand()
            : (SC.ClientCommand)new SC.ManageServiceCommand { ServiceName = "cron", Status = "Running" });

        Assert.Contains(Posted("ReportException"), r => r.Contains(expected));
        Assert.Empty(Posted("PostServiceInformation"));
    }

    [Fact]
    public void DisableServiceFinishesAndStopsTheService()
    {
        Run(new SC.DisableServiceCommand(), new SC.GetDriveInformationCommand());

        // Stopping disposes the client, which drops its proxy; the command the finishing call returned is not run.
        WaitFor(() => _client.Service?.State == CommunicationState.Closed);
        Assert.Empty(Posted("PostDriveInformation"));
    }

    [Fact]
    public void UpgradeServiceUnpacksTheUpdateAndStartsItsUpgrader()
    {
        var update = Directory.CreateDirectory(Path.Combine(_folder, "update")).FullName;
        var marker = Path.Combine(_folder, "upgraded");
        var name = "Galsarix.Ics.Client.Upgrader.Net40.exe";
        var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Upgrader"), AssemblyBuilderAccess.Save, update);
        var type = assembly.DefineDynamicModule("Upgrader", name).DefineType("Upgrader");
        var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
        var il = main.GetILGenerator();
        il.Emit(OpCodes.Ldstr, marker);
        il.Emit(OpCodes.Call, typeof(File).GetMethod("Create", new[] { typeof(string) }));
        il.Emit(OpCodes.Callvirt, typeof(Stream).GetMethod("Close"));
        il.Emit(OpCodes.Ret);
        type.CreateType();
        assembly.SetEntryPoint(main);
        assembly.Save(name);
        var zip = Path.Combine(_folder, "update-" + Guid.NewGuid().ToString("N") + ".zip");
        new FastZip().CreateZip(zip, update, false, null);

        try
        {
            Run(new SC.UpgradeServiceCommand { Uri = new Uri(zip) });

            WaitFor(() => File.Exists(marker));
        }
        finally
        {
            File.Delete(Path.Combine(Path.GetTempPath(), Path.GetFileName(zip)));
            Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upgrading"), true);
        }
    }

    private class ScheduleIds : List<long?>, IErrorHandling
    {
        public void Report(Exception exception, string message, long? scheduleId = null) => Add(scheduleId);
    }

    [Fact]
    public void AFailingHandlerIsReportedWithItsScheduleId()
    {
        Run();
        var reported = new ScheduleIds();

        _service.Container.Resolve<ICommandProcessor>().ProcessCommand(new SC.ExecuteProcessCommand { ExecutablePath = "/nonexistent/program", ScheduleId = 6 }, reported);

        Assert.Equal(new long?[] { 6 }, reported);
    }
}
