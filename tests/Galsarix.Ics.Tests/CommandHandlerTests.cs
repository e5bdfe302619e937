using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Core.LocalSettings;
using Galsarix.Ics.Client.Service;
using Galsarix.Ics.Library;
using ICSharpCode.SharpZipLib.Zip;
using Unity;
using Xunit;
using SC = Galsarix.Ics.ServiceContracts;

/// <summary>
/// The command handlers as the service runs them, against the ICS server stand-in. The keep-alive asks once, so each
/// later command (a GetDriveInformation marker) can only come as the answer to the handler's finishing call.
/// </summary>
[Collection(nameof(IcsService))]
public class CommandHandlerTests : StandInServerTests
{
    private readonly Client _client;

    public CommandHandlerTests()
        : base(TimeSpan.FromHours(1), TimeSpan.FromHours(1))
    {
        _client = NewClient();
        _client.ClientInformation.CurrentKeepAliveInterval = TimeSpan.FromHours(1);
    }

    private IcsService Run(params SC.ClientCommand[] commands)
    {
        for (var i = 0; i < commands.Length; i++)
        {
            Queue(commands[i], i.ToString());
        }

        return Start(_client);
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

    private class Reports : List<string>, IErrorHandling
    {
        public void Report(Exception exception, string message, long? scheduleId = null) => Add(scheduleId + " " + message);
    }

    // The processor reports a handler that throws; FetchDebtorRange reports its own failure: no connector on a
    // database here reads debtors (Zirius has no debtor query). Visma Business's file import gets the failure of the
    // program it runs back, so the booking fails.
    [Theory]
    [InlineData("ExecuteProcess", "6 Failed to execute")]
    [InlineData("FetchDebtorRange", "6 Failed to fetch debtors")]
    [InlineData("BookLedgerTransactions", "6 Failed to book ledger transactions of batch 8")]
    public void AFailingHandlerIsReportedWithItsScheduleId(string command, string expected)
    {
        Queue(new SC.LedgerTransactionsBatch { Debtors = new SC.Debtor[0], Transactions = new SC.LedgerTransaction[0] }, "GetLedgerTransactions.8");
        var container = Run().Container;
        var reported = new Reports();
        container.RegisterInstance<IErrorHandling>(reported);

        container.Resolve<ICommandProcessor>().ProcessCommand(
            command == "FetchDebtorRange" ? new SC.FetchDebtorRangeCommand(3, 6, Zirius(), "debtors", new[] { new SC.Range(1, 999) }, null)
            : command == "BookLedgerTransactions" ? new SC.BookLedgerTransactionsCommand(new SC.VismaBusinessFileImportSettings { ExecutablePath = "/nonexistent/program" }, 8, 6)
            : (SC.ClientCommand)new SC.ExecuteProcessCommand { ExecutablePath = "/nonexistent/program", ScheduleId = 6 }, reported);

        Assert.StartsWith(expected, reported.Single());
    }

    // The connectors on the databases of .ci/hosts-sql.sh.
    private static SC.ZiriusSettings Zirius() => new SC.ZiriusSettings { CultureName = "nb-NO", ConnectionString = "Server=127.0.0.1;Database=galsarix_ics_zirius;Uid=ics;Pwd=ics;SslMode=None", InvoiceTransactionTypes = "1,2", PaymentTransactionTypes = "3" };

    private static SC.SyteVoSettings SyteVo() => new SC.SyteVoSettings { CultureName = "nb-NO", ConnectionString = "DataSource=127.0.0.1;Database=/var/lib/firebird/3.0/data/galsarix_ics.fdb;User=ICS;Password=ics;Charset=UTF8", CreditorId = "77" };

    // Payments go back with the command's id; a schedule of LocalSettings.config beside the program fetches the
    // invoices of its selection with none, and a one-off schedule is then disabled.
    [Theory]
    [InlineData(false, "<CommandId>5</CommandId>", "9002")]
    [InlineData(true, "<CommandId>0</CommandId>", "6002")]
    public void FetchedVouchersArePostedWithTheCommandId(bool localSchedule, string commandId, string number)
    {
        var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalSettings.config");
        try
        {
            if (localSchedule)
            {
                Queue(new SC.NumberSeriesSelectionInfo { Ranges = new List<SC.Range> { new SC.Range(6000, 6002) } }, "GetNumberSeriesSelectionInfo.5");
                var settings = new Settings();
                settings.Sources.Add(new Source { Key = "zirius", Settings = Zirius() });
                settings.Schedules.Add(new Schedule { Enabled = true, UniqueId = "local", SourceKey = "zirius", SelectionId = 5, NextRun = DateTime.Now });
                Settings.Serialize(config, settings);
                Start(_client);
                WaitFor(() => File.ReadAllText(config).Contains("<Enabled>false</Enabled>"));
            }
            else
            {
                RunAndWaitForTheMarker(new SC.FetchPaymentRangeCommand(3, 4, Zirius(), new[] { new SC.Range(9000, 9999) }, "payments") { CommandId = 5 });
            }

            WaitFor(() => Posted("PostBatchResult").Any());
            var posted = Posted("PostBatchResult").Single();
            Assert.Contains(commandId, posted);
            Assert.Contains("<NumberFormatted>" + number + "</NumberFormatted>", posted);
        }
        finally
        {
            File.Delete(config);
        }
    }

    // Visma Business's file import writes the import file and runs the program (its stand-in, found on PATH as Mono
    // finds programs), which records the file it was given; then the command finishes.
    [Fact]
    public void BookLedgerTransactionsWritesTheImportFileAndRunsTheProgram()
    {
        var program = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "../../../../../stubs/VismaBusiness"));
        Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ":" + program);
        Environment.SetEnvironmentVariable("VISMA_BUSINESS_RECORD", Path.Combine(_folder, "runs.log"));
        var debtor = new SC.Debtor { Number = "1001", Name = "Kunde AS", Address = new SC.Address { ZipCode = "0150" } };
        Queue(new SC.LedgerTransactionsBatch
        {
            Debtors = new[] { debtor },
            Transactions = new[]
            {
                new SC.LedgerTransaction { VoucherNumber = "9001", AccountNumber = "1001", Debit = 1250, Date = new DateTime(2026, 11, 2), Currency = "NOK", VoucherTypeCode = "1", LedgerType = LedgerType.Ledger, Debtor = debtor },
                new SC.LedgerTransaction { VoucherNumber = "9001", AccountNumber = "3000", Credit = 1250, Date = new DateTime(2026, 11, 2), Currency = "NOK", VoucherTypeCode = "1", LedgerType = LedgerType.Result },
            },
        }, "GetLedgerTransactions.8");

        RunAndWaitForTheMarker(new SC.BookLedgerTransactionsCommand(new SC.VismaBusinessFileImportSettings { ExecutablePath = Path.Combine(program, "VismaBusiness.sh"), ClientNumber = "F1", Username = "vb", Password = "pw" }, 8, 4));

        var run = Regex.Match(File.ReadAllText(Path.Combine(_folder, "runs.log")), " /Uvb /Ppw\nimport file (.+): 24 lines");
        Assert.True(run.Success);
        File.Delete(run.Groups[1].Value);
    }

    // SyteVo (Firebird) takes the batch into its staging tables; the booking result that ends the command brings the
    // query that finds the delivered voucher.
    [Fact]
    public void DeliverVouchersDeliversTheBatchAndRegistersTheResult()
    {
        var number = DateTime.Now.Ticks % 100000000;
        Queue(new SC.IcsBatch { Invoices = new[] { new SC.Invoice { Number = number, NumberFormatted = number.ToString(), Date = DateTime.Today, Amount = 125,
            Debtor = new SC.Debtor { Number = "42", Name = "Deliver", Address = new SC.Address { Address1 = "Vei 1", ZipCode = "0150", City = "Oslo" } } } } }, "GetVouchers.8");

        Run(new SC.DeliverVouchersCommand(SyteVo(), 8, 4, 2), new SC.ExecuteSqlCommand { Settings = SyteVo(), DatabaseQueryResultId = 1, CommandText = "SELECT h.NAVN FROM API_FAKT_HODE h JOIN SAK s ON s.API_FAKTID = h.ID WHERE h.FAKTURANR = " + number });

        WaitFor(() => Posted("PostDatabaseQueryResult").Any());
        Assert.Single(Posted("RegisterBookPaymentResult"));
        Assert.Contains(">Deliver<", Posted("PostDatabaseQueryResult").Single());
    }
}
