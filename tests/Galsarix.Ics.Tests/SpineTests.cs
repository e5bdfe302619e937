using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Service;
using Unity;
using Xunit;
using SC = Galsarix.Ics.ServiceContracts;

/// <summary>The service as Program starts it (IcsService, Client, keep-alive, command processor) against the ICS server stand-in.</summary>
[Collection(nameof(IcsService))]
public class SpineTests : StandInServerTests
{
    public SpineTests()
        : base(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(100))
    {
    }

    [Theory]
    [InlineData("GetDriveInformation", "PostDriveInformation", "<Letter>")]
    [InlineData("GetDirectoryListing", "PostFolderInformation", "<Name>a.txt</Name>")]
    [InlineData("GetDirectoryInformation", "PostFileInformation", "<Data>aGVsbG8=</Data>")]
    public void FileManagerCommandsPostTheirResults(string command, string operation, string expected)
    {
        var data = Directory.CreateDirectory(Path.Combine(_folder, "data")).FullName;
        File.WriteAllText(Path.Combine(data, "a.txt"), "hello");
        Queue(command == "GetDriveInformation" ? new SC.GetDriveInformationCommand()
            : command == "GetDirectoryListing" ? new SC.GetDirectoryListingCommand { Path = data, MaxRecursiveLevels = 1, MaxFolders = 10, MaxFiles = 10 }
            : (SC.ClientCommand)new SC.GetDirectoryInformationCommand { Path = data, Filter = "*.txt" });

        Start(NewClient());

        WaitFor(() => Posted(operation).Any(p => p.Contains(expected)));
    }

    // The interval stays as the command sets it, also when that is the current one.
    [Theory]
    [InlineData(10)]
    [InlineData(7)]
    public void SetOperationModeSetsTheKeepAliveInterval(int currentMinutes)
    {
        Queue(new SC.SetOperationModeCommand { OverrideKeepAliveInterval = TimeSpan.FromMinutes(7) });
        var client = NewClient();
        client.ClientInformation.CurrentKeepAliveInterval = TimeSpan.FromMinutes(currentMinutes);

        Start(client);

        WaitFor(() => Posted("CreateSession").Any());
        Thread.Sleep(1000);
        Assert.Equal(TimeSpan.FromMinutes(7), client.ClientInformation.CurrentKeepAliveInterval);
    }

    // The client starts below the maximum of the stand-in's app.config (5 s) and takes it on the first idle keep-alive.
    [Fact]
    public void IdleKeepAliveFollowsTheServersTimingFromTheStart()
    {
        _server.KeepAliveInterval = _server.IncreaseIntervalWhenInactive = TimeSpan.FromSeconds(5);
        var client = NewClient();

        Start(client);

        WaitFor(() => client.ClientInformation.CurrentKeepAliveInterval == TimeSpan.FromSeconds(5));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InvalidSessionAndRecreateMachineIdSignInAgain(bool recreateMachineId)
    {
        Queue(recreateMachineId ? new SC.RecreateMachineIdCommand() : (SC.ClientCommand)new SC.InvalidSessionCommand());

        Start(NewClient());

        WaitFor(() => Posted("CreateSession").Length == 2);
        var machineIds = Posted("CreateSession").Select(x => x.Substring(x.IndexOf("<MachineId>"), 60)).ToArray();
        Assert.Equal(recreateMachineId, machineIds[0] != machineIds[1]);
    }

    [Fact]
    public void WrongCredentialsAreRetriedWithBackOff()
    {
        var client = NewClient("wrong");
        var ran = false;

        // The second sign-in waits the timeout out (instead of the one minute back-off) and fails again.
        Assert.Throws<TimeoutException>(() => client.Run(c => ran = true, TimeSpan.FromMilliseconds(300)));
        client.ClientInformation.ClientCredentials.Password = "secret";
        client.Run(c => ran = c.Session.SessionData != null, TimeSpan.FromMilliseconds(300));

        Assert.True(ran);
        Assert.Single(Posted("CreateSession"));
    }

    [Theory]
    [InlineData(false, 61)]
    [InlineData(true, 10)]
    public void KeepAliveBacksOffWhileIdleAndSpeedsUpOnACommand(bool command, int expectedMinutes)
    {
        _server.KeepAliveInterval = TimeSpan.FromHours(2);
        _server.KeepAliveIntervalWhenActive = TimeSpan.FromMinutes(10);
        _server.IncreaseIntervalWhenInactive = TimeSpan.FromMinutes(1);
        if (command)
        {
            Queue(new SC.GetDriveInformationCommand());
        }

        var client = NewClient();
        client.ClientInformation.CurrentKeepAliveInterval = TimeSpan.FromHours(1);

        Start(client);

        WaitFor(() => client.ClientInformation.CurrentKeepAliveInterval != TimeSpan.FromHours(1));
        Assert.Equal(TimeSpan.FromMinutes(expectedMinutes), client.ClientInformation.CurrentKeepAliveInterval);
    }

    private class UnknownCommand : SC.ClientCommand
    {
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData("failing", "Path cannot be null or empty")]
    [InlineData("unknown", "Command UnknownCommand is not available")]
    public void ProcessorReportsFailuresToTheGivenErrorHandling(string command, string expected)
    {
        var client = NewClient();
        client.ClientInformation.CurrentKeepAliveInterval = TimeSpan.FromHours(1);
        var processor = Start(client).Container.Resolve<ICommandProcessor>();
        var errors = new LogExceptionsErrorReporting();

        processor.ProcessCommand(command == null ? null : command == "failing" ? new SC.GetDirectoryInformationCommand { Path = "" } : (SC.ClientCommand)new UnknownCommand(), errors);

        Assert.Equal(expected, errors.SingleOrDefault()?.InnerException.Message.Substring(0, expected.Length));
    }

    [Fact]
    public void AnUnknownArgumentPrintsTheUsage()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Assert.Throws<TargetInvocationException>(() => typeof(IcsService).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/x" } }));
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("/self-check will do a self-check", output.ToString());
    }
}
