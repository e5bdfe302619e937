using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Core.Server;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Client.Service;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using IcsServer;
using MimeKit;
using Unity;
using Unity.Lifetime;
using Xunit;
using Range = Galsarix.Ics.ServiceContracts.Range;

// The Files sources against the hosts of .ci/hosts-files.sh (user icsfiles on 127.0.0.1: FTP 2121, SFTP 2222,
// POP3 1110), in a container set up as the service sets it up, with the ICS server stand-in in this process. Not beside the
// services that other tests start: they load and save the same FolderSynchronization.config.
[Collection(nameof(IcsService))]
public class FilesTests : IDisposable
{
    private const string Reader = "Galsarix.Ics.FileFormats.QualeriaSmartCsvInvoiceFileReader, Galsarix.Ics.FileFormats";
    private const string Home = "/home/icsfiles/";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "files-tests-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceHost _host;
    private readonly UnityContainer _container = new UnityContainer();

    static FilesTests() => ThreadPool.SetMinThreads(64, 64);

    public FilesTests()
    {
        Directory.CreateDirectory(_dir);
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port + "/SessionService";
        free.Stop();
        _host = new SessionService(Path.Combine(_dir, "commands"), Path.Combine(_dir, "output"), "demo", "demo").Open(address);
        var client = new Client(new Configuration { Username = "demo", Password = "demo" }, () => new SessionServiceClient(SessionService.CreateBinding(), new EndpointAddress(address)));
        _container.RegisterInstance(client);
        _container.RegisterInstance<ISynchronizedClient>(client);
        _container.RegisterType<IErrorHandling, ErrorReporting>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ICommandFactory, CommandFactory>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ICommandProcessor, CommandProcessor>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ICommand<Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand>, Galsarix.Ics.Client.Core.FetchInvoiceRangeCommand>();
        _container.RegisterType<ICommand<Galsarix.Ics.ServiceContracts.ExecuteProcessCommand>, Galsarix.Ics.Client.Core.ExecuteProcessCommand>();
        _container.RegisterType<ICommand<Galsarix.Ics.ServiceContracts.SyncFolderContentCommand>, Galsarix.Ics.Client.Files.SyncFolderContentCommand>();
        FilesRegistrations.Register(_container);
    }

    public void Dispose()
    {
        _container.Dispose();
        _host.Close();
        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FolderSynchronization.config"));
        Directory.Delete(_dir, true);
    }

    /// <summary>A file the QualeriaSmart CSV reader reads: a header, then one invoice per number.</summary>
    private static string Csv(params int[] numbers) =>
        "Number;;Kid;;Currency;Debtor;;Name;Address;;City;Zip;;Country;Org;Date;Due;;Ref;Text;Amount\r\n" +
        string.Concat(numbers.Select(n => n + ";;;;NOK;50" + n + ";;Ola Nordmann;Storgata 1;;Oslo;0150;;NO;;20261201;;;;Service;100.00\r\n"));

