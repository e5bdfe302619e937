using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Client.Api.InforM3;
using Galsarix.Ics.Client.Api.MonitorG5;
using Galsarix.Ics.Client.Api.VismaBusiness;
using Galsarix.Ics.Client.Api.VismaGlobal;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.HttpClientUtilities;
using Galsarix.Ics.ServiceContracts;
using Xunit;
using ExecuteProcessCommand = Galsarix.Ics.ServiceContracts.ExecuteProcessCommand;
using Debtor = Galsarix.Ics.FileFormats.Debtor;
using LedgerTransaction = Galsarix.Ics.FileFormats.LedgerTransaction;
using Range = Galsarix.Ics.ServiceContracts.Range;

/// <summary>The Api connectors against the stand-ins of stubs/ApiServer (its data folder) and stubs/VismaGlobalSoap.</summary>
public class ApiTests : IDisposable
{
    private static readonly string Stubs = FindStubs();
    private readonly ApiServer.Program _server;
    private readonly string _url = "http://127.0.0.1:" + FreePort() + "/";

    public ApiTests()
    {
        _server = new ApiServer.Program(_url, Path.Combine(Stubs, "ApiServer", "data"));
        _server.Start();
    }

    public void Dispose() => _server.Stop();

    private static string FindStubs()
    {
        var folder = Path.GetDirectoryName(typeof(ApiTests).Assembly.Location);
        while (!Directory.Exists(Path.Combine(folder, "stubs"))) folder = Path.GetDirectoryName(folder);
        return Path.Combine(folder, "stubs");
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // a GET whose settings carry no body is sent all the same, whatever the body type
    [Theory]
    [InlineData("secret", "", HttpBodyType.RawJson, "\"number\":301")]
    [InlineData("wrong", "", HttpBodyType.RawJson, "401")]
    [InlineData("secret", null, HttpBodyType.RawJson, "\"number\":301")]
    [InlineData("secret", null, HttpBodyType.UrlEncoded, "\"number\":301")]
    public void ClientHttpCurlPutsTheAnswerInTheVoucherText(string password, string body, HttpBodyType bodyType, string expected)
    {
        var settings = new ClientHttpCurlSettings { Url = _url + "curl/invoices.json", HttpMethod = "GET", Username = "galsarix", Password = password, Body = body, BodyType = bodyType };
        var voucher = new ClientHttpCurlImplementation(settings).FetchInvoiceRanges(new List<Range> { new Range(7, null) }).Single();
        Assert.Equal("7", voucher.NumberFormatted);
        Assert.Contains(expected, voucher.Text.Replace(" ", ""));
    }

    private MonitorG5Settings Monitor(string password = "secret") =>
        new MonitorG5Settings { BaseUrl = _url + "monitor", Username = "galsarix", Password = password, LanguageCode = "NO", CompanyNumber = "001", StartDate = new DateTime(2026, 1, 1) };

    [Fact]
    public void MonitorG5FetchesInvoicesWithLines()
    {
        var vouchers = new MonitorG5Implementation(Monitor()).FetchInvoiceRanges(new List<Range> { new Range(100, 199) }).Cast<Voucher>().ToList();
        Assert.Equal(new[] { "101", "102" }, vouchers.Select(v => v.NumberFormatted));
        Assert.Equal(new[] { 1250m, -625m }, vouchers.Select(v => v.Amount));
        Assert.Equal(VoucherType.Credit, vouchers[1].VoucherType);
        Assert.Equal(1000m, vouchers[0].Lines.Single().NetAmount);
        Assert.Equal("post@kunde.example", vouchers[0].Debtor.Email);
    }

    [Fact]
    public void MonitorG5WrongPasswordFails() =>
        Assert.ThrowsAny<Exception>(() => new MonitorG5Implementation(Monitor("wrong")).FetchInvoiceRanges(new List<Range> { new Range(100, 199) }));

    [Theory]
    [InlineData(101L, null, "101,102")]
    [InlineData(null, 101L, "101")]
    [InlineData(102L, 102L, "102")]
    [InlineData(null, null, "101,102")]
    public void MonitorG5RangeFilterTakesOnlyInvoicesInRange(long? from, long? to, string expected)
    {
        var s = Monitor();
        var context = new MonitorG5Context(s.BaseUrl, s.Username, s.Password, s.LanguageCode, s.CompanyNumber, null, false, false, null, null, s.StartDate);
        var invoices = MonitorG5Implementation.GetAccountReceivablesByRange(context, new Range(from, to)).WaitForResult();
        Assert.Equal(expected, string.Join(",", invoices.Select(i => i.InvoiceNumber)));
    }

    [Fact]
    public void MonitorG5QueryReadsEveryPage()
    {
        var folder = Path.Combine(Path.GetTempPath(), "ApiTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "m", "NO", "001", "api", "v1", "Common"));
        File.WriteAllText(Path.Combine(folder, "accounts.txt"), "u:p");
        File.WriteAllText(Path.Combine(folder, "m", "NO", "001", "api", "v1", "Common", "VatRates.json"),
                          "[" + string.Join(",", Enumerable.Range(1, 2001).Select(i => "{\"Id\":" + i + ",\"Percentage\":25}")) + "]");
        var url = "http://127.0.0.1:" + FreePort() + "/";
        var server = new ApiServer.Program(url, folder);
        server.Start();
        try
        {
            var context = new MonitorG5Context(url + "m", "u", "p", "NO", "001", null, false, false, null, null, DateTime.MinValue);
            Assert.Equal(2001, MonitorG5Implementation.GetVatRates(context).WaitForResult().Select(v => v.Id).Distinct().Count());
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    // A payment plan row keeps the cents of its amount in company currency.
    [Fact]
    public void MonitorG5PaymentPlanRowKeepsItsAmountInCompanyCurrency()
    {
        var folder = Path.Combine(Path.GetTempPath(), "ApiTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "m", "NO", "001", "api", "v1", "Sales"));
        File.WriteAllText(Path.Combine(folder, "accounts.txt"), "u:p");
        File.WriteAllText(Path.Combine(folder, "m", "NO", "001", "api", "v1", "Sales", "CustomerOrderPaymentPlanRows.json"),
                          "[{\"Id\":\"91\",\"CustomerOrderId\":\"31\",\"Amount\":12.55,\"AmountInCompanyCurrency\":12.55,\"AmountInCompanyCurrencyCurrencyId\":1}]");
        var url = "http://127.0.0.1:" + FreePort() + "/";
        var server = new ApiServer.Program(url, folder);
        server.Start();
        try
        {
            var context = new MonitorG5Context(url + "m", "u", "p", "NO", "001", null, false, false, null, null, DateTime.MinValue);
            Assert.Equal(12.55m, MonitorG5Implementation.GetCustomerOrderPaymentPlanRows(context, new[] { 31L }).WaitForResult().Single().AmountInCompanyCurrency);
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    // A login that reports no other active sessions answers with its own session id alone; the queries carry that id.
    [Fact]
    public void MonitorG5LoginWithoutActiveSessionsTakesItsSessionId()
    {
        var url = "http://127.0.0.1:" + FreePort() + "/";
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(url);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    var body = context.Request.Url.AbsolutePath.EndsWith("/login") ? "{\"SessionId\":\"s1\"}"
                        : context.Request.Headers["X-Monitor-SessionId"] == "s1" ? "[{\"Id\":7,\"Percentage\":25}]" : "[]";
                    var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            var monitor = new MonitorG5Context(url + "m", "u", "p", "NO", "001", null, false, false, null, null, DateTime.MinValue);
            Assert.Equal(7, MonitorG5Implementation.GetVatRates(monitor).WaitForResult().Single().Id);
            Assert.Equal("s1", monitor.SessionId);
        }
    }

    // A delivery of the invoiced order row that is not invoiced yet (no invoice id) is no earlier invoice of that row:
    // the invoice is fetched with its own line.
    [Fact]
    public void MonitorG5InvoiceWithADeliveryNotYetInvoicedIsFetched()
    {
        var data = Path.Combine(Stubs, "ApiServer", "data");
        var folder = Path.Combine(Path.GetTempPath(), "ApiTests-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file.Substring(data.Length + 1))));
            File.Copy(file, Path.Combine(folder, file.Substring(data.Length + 1)));
        }
        var rows = Path.Combine(folder, "monitor", "NO", "001", "api", "v1", "Sales", "CustomerOrderDeliveryRows.json");
        File.WriteAllText(rows, File.ReadAllText(rows).TrimEnd().TrimEnd(']') + ",{\"Id\":53,\"CustomerOrderId\":31,\"CustomerOrderRowId\":61,\"InvoiceId\":null,\"DeliveryDate\":\"2026-11-20T00:00:00+01:00\"}\n]");
        var url = "http://127.0.0.1:" + FreePort() + "/";
        var server = new ApiServer.Program(url, folder);
        server.Start();
        try
        {
            var settings = Monitor();
            settings.BaseUrl = url + "monitor";
            var vouchers = new MonitorG5Implementation(settings).FetchInvoiceRanges(new List<Range> { new Range(100, 199) }).Cast<Voucher>().ToList();
            Assert.Equal(new[] { "101", "102" }, vouchers.Select(v => v.NumberFormatted));
            Assert.Equal(1000m, vouchers[0].Lines.Single().NetAmount);
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    private InforM3Settings M3(string password = "secret") =>
        new InforM3Settings
        {
            BaseUrl = _url + "m3/v2/execute/ARS200MI/", TokenUrl = _url + "token", Username = "galsarix", Password = password,
            BasicAuthUsernameOverride = "m3client", BasicAuthPasswordOverride = "m3secret", CompanyCode = "100", CompanyDivisionCode = "AAA",
            ApiVersion = 2, StartDate = new DateTime(2026, 1, 1),
        };

    [Fact]
    public void InforM3FetchesInvoicesAndPayments()
    {
        var m3 = new InforM3Implementation(M3());
        var invoices = m3.FetchInvoiceRanges(new List<Range> { new Range(200, 299) }).ToList();
        Assert.Equal(new[] { "201", "202" }, invoices.Select(v => v.NumberFormatted));
        Assert.Equal("Invoice,Credit", string.Join(",", invoices.Select(v => v.VoucherType)));
        var payments = m3.FetchPaymentRanges(new List<Range> { new Range(1, 99999) }).ToList();
        Assert.Equal(new[] { "70010", "70020" }, payments.Select(v => v.NumberFormatted));
        Assert.Equal(new[] { "201", "202" }, payments.Select(v => v.InvoiceNumber));
    }

    [Fact]
    public void InforM3WrongPasswordFails() =>
        Assert.Contains("401", Assert.ThrowsAny<Exception>(() => new InforM3Implementation(M3("wrong")).FetchInvoiceRanges(new List<Range> { new Range(200, 299) })).ToString());

    private static InforM3Context Context(byte version) => new InforM3Context("http://127.0.0.1/", null, "u", "p", "100", "AAA", null, false, null, null, version, DateTime.MinValue);

    private static readonly List<Range> All = new List<Range> { new Range(1, 999999) };

    [Theory]
    [InlineData("-400", "600")]
    [InlineData("-1000", null)]
    public void InforM3Version1OpenItemsFoldPaymentsIntoTheRemainder(string paid, string remainder)
    {
        string Record(string code, string amount, string voucher) =>
            $"<MIRecord><RowIndex>0</RowIndex><NameValue><Name>ESPYNO</Name><Value>0001001  </Value></NameValue><NameValue><Name>OKCUNM</Name><Value>Kunde AS</Value></NameValue>"
            + $"<NameValue><Name>ESCUAM</Name><Value>{amount}</Value></NameValue><NameValue><Name>ESIVDT</Name><Value>20261102</Value></NameValue>"
            + $"<NameValue><Name>ESCINO</Name><Value>201</Value></NameValue><NameValue><Name>ESVONO</Name><Value>{voucher}</Value></NameValue><NameValue><Name>ESTRCD</Name><Value>{code}</Value></NameValue></MIRecord>";
        var xml = "<miResult xmlns=\"http://lawson.com/m3/miaccess\"><Transaction>LstFSLEDG_OPEN</Transaction>" + Record("10", "1000", "5001") + Record("20", paid, "7001") + "</miResult>";
        var result = (InforM3Result)new System.Xml.Serialization.XmlSerializer(typeof(InforM3Result)).Deserialize(new StringReader(xml));
        var vouchers = InforM3Implementation.RecordsToVouchers(Context(1), result, All, "url");
        Assert.Equal(remainder, vouchers.SingleOrDefault()?.Remainder?.ToString("0"));
        Assert.All(vouchers, v => Assert.Equal("1001", v.Debtor.Number));
    }

    [Fact]
    public void InforM3Version2PaymentsTrimTheirNumbers()
    {
        var json = "{\"results\":[{\"transaction\":\"LstFSLEDG_PAID\",\"records\":[{\"ESPYNO\":\"0001001\",\"OKCUNM\":\"Kunde AS\",\"ESCUAM\":\"-50\",\"ESCINO\":\"000201\",\"ESVONO\":\"0070010\",\"ESDTP5\":\"20261110\",\"EGFEID\":\"AR30\",\"EGFNCN\":\"99\"}]}]}";
        var payment = (Voucher)InforM3Implementation.ApiResultToVouchers(Context(2), json.DeserializeJson<InforM3ApiV2ApiResult>(), All, "url").Single();
        Assert.Equal(("70010", "201", VoucherType.Payment), (payment.NumberFormatted, payment.InvoiceNumber, payment.VoucherType));
        Assert.Equal(bool.TrueString, payment.Properties["IsPaymentFromCollectionAgency"]);
    }

    [Fact]
    public void InforM3Version2FailedCallIsRejected() =>
        Assert.Throws<NotSupportedException>(() => InforM3Implementation.ApiResultToVouchers(Context(2), "{\"results\":[],\"nrOfFailedTransactions\":1}".DeserializeJson<InforM3ApiV2ApiResult>(), All, "url"));

    /// <summary>Invoice 9001 of 1250 to customer 1001: Visma Global books it on the receivable and sales accounts,
    /// Visma Business on the customer's ledger and the result account.</summary>
    private static List<ILedgerTransaction> Transactions(bool vismaBusiness) => new List<ILedgerTransaction>
    {
        new LedgerTransaction { VoucherNumber = "9001", InvoiceNumber = "9001", AccountNumber = vismaBusiness ? "1001" : "1500", Debit = 1250m, Date = new DateTime(2026, 11, 2), DateDue = new DateTime(2026, 12, 2), Text = "Faktura 9001", Currency = "NOK", LedgerType = vismaBusiness ? LedgerType.Ledger : LedgerType.AccountsReceivable, VoucherType = VoucherType.Invoice, VoucherTypeCode = "1", Debtor = new Debtor { Number = "1001", Name = "Kunde AS" } },
        new LedgerTransaction { VoucherNumber = "9001", InvoiceNumber = "9001", AccountNumber = "3000", Credit = 1250m, Date = new DateTime(2026, 11, 2), Text = "Faktura 9001", Currency = "NOK", LedgerType = vismaBusiness ? LedgerType.Result : LedgerType.GeneralLedger, VoucherType = VoucherType.Invoice, VoucherTypeCode = "1", VatClass = vismaBusiness ? VatClass.TwentyFive : VatClass.Standard },
    };

    private class RecordingCommandProcessor : ICommandProcessor
    {
        public List<ClientCommand> Commands { get; } = new List<ClientCommand>();
        public void ProcessCommand(ClientCommand command) => Commands.Add(command);
        public void ProcessCommand(ClientCommand command, IErrorHandling errorHandling) => Commands.Add(command);
    }

    [Fact]
    public void VismaBusinessFileImportWritesTheFileAndRunsTheProgram()
    {
        var processor = new RecordingCommandProcessor();
        var settings = new VismaBusinessFileImportSettings { ExecutablePath = Path.Combine(Stubs, "VismaBusiness", "VismaBusiness.sh"), ClientNumber = "F1", Username = "vb", Password = "pw" };
        new VismaBusinessFileImportImplementation(settings, processor, new FileCurrencyRateProvider(null)).BookTransactions(Transactions(true), Transactions(true).Select(t => t.Debtor).Where(d => d != null));
        var run = (ExecuteProcessCommand)processor.Commands.Single();
        Assert.Equal(settings.ExecutablePath, run.ExecutablePath);
        var file = run.Arguments.Substring(3, run.Arguments.IndexOf("\" /U", StringComparison.Ordinal) - 3);
        Assert.EndsWith(" /Uvb /Ppw", run.Arguments);
        var lines = File.ReadAllLines(file, System.Text.Encoding.GetEncoding(1252));
        Assert.Equal("@FIRM_BEGIN(F1)", lines[0]);
        Assert.Contains(lines, l => l.StartsWith("\"1001\" \"Kunde AS\""));
        // The customer line on the ledger (class 1), the sales line on the result account (class 3) with its tax code.
        Assert.Contains(lines, l => l.StartsWith("\"1\" \"9001\" \"20261102\" \"20261102\" \"1\" \"Faktura 9001\" \"1001\" \"\" \"1\" \"\" \"\" \"\" \"\" \"NOK\" \"1250.00\""));
        Assert.Contains(lines, l => l.StartsWith("\"2\" \"9001\" \"20261102\" \"20261102\" \"1\" \"Faktura 9001\" \"\" \"\" \"\" \"3000\" \"3\" \"3\""));
        // UpdateBundle: the file ends by updating the bundle it imported.
        Assert.Contains("@EXEC_PMC(156)", lines);
        File.Delete(file);
    }

    [Theory]
    [InlineData("1500\n3000", true)]
    [InlineData("1500", false)]
    public void VismaGlobalBooksTheTransactionsAsOneBatch(string accounts, bool booked)
    {
        var folder = Path.Combine(Path.GetTempPath(), "ApiTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "logons.txt"), "srv;F1;KEY;vg;pw");
        File.WriteAllText(Path.Combine(folder, "accounts.txt"), accounts);
        var address = "http://127.0.0.1:" + FreePort() + "/Service1.asmx";
        var host = new ServiceHost(new VismaGlobalSoap.Service1Soap(folder));
        host.AddServiceEndpoint(typeof(VismaGlobalSoap.IService1Soap), new BasicHttpBinding(), new Uri(address));
        host.Open();
        try
        {
            // Service1SoapClient() takes its endpoint from the configuration file, so the booking runs in a domain that has one.
            var config = Path.Combine(folder, "client.config");
            File.WriteAllText(config, "<configuration><system.serviceModel><client><endpoint address=\"" + address + "\" binding=\"basicHttpBinding\" contract=\"VismaGlobalRGWebservice.Service1Soap\" name=\"Service1Soap\" /></client></system.serviceModel></configuration>");
            var domain = AppDomain.CreateDomain("VismaGlobal", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ApiTests).Assembly.Location), ConfigurationFile = config });
            try
            {
                // A line the service rejects (an unknown account) stops the import before the batch is saved.
                if (booked) domain.DoCallBack(BookInVismaGlobal);
                else Assert.Contains("Ukjent konto 3000", Assert.ThrowsAny<Exception>(() => domain.DoCallBack(BookInVismaGlobal)).Message);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            Assert.Equal(booked, File.Exists(Path.Combine(folder, "out", "batch_1.txt")));
            if (!booked) return;
            var lines = File.ReadAllLines(Path.Combine(folder, "out", "batch_1.txt"));
            Assert.Equal(new[] { "9001;02.11.2026;1;Faktura 9001;1500;;", "9001;02.11.2026;1;Faktura 9001;;3000;" }, lines.Select(l => string.Join(";", l.Split(';').Take(6)) + ";"));
            Assert.Equal("1250,00", lines[0].Split(';')[8]);
            Assert.Equal("9001", lines[0].Split(';')[9]);
        }
        finally
        {
            host.Abort();
            Directory.Delete(folder, true);
        }
    }

    private static void BookInVismaGlobal() =>
        new VismaGlobalApiImplementation(new VismaGlobalApiSettings { Server = "srv", ClientName = "F1", BapiKey = "KEY", Username = "vg", Password = "pw" }, null).BookTransactions(Transactions(false));
}
