// Tests of the Sql connectors (Galsarix.Ics.Client.Sql): each connector on its real database where one runs here
// (.ci/hosts-sql.sh makes them from Data/Sql), the others through SqlImplementationBase.OverrideConnection with rows
// for their own queries, and the rules of SqlImplementationBase.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Newtonsoft.Json;
using Unity;
using Unity.Resolution;
using Xunit;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using Range = Galsarix.Ics.ServiceContracts.Range;

public class SqlConnectorTests
{
    const string Pg = "'CultureName':'nb-NO','ConnectionString':'Host=127.0.0.1;Database=galsarix_ics;Username=ics;Password=ics'";
    const string PgOdbc = "'CultureName':'nb-NO','ConnectionString':'DSN=GalsarixIcsPg;UID=ics;PWD=ics'";
    const string Lite = "'CultureName':'nb-NO','ConnectionString':'DSN=GalsarixIcsSqlite'";
    const string Fb = "'CultureName':'nb-NO','ConnectionString':'DataSource=127.0.0.1;Database=/var/lib/firebird/3.0/data/galsarix_ics.fdb;User=ICS;Password=ics;Charset=UTF8'";
    const string Zirius = "'CultureName':'nb-NO','ConnectionString':'Server=127.0.0.1;Database=galsarix_ics_zirius;Uid=ics;Pwd=ics;SslMode=None','GetInvoiceLines':true,'InvoiceTransactionTypes':'1,2','PaymentTransactionTypes':'3'";
    const string Enb = "'CultureName':'nb-NO','ConnectionString':'Server=127.0.0.1;Database=galsarix_ics_enb;Uid=ics;Pwd=ics;SslMode=None','HotelNumber':1";