    private string Write(string folder, string name, string text)
    {
        var path = Path.Combine(folder.StartsWith("/") ? folder : Path.Combine(_dir, folder), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    private IInvoiceRangeFetcher<T> Resolve<T>(T settings) where T : SystemSettings
    {
        settings.GetType().GetProperty("FileReaderImplementation").SetValue(settings, Reader);
        return (IInvoiceRangeFetcher<T>)ImplementationResolver.GetImplementation(settings, typeof(IInvoiceRangeFetcher<>), _container, out _);
    }

    private static string Numbers(IEnumerable<IVoucher> vouchers) => string.Join(",", vouchers.Select(v => v.NumberFormatted));

    private static void Empty(string folder)
    {
        foreach (var file in Directory.GetFiles(folder))
        {
            File.Delete(file);
        }
    }

    [Theory]
    [InlineData("*.csv", false, "1,2")]
    [InlineData("*.csv", true, "1,2,3,4")]
    [InlineData(null, false, "1,2,5")]
    public void FolderSourceReadsTheFilesItsFilterAndRecursionSelect(string filter, bool recursive, string expected)
    {
        Write("in", "a.csv", Csv(1, 2));
        Write("in", "c.txt", Csv(5));
        Write("in/sub", "b.csv", Csv(3, 4));
        var fetcher = Resolve(new GenericFileSettings { SourceFolder = Path.Combine(_dir, "in"), FileFilter = filter, SourceFolderRecursive = recursive });
        Assert.Equal(expected, Numbers(fetcher.FetchInvoiceRanges(new List<Range> { new Range(1, 100) })));
        Assert.True(File.Exists(Path.Combine(_dir, "in", "a.csv")));
    }

    [Theory]
    [InlineData("ftp")]
    [InlineData("sftp")]
    public void FileServerSourceDownloadsArchivesAndDeletes(string protocol)
    {
        Empty(Home + protocol);
        Write(Home + protocol, "inv.csv", Csv(11, 12));
        var archive = Path.Combine(_dir, "archive");
        IEnumerable<IVoucher> vouchers = protocol == "ftp"
            ? Resolve(new GenericFtpSettings { ServerAddress = "ftp://127.0.0.1" + Home + "ftp", Port = 2121, ServerUsername = "icsfiles", ServerPassword = "icsfiles", ArchiveFolder = archive }).FetchInvoiceRanges(null)
            : Resolve(new GenericSftpSettings { ServerAddress = "sftp://127.0.0.1" + Home + "sftp", Port = 2222, ServerUsername = "icsfiles", ServerPassword = "icsfiles", ArchiveFolder = archive }).FetchInvoiceRanges(null);
        Assert.Equal("11,12", Numbers(vouchers));
        Assert.Empty(Directory.GetFiles(Home + protocol));
        Assert.Single(Directory.GetFiles(archive, "inv.csv", SearchOption.AllDirectories));
    }

    // Only the CSV is read: the image and the PDF (not read without the printed-invoice reader) are skipped although
    // they hold invoices too, and an inline part with a file name counts as an attachment. The mail is deleted only
    // once the batch is posted.
    [Theory]
    [InlineData(FetchingPosition.Posting, 1)]
    [InlineData(FetchingPosition.Posted, 0)]
    public void Pop3SourceReadsAttachmentsAndDeletesTheMailOnlyAfterThePost(FetchingPosition position, int mailsKept)
    {
        var maildir = Home + "Maildir/";
        Empty(maildir + "new");
        Empty(maildir + "cur");

        var body = new Multipart("mixed") { new TextPart("plain") { Text = "Invoices" } };
        foreach (var (name, numbers) in new[] { ("inv.csv", new[] { 31, 32 }), ("logo.png", new[] { 98 }), ("inv.pdf", new[] { 99 }) })
        {
            body.Add(new MimePart("application", "octet-stream") { Content = new MimeContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Csv(numbers)))), ContentDisposition = new ContentDisposition(ContentDisposition.Inline) { FileName = name } });
        }

        var message = new MimeMessage(new[] { new MailboxAddress("ERP", "erp@example.test") }, new[] { new MailboxAddress("Invoices", "invoices@example.test") }, "Invoices", body);
        message.WriteTo(maildir + "new/" + Guid.NewGuid().ToString("N"));
        var settings = new GenericPop3Settings { Pop3ServerName = "127.0.0.1", Pop3PortNumber = 1110, Pop3Username = "icsfiles", Pop3Password = "icsfiles", RecipientAddressFilter = "other@example.test;INVOICES@example.test", AttachmentArchivePath = Path.Combine(_dir, "archive") };
        var fetcher = Resolve(settings);
        Assert.Equal("31,32", Numbers(fetcher.FetchInvoiceRanges(new List<Range> { new Range(1, 100) })));
        ((IReceiveBatchFetchedNotification)fetcher).OnBatchFetched(null, position);
        Assert.Equal(mailsKept, Directory.GetFiles(maildir + "new").Length + Directory.GetFiles(maildir + "cur").Length);
        Empty(maildir + "new");
        Empty(maildir + "cur");
    }

    // A mail whose whole body is the attachment: the body is one of the message's body parts, so it is found once.
    [Fact]
    public void Pop3FindsAnAttachmentThatIsTheWholeBodyOnce()
    {
        var attachment = new MimePart("text", "csv") { Content = new MimeContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Csv(31)))), ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = "inv.csv" } };
        var message = new MimeMessage(new[] { new MailboxAddress("ERP", "erp@example.test") }, new[] { new MailboxAddress("Invoices", "invoices@example.test") }, "Invoices", attachment);
        Assert.Same(attachment, Assert.Single(message.FindAttachments()));
    }

    [Fact]
    public void ExecutionSourceRunsTheProgramAndReadsItsFile()
    {
        var script = Write("bin", "export.sh", "printf '" + Csv(41, 42, 43).Replace("\r\n", "\\r\\n") + "' > \"$3\"\n");
        var fetcher = Resolve(new GenericExecutionSettings { ExecutablePath = "/bin/sh", ExecutableArguments = script + " [FromOrMin] [ToOrMax] [OutFile]", LogFileEncoding = 65001 });
        Assert.Equal("41,42", Numbers(fetcher.FetchInvoiceRanges(new List<Range> { new Range(40, 42) })));
    }

    // The command path of the program: the handler resolves the source, posts what it read to the server, and reports
    // a source that fails.
    [Fact]
    public void FetchInvoiceRangeCommandPostsWhatTheSourceReadAndReportsAFailingSource()
    {
        Write("in", "a.csv", Csv(51, 52));
        var processor = _container.Resolve<ICommandProcessor>();
        var output = Path.Combine(_dir, "output");
        processor.ProcessCommand(new Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand(7, 8, new GenericFileSettings { SourceFolder = Path.Combine(_dir, "in"), FileReaderImplementation = Reader }, new[] { new Range(1, 100) }, "batch", false));
        var posted = File.ReadAllText(Directory.GetFiles(output, "*-PostBatchResult.xml").Single());
        Assert.Contains("<NumberFormatted>51</NumberFormatted>", posted);
        Assert.Contains("<NumberFormatted>52</NumberFormatted>", posted);

        processor.ProcessCommand(new Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand(7, 9, new GenericFtpSettings { ServerAddress = "ftp://127.0.0.1/", Port = 2121, ServerUsername = "icsfiles", ServerPassword = "wrong", ArchiveFolder = _dir, FileReaderImplementation = Reader }, new[] { new Range(1, 100) }, "batch", false));
        Assert.Contains("Login incorrect", File.ReadAllText(Directory.GetFiles(output, "*-ReportException.xml").Single()));
    }

    // A command runs in the culture it carries: GBAT10 lines need one with a region.
    [Fact]
    public void FetchInvoiceRangeCommandRunsInTheCommandsCulture()
    {
        Write("in", "a.txt", "GBAT10;1;20260131;1;1;2026;1500;0;1250.00;10;;Fjord AS;Kaia 1;5003;Bergen;1001;0010015;20260214" + new string(';', 12) + "\nGBAT10;1;20260131;1;1;2026;3000;3;-1250.00;0;;;;;;1001" + new string(';', 14) + "\n");
        using (new ThreadCultureOverride(System.Globalization.CultureInfo.InvariantCulture))
        {
            _container.Resolve<ICommandProcessor>().ProcessCommand(new Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand(7, 8, new GenericFileSettings { SourceFolder = Path.Combine(_dir, "in"), FileReaderImplementation = "Galsarix.Ics.FileFormats.Gbat10FileReader, Galsarix.Ics.FileFormats" }, new[] { new Range(1, 9999) }, "batch", false) { CultureName = "nb-NO" });
        }

        Assert.Contains("<NumberFormatted>1001</NumberFormatted>", File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "output"), "*-PostBatchResult.xml").Single()));
    }

    // Matching files present are copied at once; a file that arrives later is copied by the watch, which asks the
    // server to run the watched schedule now: the stand-in answers with the next command, which then runs.
    [Fact]
    public void SyncFolderContentCopiesMatchingFilesAndRunsTheWatchedSchedule()
    {
        Write("src", "a.pdf", "a");
        Write("src", "b.txt", "b");
        _container.Resolve<ICommandProcessor>().ProcessCommand(new Galsarix.Ics.ServiceContracts.SyncFolderContentCommand(Path.Combine(_dir, "src"), Path.Combine(_dir, "dst"), "*.pdf", false, 5));
        Assert.Single(Directory.GetFiles(Path.Combine(_dir, "dst"), "a-*.pdf"));

        Write("in", "a.csv", Csv(61));
        var command = new Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand(7, 5, new GenericFileSettings { SourceFolder = Path.Combine(_dir, "in"), FileReaderImplementation = Reader }, new[] { new Range(1, 100) }, "watched", false);
        using (var writer = System.Xml.XmlWriter.Create(Path.Combine(_dir, "commands", "next.xml")))
        {
            new System.Runtime.Serialization.DataContractSerializer(command.GetType()).WriteObject(writer, command);
        }

        // Moved in whole: under Mono the watcher could open a file that is still being written in place.
        File.Move(Write("", "c.pdf", "c"), Path.Combine(_dir, "src", "c.pdf"));
        for (var i = 0; i < 100 && Directory.GetFiles(Path.Combine(_dir, "output"), "*-PostBatchResult.xml").Length == 0; i++)
        {
            Thread.Sleep(100);
        }

        Assert.Equal(2, Directory.GetFiles(Path.Combine(_dir, "dst")).Length);
        Assert.Contains("<NumberFormatted>61</NumberFormatted>", File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "output"), "*-PostBatchResult.xml").Single()));
    }

    // A file that lands while the files present are being copied is copied too: here the watched schedule that the
    // first copy runs writes it.
    [Fact]
    public void SyncFolderContentCopiesAFileThatLandsDuringTheFirstCopy()
    {
        Write("src", "a.pdf", "a");
        var command = new Galsarix.Ics.ServiceContracts.ExecuteProcessCommand("/bin/sh", "-c \"printf late > late.pdf\"", Path.Combine(_dir, "src"), null);
        using (var writer = System.Xml.XmlWriter.Create(Path.Combine(_dir, "commands", "next.xml")))
        {
            new System.Runtime.Serialization.DataContractSerializer(command.GetType()).WriteObject(writer, command);
        }

        _container.Resolve<ICommandProcessor>().ProcessCommand(new Galsarix.Ics.ServiceContracts.SyncFolderContentCommand(Path.Combine(_dir, "src"), Path.Combine(_dir, "dst"), "*.pdf", false, 5));
        for (var i = 0; i < 100 && Directory.GetFiles(Path.Combine(_dir, "dst"), "late-*.pdf").Length == 0; i++)
        {
            Thread.Sleep(100);
        }

        Assert.Single(Directory.GetFiles(Path.Combine(_dir, "dst"), "late-*.pdf"));
    }

    // A file that reached the destination counts as copied even when the watched schedule cannot be run now: here the
    // server is gone after the sign-in.
    [Fact]
    public void SyncFolderItemCountsACopiedFileWhenTheScheduleCannotRunNow()
    {
        var client = _container.Resolve<ISynchronizedClient>();
        client.Run(c => { });
        _host.Close();
        Write("src", "a.pdf", "a");
        Directory.CreateDirectory(Path.Combine(_dir, "dst"));
        var item = new FolderSynchronizationItem(client, _container.Resolve<ICommandProcessor>(), Path.Combine(_dir, "src"), Path.Combine(_dir, "dst"), "*.pdf", false, 5);

        Assert.True(item.CopyExistingFiles());
        Assert.Single(Directory.GetFiles(Path.Combine(_dir, "dst"), "a-*.pdf"));
    }

    // The folders a SyncFolderContentCommand set are saved and watched again when the service starts anew: a file that
    // came while it was stopped is copied at the start.
    [Fact]
    public void SyncedFoldersAreWatchedAgainAfterARestart()
    {
        _container.Resolve<ICommandProcessor>().ProcessCommand(new Galsarix.Ics.ServiceContracts.SyncFolderContentCommand(Path.Combine(_dir, "src"), Path.Combine(_dir, "dst"), "*.pdf", false, null));
        _container.Resolve<FolderSynchronizationService>().Dispose();
        Write("src", "late.pdf", "late");

        var restarted = ((IUnityContainer)_container).CreateChildContainer();
        FilesRegistrations.Register(restarted);
        FilesRegistrations.StartFolderSynchronization(restarted);

        Assert.Single(Directory.GetFiles(Path.Combine(_dir, "dst"), "late-*.pdf"));
    }
}