    static object Connector(Type implementation, string settings)
    {
        var type = implementation;
        while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(SqlImplementationBase<>)) type = type.BaseType;
        var settingsType = type.GetGenericArguments()[0];
        var container = new UnityContainer();
        container.RegisterInstance<Galsarix.Ics.Contracts.ICurrencyRateProvider>(new FileCurrencyRateProvider("rates.json"));
        container.RegisterType<Galsarix.Ics.Client.Core.IErrorHandling, Galsarix.Ics.Client.Core.LogExceptionsErrorReporting>();
        // the command processor only runs the booking program, which no fetch reaches
        return container.Resolve(implementation, new DependencyOverride(settingsType, JsonConvert.DeserializeObject("{" + settings + "}", settingsType)),
            new DependencyOverride(typeof(Galsarix.Ics.Client.Core.ICommandProcessor), null));
    }

    static T Run<T>(object connector, string method, params object[] args)
    {
        try
        {
            return (T)connector.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(connector, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    static List<Range> Ranges(int? from, int? to) => new List<Range> { new Range(from, to) };

    static string Summary(IEnumerable<IVoucher> vouchers) => string.Join("|", vouchers.Select(v =>
        $"{v.NumberFormatted} {v.Debtor?.Number} {v.Amount.ToString("0.##", CultureInfo.InvariantCulture)}{(v.Remainder == null ? "" : "/" + v.Remainder.Value.ToString("0.##", CultureInfo.InvariantCulture))} {(v.Lines == null ? "-" : v.Lines.Count().ToString())}"));

    static string Invoices(Type implementation, string settings, int? from, int? to, bool open = false) =>
        Summary(Run<IEnumerable<IVoucher>>(Connector(implementation, settings), open ? "FetchOpenInvoices" : "FetchInvoiceRanges", Ranges(from, to)));

    // number, debtor, amount and line count of each voucher fetched, per connector on its own database
    [Theory]
    [InlineData(typeof(EcsRetailImplementation), Pg, 1001, 1005, "1001 501 125 -|1002 501 250 -|1003 501 -125 -")]
    [InlineData(typeof(WinassistImplementation), Pg + ",'LocationId':1", 2001, 2004, "2001 601 1250 -|2002 601 -500 -|2003 601 500 -")]
    [InlineData(typeof(ZiriusImplementation), Zirius, 6000, 6002, "6001 701 1250.4 2|6002 701 500 1")]
    [InlineData(typeof(EasynetbookingImplementation), Enb, 8001, 8004, "8001 11 1146 2|8002 12 1245 2|8003 12 -125 -")]
    [InlineData(typeof(AgroImplementation), Fb + ",'GetInvoiceLines':true", 9001, 9004, "9001 10001 1250 2|9002 10001 500 1|9003 10001 -500 0")]
    [InlineData(typeof(NextsysFlexiImplementation), Fb, 11001, 11003, "11001 301 650 -|11002 301 300 -")]
    [InlineData(typeof(InfoFlexImplementation), Fb + ",'GetInvoiceLines':true", 12001, 12003, "12001 401 1250/1250 5|12002 401 125/0 2")]
    [InlineData(typeof(Admin123Implementation), Lite, null, null, "17001 21 1250 -|17002 22 500 -")]
    [InlineData(typeof(CalmeTroImplementation), Lite, 18002, null, "18002 31 250 -")]
    [InlineData(typeof(PdsImplementation), Lite, 19001, 19002, "19001 41 1500 -|19002 41 9900 -")]
    [InlineData(typeof(AlfacImplementation), Lite + ",'ObjectOwner':'main','ClientId':1", 20001, 20003, "20001 K7 357 5|20002 K7 59.5 3")]
    [InlineData(typeof(AssistentFakturaImplementation), Lite, 14001, 14002, " 51 125 -| 51 250 -")]
    [InlineData(typeof(DaTaxImplementation), Lite + ",'ClientNumber':1", 13001, 13003, "13001 61 1000 2|13002 61 500 1")]
    [InlineData(typeof(DaTaxFaktura2000Implementation), Lite + ",'ClientNumber':1", 15001, 15003, " 71 1000 -| 72 500 -")]
    [InlineData(typeof(NorrwinImplementation), Lite, 16001, 16002, "16001 81 1250.4 -|16002 1 500 -")]
    [InlineData(typeof(IsPremiumImplementation), PgOdbc, 3001, 3004, "3001 70001 125 1|3002 13 250 2|3004 70001 -125 0")]
    [InlineData(typeof(Bas2000Implementation), PgOdbc + ",'ClientNumber':1", 4001, 4003, "4001 801 250 7|4002 802 125 2")]
    [InlineData(typeof(InsoftImplementation), PgOdbc, 5001, 5002, "5001 901 375 5|5002 902 125 2")]
    [InlineData(typeof(InsoftImplementation), PgOdbc + ",'StartDate':'2024-05-03'", 5001, 5002, "5002 902 125 2")]
    [InlineData(typeof(SapImplementation), PgOdbc + ",'ObjectOwner':'sap','CompanyCode':'1000'", 90000001, 90000004, "90000001 100001 500 -|90000002 100002 300 -|90000003 100001 -200 -")]
    public void FetchInvoiceRange(Type implementation, string settings, int? from, int? to, string expected)
    {
        Assert.Equal(expected, Invoices(implementation, settings, from, to));
    }

    // DaTax reads each invoice's delivery address from its row
    [Fact]
    public void DeliveryAddress()
    {
        var address = Run<IEnumerable<IVoucher>>(Connector(typeof(DaTaxImplementation), Lite + ",'ClientNumber':1"), "FetchInvoiceRanges", Ranges(13001, 13001)).Single().DeliveryAddress;
        Assert.Equal("Lager 1 0151 Oslo", $"{address?.Address1} {address?.ZipCode} {address?.City}");
    }

    // open invoices with their remainder
    [Theory]
    [InlineData(typeof(EcsRetailImplementation), Pg, "1001 501 125/125 -")]
    [InlineData(typeof(ZiriusImplementation), Zirius, "6002 701 500/300 -")]
    [InlineData(typeof(ZiriusImplementation), Zirius + ",'ContraEntryTypes':'1,3'", "6002 701 500/300 -")]
    [InlineData(typeof(EasynetbookingImplementation), Enb, "8002 12 1245/1245 -|8003 12 -125/-125 -")]
    [InlineData(typeof(AgroImplementation), Fb, "202400000601003 10001 -75/-75 -|9002 10001 500/300 -")]
    [InlineData(typeof(NextsysFlexiImplementation), Fb, "11001 301 650/650 -")]
    [InlineData(typeof(AssistentFakturaImplementation), Lite, " 51 125 -")]
    [InlineData(typeof(AssistentFakturaImplementation), Lite + ",'StartDate':'2024-07-01T13:00:00'", " 51 125 -")]
    public void FetchOpenInvoices(Type implementation, string settings, string expected)
    {
        Assert.Equal(expected, Invoices(implementation, settings, null, null, open: true));
    }

    // payments, where the connector reads them
    [Theory]
    [InlineData(typeof(ZiriusImplementation), Zirius, 9000, 9999, "9001 701 -1250.4 -|9002 701 -200 -")]
    [InlineData(typeof(EasynetbookingImplementation), Enb, 1, 3, "1 11 -1146 -|3 12 -745 -")]
    [InlineData(typeof(AgroImplementation), Fb, null, null, "202400000601001 10001 -1250 -|202400000601002 10001 -200 -|202400000601003 10001 -75 -")]
    public void FetchPaymentRange(Type implementation, string settings, int? from, int? to, string expected)
    {
        Assert.Equal(expected, Summary(Run<IEnumerable<IVoucher>>(Connector(implementation, settings), "FetchPaymentRanges", Ranges(from, to))));
    }

    // Insoft puts the text before the lines first and the text after them last
    [Fact]
    public void InsoftTextsAroundLines()
    {
        var lines = Run<IEnumerable<IVoucher>>(Connector(typeof(InsoftImplementation), PgOdbc), "FetchInvoiceRanges", Ranges(5001, 5001)).Single().Lines;
        Assert.Equal("Hei Takk", lines.First().Text + " " + lines.Last().Text);
    }

    // Easynetbooking takes each invoice's PDF from the HTTP address in its row
    [Fact]
    public void PrintedInvoiceFromHttp()
    {
        var pdf = new byte[] { 37, 80, 68, 70 };
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:18931/");
            listener.Start();
            listener.BeginGetContext(r =>
            {
                var context = listener.EndGetContext(r);
                context.Response.OutputStream.Write(pdf, 0, context.Request.Url.AbsolutePath == "/8001.pdf" ? pdf.Length : 0);
                context.Response.Close();
            }, null);
            var invoice = Run<IEnumerable<IVoucher>>(Connector(typeof(EasynetbookingImplementation), Enb + ",'GetPrintedInvoices':true"), "FetchInvoiceRanges", Ranges(8001, 8001)).Single();
            Assert.Equal(pdf, invoice.PrintedInvoice.File);
            Assert.Equal("8001.pdf", invoice.PrintedInvoice.Name);
        }
    }

    // SyteVo writes each voucher, its lines wrapped at 65 characters and the debtor's address lines kept apart, to its staging procedures under an id of its own and builds a case of it, a credit note's of type C
    [Fact]
    public void DeliverVouchers()
    {
        var syteVo = Connector(typeof(SyteVoImplementation), Fb + ",'CreditorId':'77'");
        var number = DateTime.Now.Ticks % 100000000;
        var debtor = new Debtor { Number = "42", Name = "O'Neil", Address = new Address { Address1 = "Vei 1", Address2 = "3. etg", ZipCode = "0150", City = "Oslo" } };
        Run<object>(syteVo, "DeliverVouchers", (object)new IVoucher[]
        {
            new Invoice { Number = number, NumberFormatted = number.ToString(), VoucherType = VoucherType.Invoice, Date = new DateTime(2024, 12, 1), Debtor = debtor, Amount = 125,
                Lines = new[] { new InvoiceLine { ProductNumber = "12", Text = new string('x', 70), Quantity = 1, NetUnitPrice = 100, NetAmount = 100, Amount = 125 } } },
            new Invoice { Number = number + 1, NumberFormatted = (number + 1).ToString(), VoucherType = VoucherType.CreditNote, Date = new DateTime(2024, 12, 2), Debtor = debtor, Amount = -250 },
        });
        var rows = Run<DatabaseQueryResultInfo>(syteVo, "ExecuteSqlCommand", new ExecuteSqlCommand { CommandText =
            "SELECT h.FAKTURANR, h.KREDITOR, h.NAVN, h.ADRESSE, s.STARTSAKTYPE, (SELECT LIST(l.LINJENR || ':' || l.TEKST) FROM API_FAKT_OLIN l WHERE l.ID = h.ID) FROM API_FAKT_HODE h JOIN SAK s ON s.API_FAKTID = h.ID WHERE h.FAKTURANR IN (" + number + "," + (number + 1) + ") ORDER BY 1" }).Result;
        Assert.Equal(new[] { $"{number} 77 O'Neil Vei 1 3. etg F 2:{new string('x', 65)},3:xxxxx", $"{number + 1} 77 O'Neil Vei 1 3. etg C " }, rows.Skip(1).Select(r => string.Join(" ", r)));
    }

    // the SQL console and the database server, on one connector of each host; the objects where the provider lists them
    [Theory]
    [InlineData(typeof(EcsRetailImplementation), Pg, "SELECT primaryid, total FROM custord.entity WHERE primaryid < '1003' ORDER BY 1", "5 primaryid,total;1001,125;1002,250 tcp://127.0.0.1:5432 galsarix_ics galsarix_ics")]
    [InlineData(typeof(ZiriusImplementation), Zirius, "SELECT FAKTURANR, KUNDEID FROM faktjournal", "5 FAKTURANR,KUNDEID;6001,701;6002,701 127.0.0.1 galsarix_ics_zirius ")]
    [InlineData(typeof(AgroImplementation), Fb, "SELECT FAKTURANR, FAKTURASUM FROM AG_FAKTURA WHERE FAKTURANR < 9003", "5 FAKTURANR,FAKTURASUM;9001,1250;9002,500 127.0.0.1 /var/lib/firebird/3.0/data/galsarix_ics.fdb ")]
    [InlineData(typeof(PdsImplementation), Lite, "SELECT bilagsnr, belop FROM reskontro", "5 bilagsnr,belop;19001,1500;19009,-1500 /var/lib/galsarix-ics/galsarix_ics.sqlite  ")]
    [InlineData(typeof(PdsImplementation), Lite, "UPDATE poststed SET poststed = 'OSLO' WHERE postnr = '0150'; UPDATE poststed SET poststed = 'Oslo'", "5  /var/lib/galsarix-ics/galsarix_ics.sqlite  ")]
    [InlineData(typeof(PdsImplementation), Lite, "SELECT * FROM no_such_table", "5 System.Data.Odbc.OdbcException (0x80131937): ERROR [HY000] [SQLite]no such table: no_such_table (1) /var/lib/galsarix-ics/galsarix_ics.sqlite  ")]
    public void ExecuteSqlAndDatabaseServer(Type implementation, string settings, string sql, string expected)
    {
        var connector = Connector(implementation, settings);
        var result = Run<DatabaseQueryResultInfo>(connector, "ExecuteSqlCommand", new ExecuteSqlCommand { CommandText = sql, DatabaseQueryResultId = 5 });
        var server = Run<DatabaseServer>(connector, "GetDatabaseServerInformation", new object[] { null });
        Assert.Equal(expected, $"{result.DatabaseQueryResultId} {result.Exception?.Split('\n')[0]}{string.Join(";", result.Result?.Select(r => string.Join(",", r)) ?? new string[0])} " +
            $"{server.Exception}{server.InstanceName} {server.DefaultDatabase} {string.Join(",", server.Databases?.Select(d => d.Name).Where(d => d.StartsWith("galsarix")) ?? new string[0])}");
    }

    [Theory]
    [InlineData(typeof(ZiriusImplementation), Zirius, "6 galsarix_ics_zirius faktjournal,kunde,reskontroposter")]
    [InlineData(typeof(AgroImplementation), Fb, "6 /var/lib/firebird/3.0/data/galsarix_ics.fdb AG_BILAG,AG_BILAG_LINJE,AG_FAKTURA")]
    public void GetDatabaseObjectInformation(Type implementation, string settings, string expected)
    {
        var objects = Run<DatabaseObjectInformation>(Connector(implementation, settings), "GetDatabaseObjectInformation", new GetDatabaseObjectInformationCommand { DatabaseObjectInformationId = 6 });
        Assert.Equal(expected, $"{objects.DatabaseObjectInformationId} {objects.Database} {string.Join(",", objects.Tables.Select(t => t.Name).OrderBy(n => n).Take(3))}");
    }

    // a wrong password and a missing table come back as errors that name the cause, with the password masked
    [Theory]
    [InlineData(typeof(EcsRetailImplementation), "'ConnectionString':'Host=127.0.0.1;Database=galsarix_ics;Username=ics;Password=wrong'", "Failed to connect to database (")]
    [InlineData(typeof(PdsImplementation), PgOdbc, "Failed to fetch invoices")]
    public void FailuresAreReported(Type implementation, string settings, string expected)
    {
        var e = Assert.ThrowsAny<Exception>(() => Invoices(implementation, settings, null, null));
        Assert.StartsWith(expected, e.Message);
        Assert.DoesNotContain("=wrong", e.Message);
    }

    // Rows for the queries a connector sends: each command reads the table whose name its text holds, else the first.
    sealed class Rows : IDbConnection, IDbTransaction
    {
        readonly DataTable[] _tables;
        public readonly List<string> Sql = new List<string>();
        public Rows(params DataTable[] tables) => _tables = tables;
        public string ConnectionString { get; set; } = "Data Source=rows";
        public int ConnectionTimeout => 0;
        public string Database => "rows";
        public ConnectionState State { get; private set; }
        public IDbTransaction BeginTransaction() => this;
        public IDbTransaction BeginTransaction(IsolationLevel il) => this;
        public void ChangeDatabase(string database) { }
        public void Open() => State = ConnectionState.Open;
        public void Close() => State = ConnectionState.Closed;
        public IDbCommand CreateCommand() => new Command(this);
        public void Dispose() { }
        IDbConnection IDbTransaction.Connection => this;
        IsolationLevel IDbTransaction.IsolationLevel => IsolationLevel.ReadCommitted;
        public void Commit() { }
        public void Rollback() { }

        sealed class Command : IDbCommand
        {
            readonly Rows _rows;
            readonly IDbCommand _parameters = new System.Data.SqlClient.SqlCommand();
            public Command(Rows rows) => _rows = rows;
            public string CommandText { get; set; }
            public int CommandTimeout { get; set; }
            public CommandType CommandType { get; set; }
            public IDbConnection Connection { get => _rows; set { } }
            public IDataParameterCollection Parameters => _parameters.Parameters;
            public IDbTransaction Transaction { get; set; }
            public UpdateRowSource UpdatedRowSource { get; set; }
            public void Cancel() { }
            public IDbDataParameter CreateParameter() => _parameters.CreateParameter();
            public void Prepare() { }
            public void Dispose() { }
            public int ExecuteNonQuery() { _rows.Sql.Add(CommandText); return 1; }
            public object ExecuteScalar() { _rows.Sql.Add(CommandText); return null; }
            public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
            public IDataReader ExecuteReader(CommandBehavior behavior)
            {
                _rows.Sql.Add(CommandText);
                return (_rows._tables.FirstOrDefault(t => CommandText.IndexOf(t.TableName, StringComparison.OrdinalIgnoreCase) >= 0) ?? _rows._tables[0]).CreateDataReader();
            }
        }
    }

    // "Name=Columns" then rows of values, all separated by '|' and ',': "U_FAKTURA=InvoiceNumber,Amount|101,125|102,250".
    // Columns named *Date are dates, *Amount, Quantity and Rounding decimals, the rest strings; an empty value is NULL.
    static DataTable Table(string spec)
    {
        var parts = spec.Split('|');
        var head = parts[0].Split('=');
        var table = new DataTable(head.Length > 1 ? head[0] : "");
        foreach (var c in head.Last().Split(','))
            table.Columns.Add(c, c.EndsWith("Date") ? typeof(DateTime) : c.EndsWith("Amount") || c == "Quantity" || c == "Rounding" ? typeof(decimal) : typeof(string));
        foreach (var row in parts.Skip(1))
            table.Rows.Add(row.Split(',').Select((v, i) => v == "" ? DBNull.Value : Convert.ChangeType(v, table.Columns[i].DataType, CultureInfo.InvariantCulture)).ToArray());
        return table;
    }

    // "A=1;B=2" adds columns A and B with those values to every row of Generic
    static string Extra(string columns)
    {
        var pairs = columns.Split(';').Select(c => c.Split('=')).ToArray();
        return string.Join("|", Generic.Split('|').Select((r, i) => r + string.Concat(pairs.Select(p => "," + (i == 0 ? p[0] : p[1])))));
    }

    const string Generic = "InvoiceNumber,CustomerNumber,Name,InvoiceDate,DueDate,Amount,VatAmount,NetAmount,Text,Quantity|101,1,Kunde A,2024-01-10,2024-01-24,125,25,100,Linje,1|102,2,Kunde B,2024-02-10,2024-02-24,250,50,200,Linje,2";

    static object Connector(Type implementation, string settings, Rows rows)
    {
        var connector = Connector(implementation, settings);
        connector.GetType().GetProperty("OverrideConnection").SetValue(connector, rows);
        return connector;
    }

    // the connectors whose database can't run here, through OverrideConnection, with rows for their own queries
    [Theory]
    [InlineData(typeof(Admin123OleDbImplementation), "", Generic, "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(AjourOfficeImplementation), "", "Address1=Gate 1;Address3=0150 Oslo;DeliveryAddress=Lager 2\n0151 Oslo;CustomerId=K12;TransactionId=T34", "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(AposImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(BestValueHipImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(BlAdministrationImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(BravoImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DiOfficeImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DracarImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DuettImplementation), "", "VoucherTypeCode=1", "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DynamicsAxSqlImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DynamicsNavNativeImplementation), ",'GetInvoices':true,'DontGenerateKid':true", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(DynamicsNavSqlImplementation), ",'GetInvoices':true", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(EasyJobImplementation), "", "IdCurrencyTarget=1;IdCurrencyBase=1;InvoiceType=Invoice", "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(ElseImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(ExtensorImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(FutureImplementation), "", Generic, "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(GalsarixFaktura4Implementation), "", Generic, "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(GalsarixFaktura5Implementation), ",'DealerId':7", "fsCreditNote=InvoiceNumber||fsInvoice=InvoiceNumber,CustomerNumber,InvoiceDate,Amount,AddressLabel|101,1,2024-01-10,125,Kunde A\nGate 1\n0150 Oslo", "101 1 125 -")]
    [InlineData(typeof(HandymanImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(IToolsCrmImplementation), ",'TableName':'Ordre'", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(IfsImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(IfsImplementation), ",'UseDomesticCurrency':true", "CurrencyCode=EUR;DomNetAmount=;DomVatAmount=", "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(InfoEasyImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(JobOfficeImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(MamutSqlImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(MidasImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(MultiCaseImplementation), "", "VatApplicableAmount=100", "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(MultiCaseImplementation), "", "VatApplicableAmount=", "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(NtfTakstnokkelenImplementation), ",'CustomerDatabasePath':'D_ADD.MDB'", "TaxBound=1;TaxPercentage=25", "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(PcKasseImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(PowerOfficeImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(PredatorSqlImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(ProtagoImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(SanimalisImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(SapBusinessOneImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(SapBusinessOneImplementation), "", "InvoiceNumber,SourceEntryId,CustomerNumber,InvoiceDate,Amount|101,7,1,2024-01-10,125|101,7,1,2024-01-10,125|101,7,1,2024-01-11,-125|101,9,1,2024-01-12,50", "101 1 125 -|101 1 -125 -|101 1 50 -")]
    [InlineData(typeof(TimpexImplementation), "", Generic, "101 1 125 1|102 2 250 1")]
    [InlineData(typeof(TouchSoftImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(UniMicroImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(UniTransImplementation), "", "Invoice=0\u007f1\u007fNavn\u007fGate 1\u007f\u007f0150\u007fOslo\u007fNO\u007fNorge\u007f9\u007f25\u007f125\u007f12\u007f1010\u007f\u007f\u007f\u007f\u007f\u007f\u007f\u007f\u007f\u007f31.12.2024\u007f\u007f\u007f100", "101 1 125 -|102 2 125 -")]
    [InlineData(typeof(VismaEnterpriseImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(VismaSuperImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(WinHyraImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(WinvaskImplementation), "", "Inifile=KidEnabled|0||f.FNR=" + Generic + "||KREDITNOTA_NR=InvoiceNumber", "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(VismaBusinessImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    [InlineData(typeof(VismaGlobalImplementation), "", Generic, "101 1 125 -|102 2 250 -")]
    public void FetchInvoiceRangeThroughOverrideConnection(Type implementation, string settings, string rows, string expected)
    {
        Assert.Equal(expected, Fetch(implementation, settings, rows));
    }

    static string Fetch(Type implementation, string settings, string rows, string method = "FetchInvoiceRanges", int? from = null, int? to = null, params object[] extenders)
    {
        var connector = Connector(implementation, "'CultureName':'nb-NO'" + settings, new Rows((rows.Contains("|") ? rows : Extra(rows)).Split(new[] { "||" }, StringSplitOptions.None).Select(Table).ToArray()));
        if (extenders.Length > 0) connector.GetType().GetProperty("Extenders").SetValue(connector, extenders);
        return Summary(Run<IEnumerable<IVoucher>>(connector, method, Ranges(from, to)));
    }

    // Visma Business takes the orders it is given (Order and IterativeSendOut) as an order EDI file in the folder of its database
    [Theory]
    [InlineData(VoucherType.Order)]
    [InlineData(VoucherType.IterativeSendOut)]
    public void VismaBusinessDeliversOrdersAsAnEdiFile(VoucherType voucherType)
    {
        var folder = Path.Combine(Path.GetTempPath(), "edi-" + Guid.NewGuid().ToString("N"));
        var connector = Connector(typeof(VismaBusinessImplementation), "'CultureName':'nb-NO','EdiFolderPath':'" + folder + "'", new Rows(Table("OrdLn=OrderNumber,LineNumber,Quantity"), Table("Unit=Un,Descr|1,stk")));
        Run<object>(connector, "DeliverVouchers", (object)new IVoucher[] { new Invoice { Number = 5001, NumberFormatted = "5001", VoucherType = voucherType, Date = new DateTime(2024, 12, 1), Debtor = new Debtor { Number = "42" },
            Lines = new[] { new InvoiceLine { ProductNumber = "A1", Text = "Vare", Quantity = 2, NetUnitPrice = 50 } } } });
        Assert.Contains("5001", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "rows"), "*.edi", SearchOption.AllDirectories).Single()));
        Directory.Delete(folder, true);
    }

    // IFS in domestic currency mode gives a foreign invoice its domestic amounts under the domestic currency code set
    [Fact]
    public void IfsGivesAForeignInvoiceTheDomesticCurrencySet()
    {
        var connector = Connector(typeof(IfsImplementation), "'CultureName':'nb-NO','DomesticCurrencyCode':'SEK','UseDomesticCurrency':true", new Rows(Table(Extra("CurrencyCode=EUR;DomNetAmount=80;DomVatAmount=20"))));
        var invoice = Run<IEnumerable<IVoucher>>(connector, "FetchInvoiceRanges", Ranges(null, null)).First();
        Assert.Equal("SEK 100", invoice.Currency + " " + invoice.Amount);
    }

    // Visma Business numbers the order attachments that lack a source entry id one after another
    [Fact]
    public void VismaBusinessNumbersAttachmentsWithoutSourceEntryIdOneAfterAnother()
    {
        var command = VismaBusinessImplementation.InsertAttachmentSqlQuery(new System.Data.SqlClient.SqlCommand(), 5001, new[] {
            new Galsarix.Ics.FileFormats.Attachment(new byte[] { 1 }, "a.pdf", "application/pdf"), new Galsarix.Ics.FileFormats.Attachment(new byte[] { 2 }, "b.pdf", "application/pdf") }, new VismaBusinessSettings(), "db");
        Assert.Equal("1 2", string.Join(" ", System.Text.RegularExpressions.Regex.Matches(command.CommandText, @"AND \[AttNo\] = (\d+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value)));
    }

    // what is read is kept only inside the range, from the start date and up to the maximum rows, whatever the query holds
    [Theory]
    [InlineData("", null, null, "101 1 125 -|102 2 250 -")]
    [InlineData("", 102, null, "102 2 250 -")]
    [InlineData("", null, 101, "101 1 125 -")]
    [InlineData(",'StartDate':'2024-02-01'", null, null, "102 2 250 -")]
    [InlineData(",'MaximumRows':1", null, null, "101 1 125 -")]
    public void RangesAndFilters(string settings, int? from, int? to, string expected)
    {
        Assert.Equal(expected, Fetch(typeof(MidasImplementation), settings, Generic, from: from, to: to));
    }

    // a source that needs first and last of the same digit count gets one query per digit count
    [Fact]
    public void RangeIsSplitByDigitCount()
    {
        var rows = new Rows(Table(Generic));
        Run<IEnumerable<IVoucher>>(Connector(typeof(VismaEnterpriseImplementation), "", rows), "FetchInvoiceRanges", Ranges(50, 1200));
        Assert.Equal(new[] { "50 99", "100 999", "1000 1200" }, rows.Sql.Select(q => string.Join(" ", System.Text.RegularExpressions.Regex.Matches(q, @"[<>]= '(\d+)'").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value))));
    }

    // a zero-padded range ("0501-0600") is compared like the text column, its leading zeros stripped
    [Fact]
    public void ZeroPaddedRange()
    {
        var rows = new Rows(Table(Extra("VoucherTypeCode=1")));
        Run<IEnumerable<IVoucher>>(Connector(typeof(DuettImplementation), "", rows), "FetchInvoiceRanges", new List<Range> { new Range(501, 600, "{0:0000}") });
        Assert.Equal("3 501 600", string.Join(" ", System.Text.RegularExpressions.Regex.Matches(rows.Sql.Single(), @"\) = (\d+)|[<>]= '(\d+)'").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value)));
    }

    // the open invoices of Future include those with no payment yet
    [Fact]
    public void FutureOpenInvoicesWithoutPayments()
    {
        var rows = new Rows(Table(Extra("Remainder=125")));
        Run<IEnumerable<IVoucher>>(Connector(typeof(FutureImplementation), "", rows), "FetchOpenInvoices", Ranges(null, null));
        Assert.Contains("AND ISNULL(b.PaidAmount, 0) <> (o.OR_SUM_INKL_MVA + o.OR_SUM_OREAVR)", rows.Sql.First());
    }

    // Dynamics AX's maximum rows limit the invoices, not the lines of the invoices read
    [Fact]
    public void DynamicsAxLinesAreNotLimited()
    {
        var rows = new Rows(Table(Generic));
        Run<IEnumerable<IVoucher>>(Connector(typeof(DynamicsAxSqlImplementation), "'CultureName':'nb-NO','Version':'2009','GetInvoiceLines':true,'MaximumRows':1", rows), "FetchInvoiceRanges", Ranges(null, null));
        Assert.DoesNotContain("TOP", rows.Sql.Single(q => q.Contains("CustInvoiceTrans")));
    }

    // open invoices keep their remainder and get lines only when an extender asks for them; Dynamics NAV without
    // transactions asks its query builder for the open invoices and their remainder
    [Theory]
    [InlineData(typeof(GalsarixFaktura4Implementation), "", "Remainder=50", false, "101 1 125/50 -|102 2 250/50 -")]
    [InlineData(typeof(GalsarixFaktura4Implementation), "", "Remainder=50", true, "101 1 125/50 1|102 2 250/50 1")]
    [InlineData(typeof(DynamicsNavSqlImplementation), ",'GetInvoices':true", "remainderdetails=InvoiceNumber,CustomerNumber,Amount,Remainder|101,1,125,50||" + Generic, false, "101 1 125/50 -")]
    public void OpenOnly(Type implementation, string settings, string rows, bool alwaysFetchLines, string expected)
    {
        Assert.Equal(expected, Fetch(implementation, settings, rows, "FetchOpenInvoices", extenders: alwaysFetchLines ? new object[] { new AlwaysFetchInvoiceLinesExtender() } : new object[0]));
    }

    const string Lines = "fbsiLicense=InvoiceNumber,Text,NetAmount,VatAmount,Amount,SalesAccount,DepartmentCode|101,A,100,25,125,3000,D1|101,B,40,0,40,3100,D1|101,C,10,2.5,12.5,3000,D1||fbsiCompanyProfile=";

    // lines go to their invoice; totals are grouped by VAT rate and account, with a rounding line for a difference under 1
    [Theory]
    [InlineData("InvoiceNumber,CustomerNumber,Amount|101,1,177.90", "3000:110+27.5|3100:40+0|:0.4 D1")]
    [InlineData("InvoiceNumber,CustomerNumber,Amount|101,1,177.50", "3000:110+27.5|3100:40+0 D1")]
    [InlineData("InvoiceNumber,CustomerNumber,Amount|101,1,180", " D1")]
    public void LinesAndTotals(string header, string expected)
    {
        var connector = Connector(typeof(GalsarixFaktura4Implementation), "'CultureName':'nb-NO'", new Rows((Lines + header).Split(new[] { "||" }, StringSplitOptions.None).Select(Table).ToArray()));
        var invoice = Run<IEnumerable<IVoucher>>(connector, "FetchInvoiceRanges", Ranges(null, null)).Single();
        Assert.Equal(3, invoice.Lines.Count());
        Assert.Equal(expected, string.Join("|", invoice.Totals?.Select(t => t.GeneralLedgerAccount + ":" + ((t.Rounding ?? 0) + (t.NetAmount ?? 0)).ToString("0.##", CultureInfo.InvariantCulture) + (t.VatAmount == null ? "" : "+" + t.VatAmount.Value.ToString("0.##", CultureInfo.InvariantCulture))) ?? new string[0]) + " " + invoice.DepartmentCode);
    }

    // payments: the amount turns sign, and read rows are kept only inside the range and from the start date;
    // PowerOffice numbers each day's payments by the date and a counter
    [Theory]
    [InlineData(typeof(VismaEnterpriseImplementation), "", null, null, "7001 1 -500 -|7002 2 -20 -")]
    [InlineData(typeof(VismaEnterpriseImplementation), ",'StartDate':'2024-03-02'", null, null, "7002 2 -20 -")]
    [InlineData(typeof(VismaEnterpriseImplementation), "", 7002, null, "7002 2 -20 -")]
    [InlineData(typeof(PowerOfficeImplementation), "", null, null, "240301001 1 -500 -|240305001 2 -20 -")]
    public void Payments(Type implementation, string settings, int? from, int? to, string expected)
    {
        Assert.Equal(expected, Fetch(implementation, settings,
            "U_LINBILAG=PaymentNumber,CustomerNumber,PaymentDate,Amount|7001,1,2024-03-01,500|7002,2,2024-03-05,20", "FetchPaymentRanges", from, to));
    }

    // debtors, where the connector reads them: kept inside the range, each one a voucher of its own
    [Theory]
    [InlineData(typeof(MultiCaseImplementation), null, "CustomerNumber,Name,DebtorDateCreated|501,A,2024-01-01|502,B,2024-01-02", "501 501 0 -|502 502 0 -")]
    [InlineData(typeof(MultiCaseImplementation), 502, "CustomerNumber,Name,DebtorDateCreated|501,A,2024-01-01|502,B,2024-01-02", "502 502 0 -")]
    [InlineData(typeof(VismaBusinessImplementation), null, "CustomerNumber,Name,DebtorDateModified,DebtorTimeModified|501,A,20240101,930", "501 501 0 -")]
    public void FetchDebtorRange(Type implementation, int? from, string rows, string expected)
    {
        var connector = Connector(implementation, "'CultureName':'nb-NO'", new Rows(Table(rows)));
        Assert.Equal(expected, Summary(Run<IEnumerable<IVoucher>>(connector, "FetchDebtorRanges", Ranges(from, null), null)));
    }

    // MultiCase takes open entries into its ledger with the debtor's name cut to 15 characters, an apostrophe kept whole
    [Fact]
    public void MultiCaseOpenEntryNameWithAnApostrophe()
    {
        var rows = new Rows(Table("vOkoService=IsTransferring|0"));
        Run<object>(Connector(typeof(MultiCaseImplementation), "'CultureName':'nb-NO','ImportServiceId':1", rows), "DeliverVouchers", (object)new IVoucher[] { new Invoice { Number = 101, NumberFormatted = "101",
            VoucherType = VoucherType.Invoice, Date = new DateTime(2024, 1, 10), Amount = 125, Debtor = new Debtor { Number = "1", Name = "Ola Nordmann D'Angelo" } } });
        Assert.Contains("'Ola Nordmann D''',", string.Join("\n", rows.Sql));
    }

    // the extender hooks: each one sees and may change what the connector reads
    [Fact]
    public void ExtenderHooks()
    {
        var hooks = new Hooks();
        Assert.Equal("101 1x 125 0|102 2x 250 0", Fetch(typeof(GalsarixFaktura4Implementation), "", Generic, extenders: hooks));
        Assert.Equal("Connected Command Debtor GetInvoice Debtor GetInvoice Line Line Filter", string.Join(" ", hooks.Calls));
        hooks.Calls.Clear();
        Assert.Equal("7001 1x -500 -", Fetch(typeof(VismaEnterpriseImplementation), "", "U_LINBILAG=PaymentNumber,CustomerNumber,Amount|7001,1,500|7002,2,20", "FetchPaymentRanges", extenders: hooks));
        Assert.Equal("PaymentsCommand Debtor Debtor PostProcess", string.Join(" ", hooks.Calls));
    }

    sealed class Hooks : IDbConnectedExtender, IFetchInvoiceCommandExtender, IGetDebtorExtender, IGetInvoiceExtender, IGetInvoiceLineExtender, IFilterInvoicesExtender, IFetchPaymentsCommandExtender, IPostProcessPaymentsExtender
    {
        public readonly List<string> Calls = new List<string>();
        public void OnConnected(IDbConnection connection, IDbTransaction transaction) => Calls.Add("Connected");
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range) { Calls.Add("Command"); return original; }
        public Debtor GetDebtor(Debtor debtor, IDataReader reader, bool includeAddress, bool allowEmptyNumber) { Calls.Add("Debtor"); debtor.Number += "x"; return debtor; }
        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range) { Calls.Add("GetInvoice"); return invoice; }
        public InvoiceLine GetInvoiceLine(InvoiceLine invoiceLine, IDataReader reader) { Calls.Add("Line"); return null; }
        public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly) { Calls.Add("Filter"); return invoices; }
        public IDbCommand GetPaymentsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, Range range) { Calls.Add("PaymentsCommand"); return original; }
        public Invoice[] PostProcessPayments(Invoice[] payments) { Calls.Add("PostProcess"); return payments.Take(1).ToArray(); }
    }
}
