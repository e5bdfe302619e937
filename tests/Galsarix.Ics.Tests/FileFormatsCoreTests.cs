using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Property = Galsarix.Ics.ServiceContracts.Property;
using Unity;
using Xunit;

public class FileFormatsCoreTests
{
    /// <summary>
    /// A reader reached the way the file sources reach it: by its configured type name and JSON
    /// settings, through FileInvoiceReader.
    /// </summary>
    private static IInvoiceFileReader CreateReader(string typeName, params (string Name, string Json)[] settings) =>
        FileInvoiceReader.CreateFileReader(new UnityContainer(), "Galsarix.Ics.FileFormats." + typeName + ", Galsarix.Ics.FileFormats", null,
            settings.Select(p => new Property(p.Name, p.Json)).ToArray());

    private static MemoryStream Text(string text) => new MemoryStream(Encoding.GetEncoding(850).GetBytes(text));

    [Fact]
    public void CsvLedgerTransactionsMakeBalancedVouchers()
    {
        var reader = CreateReader(nameof(GenericCsvLedgerTransactionsFileReader),
            ("AccountNumberColumn", "0"), ("AmountColumn", "1"), ("VoucherNumberColumn", "2"), ("DateColumn", "3"), ("DateFormat", "\"yyyy-MM-dd\""));

        var voucher = reader.Read(Text("Konto;Beløp;Bilag;Dato\n1920;125.50;7;2026-01-31\n3000;-125.50;7;2026-01-31\n")).Single();

        Assert.Equal("7", voucher.NumberFormatted);
        Assert.Equal(new[] { ("1920", 125.50m), ("3000", -125.50m) }, voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.GetAmount())));
        Assert.Throws<Exception>(() => reader.Read(Text("Konto;Beløp;Bilag;Dato\n1920;125.50;7;2026-01-31\n")).ToList());
    }

    // Each voucher takes the date and KID of its own rows, not the latest date or the KIDs of the whole file.
    [Fact]
    public void CsvLedgerTransactionVouchersKeepTheirOwnDateAndKid()
    {
        var reader = CreateReader(nameof(GenericCsvLedgerTransactionsFileReader),
            ("AccountNumberColumn", "0"), ("AmountColumn", "1"), ("VoucherNumberColumn", "2"), ("DateColumn", "3"), ("KidColumn", "4"), ("DateFormat", "\"yyyy-MM-dd\""));

        var vouchers = reader.Read(Text("Konto;Beløp;Bilag;Dato;KID\n1500;100;7;2026-01-31;0010015\n3000;-100;7;2026-01-31;\n1500;50;8;2026-02-14;0010023\n3000;-50;8;2026-02-14;\n")).ToList();

        Assert.Equal(new[] { ("7", new DateTime(2026, 1, 31), "0010015"), ("8", new DateTime(2026, 2, 14), "0010023") }, vouchers.Select(v => (v.NumberFormatted, v.Date, v.Kid)));
    }

    /// <summary>
    /// The debtor's name joins its two name columns; an empty second column adds no blank.
    /// </summary>
    [Fact]
    public void CsvInvoiceDebtorNameJoinsItsColumns()
    {
        var reader = CreateReader(nameof(GenericCsvFileReader),
            ("InvoiceNumberColumn", "0"), ("AmountColumn", "1"), ("CustomerNameColumn", "2"), ("CustomerNameColumn2", "3"), ("DoNotRequireDate", "true"));

        Assert.Equal("Tromsø Tre AS", reader.Read(Text("1001;125;Tromsø Tre AS;\n")).Single().Debtor.Name);
    }

    /// <summary>
    /// Splitting without trimming gives the fields without their delimiters.
    /// </summary>
    [Fact]
    public void SplitCsvWithoutTrimGivesTheFieldsWithoutDelimiters()
    {
        Assert.Equal(new[] { "a", "b", "c" }, "a;b;c".SplitCsv(trim: false));
    }

    /// <summary>
    /// Invoices written by the Excel writer come back through the worksheet reader (both go
    /// through the Infragistics stand-in) and through the ExcelDataReader reader.
    /// </summary>
    [Theory]
    [InlineData("GenericExcelInvoiceFileReader")]
    [InlineData("GenericExcel2007InvoiceFileReader")]
    public void ExcelInvoicesRoundTrip(string readerName)
    {
        var written = new Voucher
        {
            VoucherType = VoucherType.Invoice,
            NumberFormatted = "10042",
            Date = new DateTime(2026, 1, 31),
            DateDue = new DateTime(2026, 2, 14),
            Currency = "NOK",
            Amount = 1250m,
            Kid = "100426",
            Debtor = new Debtor { Number = "501", Name = "Fjordkraft Test AS", Address = new Address { Address1 = "Storgata 1", ZipCode = "0150", City = "Oslo" } }
        };
        var stream = new MemoryStream();
        new ExcelInvoiceFileWriter().Write(stream, new IVoucher[] { written });

        var read = CreateReader(readerName).Read(new MemoryStream(stream.ToArray())).Single();

        Assert.Equal(("10042", 1250m, "100426", written.Date, written.DateDue), (read.NumberFormatted, read.Amount, read.Kid, read.Date, read.DateDue));
        Assert.Equal(("501", "Fjordkraft Test AS", "Oslo"), (read.Debtor.Number, read.Debtor.Name, read.Debtor.Address.City));
    }

    /// <summary>
    /// An .xlsx sheet of the given rows, through the Infragistics stand-in.
    /// </summary>
    private static MemoryStream Xlsx(params object[][] rows)
    {
        var workbook = new Infragistics.Documents.Excel.Workbook(Infragistics.Documents.Excel.WorkbookFormat.Excel2007);
        var sheet = workbook.Worksheets.Add("Ark1");
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Rows[r].Cells[c].Value = rows[r][c];
        var stream = new MemoryStream();
        workbook.Save(stream);
        return new MemoryStream(stream.ToArray());
    }

    private static readonly object[][] SheetWithTitleHeaderAndFooter =
    {
        new object[] { "Januar 2026" },
        new object[] { "Nummer", "Dato", "Beløp" },
        new object[] { "1001", new DateTime(2026, 1, 30), 125 },
        new object[] { "1002", new DateTime(2026, 1, 31), 250 },
        new object[] { "Sum", null, 375 }
    };

    /// <summary>
    /// With a footer, the rows before the header are skipped as without one, and the last row is not read as data.
    /// </summary>
    [Fact]
    public void Excel2007InvoicesSkipTheFooter()
    {
        var reader = CreateReader(nameof(GenericExcel2007InvoiceFileReader),
            ("StartRowIndex", "2"), ("HasFooter", "true"), ("InvoiceNumberColumn", "0"), ("InvoiceDateColumn", "1"), ("AmountColumn", "2"));

        var vouchers = reader.Read(Xlsx(SheetWithTitleHeaderAndFooter));

        Assert.Equal(new[] { ("1001", 125m), ("1002", 250m) }, vouchers.Select(v => (v.NumberFormatted, v.Amount)));
    }

    /// <summary>
    /// Project costs on the same sheet: the rows before the header are skipped as without a footer, and the footer is
    /// not read as a cost.
    /// </summary>
    [Fact]
    public void ProjectCostExcelSkipsTheFooter()
    {
        var reader = CreateReader(nameof(ProjectCostExcelFileReader),
            ("StartRowIndex", "2"), ("HasFooter", "true"), ("ProjectCodeColumn", "0"), ("DateColumn", "1"), ("AmountColumn", "2"),
            ("DebitAccountNumber", "\"4000\""), ("CreditAccountNumber", "\"5000\""), ("CurrencyCode", "\"NOK\""));

        var vouchers = reader.Read(Xlsx(SheetWithTitleHeaderAndFooter));

        Assert.Equal(new[] { ("20260130", "1001", 125m), ("20260131", "1002", 250m) },
            vouchers.Select(v => (v.NumberFormatted, v.LedgerTransactions.First().ProjectCode, v.LedgerTransactions.First().GetAmount())));
    }

    /// <summary>
    /// An invoice's ledger transactions written as GBAT10 lines come back as one voucher: the
    /// customer ledger line, carrying both lines. The ledger type depends on the culture's region.
    /// </summary>
    [Fact]
    public void Gbat10TransactionsRoundTrip()
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO");
        try
        {
            var debtor = new Debtor { Number = "10001", Name = "Fjordkraft Test AS", Address = new Address { Address1 = "Storgata 1", ZipCode = "0150", City = "Oslo" } };
            var date = new DateTime(2026, 1, 31);
            var stream = new MemoryStream();
            new Gbat10FileWriter().WriteTransactions(stream, new ILedgerTransaction[]
            {
                new LedgerTransaction { LedgerType = LedgerType.Debtor, AccountNumber = "10001", Debtor = debtor, Debit = 1250m, InvoiceNumber = "10042", VoucherNumber = "10042", VoucherTypeCode = "1", Date = date, Kid = "100426", Properties = new Dictionary<string, string>() },
                new LedgerTransaction { LedgerType = LedgerType.GeneralLedger, AccountNumber = "3000", Credit = 1250m, InvoiceNumber = "10042", VoucherNumber = "10042", VoucherTypeCode = "1", Date = date, Properties = new Dictionary<string, string>() }
            });

            var voucher = CreateReader("Gbat10FileReader").Read(new MemoryStream(stream.ToArray())).Single();

            Assert.Equal(("10042", 1250m, "10001", "Fjordkraft Test AS"), (voucher.NumberFormatted, voucher.Amount, voucher.Debtor.Number, voucher.Debtor.Name));
            Assert.Equal(new[] { 1250m, -1250m }, voucher.LedgerTransactions.Select(t => t.GetAmount()));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// An Invoice60 document: attachments carry fileName, type and mimeCode attributes, the VAT its code attribute.
    /// </summary>
    [Fact]
    public void VismaXmlInvoiceIsRead()
    {
        const string xml = "<Invoice xmlns=\"http://www.vismasoftware.com/EDI/Schemas/Invoice60\"><Invoicee><ID>501</ID><Name>Fjordkraft Test AS</Name><PostOffice>Oslo</PostOffice></Invoicee>" +
                           "<InvoiceDocuments><Attachments><Attachment fileName=\"10042.pdf\" type=\"Invoice\" mimeCode=\"application/pdf\">JVBERg==</Attachment></Attachments></InvoiceDocuments>" +
                           "<InvoiceNumber>10042</InvoiceNumber><InvoiceDate>2026-01-31</InvoiceDate><PaymentDate>2026-02-14</PaymentDate>" +
                           "<OrderInfo><DetailLines><DetailLine><Item><SuppliersArticleNo>A1</SuppliersArticleNo><UnitNetPrice>500</UnitNetPrice>" +
                           "<UnitQtyOrdered>2</UnitQtyOrdered><UnitQtyDelivered>2</UnitQtyDelivered><NetAmount>1000</NetAmount></Item></DetailLine></DetailLines>" +
                           "<OrderDate>2026-01-30</OrderDate><SuppliersOrderNo>7</SuppliersOrderNo></OrderInfo><VAT code=\"3\"><VATAmount>250</VATAmount></VAT>" +
                           "<Currency><CurrencyCode>NOK</CurrencyCode></Currency><TotalAmountInclVAT>1250</TotalAmountInclVAT><TotalAmountExclVAT>1000</TotalAmountExclVAT><CID>100426</CID></Invoice>";

        var invoice = CreateReader("VismaXmlFileReader").Read(Text(xml)).Single();

        Assert.Equal(("10042", 1250m, 1000m, "100426", "501", "7"), (invoice.NumberFormatted, invoice.Amount, invoice.NetAmount, invoice.Kid, invoice.Debtor.Number, invoice.OrderNumber));
        Assert.Equal(("A1", 2m, 1000m), invoice.Lines.Select(l => (l.ProductNumber, l.Quantity.Value, l.NetAmount.Value)).Single());
        Assert.Equal(("10042.pdf", "application/pdf", "3"), (invoice.PrintedInvoice.Name, invoice.PrintedInvoice.ContentType, invoice.Properties["VismaXml.VAT.Code"]));
    }

    /// <summary>
    /// An Invoice60 document whose only attachment is an extra file is read, with no printed invoice.
    /// </summary>
    [Fact]
    public void VismaXmlInvoiceWithOnlyAnExtraAttachmentIsRead()
    {
        const string xml = "<Invoice xmlns=\"http://www.vismasoftware.com/EDI/Schemas/Invoice60\"><Invoicee><ID>501</ID><Name>Fjordkraft Test AS</Name></Invoicee>" +
                           "<InvoiceDocuments><Attachments><Attachment fileName=\"timer.pdf\" type=\"Other\" mimeCode=\"application/pdf\">JVBERg==</Attachment></Attachments></InvoiceDocuments>" +
                           "<InvoiceNumber>10042</InvoiceNumber><InvoiceDate>2026-01-31</InvoiceDate><PaymentDate>2026-02-14</PaymentDate>" +
                           "<OrderInfo><DetailLines><DetailLine><Item><SuppliersArticleNo>A1</SuppliersArticleNo><UnitNetPrice>500</UnitNetPrice>" +
                           "<UnitQtyOrdered>2</UnitQtyOrdered><UnitQtyDelivered>2</UnitQtyDelivered><NetAmount>1000</NetAmount></Item></DetailLine></DetailLines></OrderInfo>" +
                           "<Currency><CurrencyCode>NOK</CurrencyCode></Currency><TotalAmountInclVAT>1250</TotalAmountInclVAT><TotalAmountExclVAT>1000</TotalAmountExclVAT></Invoice>";

        var invoice = CreateReader("VismaXmlFileReader").Read(Text(xml)).Single();

        Assert.Equal(("10042", 1250m), (invoice.NumberFormatted, invoice.Amount));
        Assert.Null(invoice.PrintedInvoice);
        Assert.Equal("timer.pdf", invoice.Attachments.Single().Name);
    }

    [Fact]
    public void CremulPaymentsAreRead()
    {
        const string cremul = "UNA:+.? 'UNB+UNOC:3+00810506482+00987654321+260131:1200+1'UNH+1+CREMUL:D:96A:UN'BGM+435+1'" +
                              "LIN+1'MOA+60:100.00:NOK'FII+BF+12345678903'SEQ++1'DTM+203:20260130:102'FII+OR+98765432109'" +
                              "MOA+60:100.00:NOK'UNT+10+1'UNZ+1+1'";

        var payment = (ICreditorPayment)new CremulPaymentFileReader().Read(Text(cremul)).Single();

        Assert.Equal((-100m, "NOK", "98765432109", "12345678903"), (payment.Amount, payment.Currency, payment.BankAccountNumber, payment.CreditorBankAccountNumber));
        Assert.Equal(new DateTime(2026, 1, 30), payment.PostingDate);
    }

    // A CREMUL amount has the file's decimal mark, whatever the culture of the machine.
    [Fact]
    public void CremulAmountsAreReadInANorwegianCulture()
    {
        const string cremul = "UNA:+.? 'UNB+UNOC:3+00810506482+00987654321+260131:1200+1'UNH+1+CREMUL:D:96A:UN'BGM+435+1'" +
                              "LIN+1'MOA+60:1250.50:NOK'FII+BF+12345678903'SEQ++1'DTM+203:20260130:102'FII+OR+98765432109'" +
                              "MOA+60:1250.50:NOK'UNT+10+1'UNZ+1+1'";

        using (new ThreadCultureOverride(new CultureInfo("nb-NO")))
            Assert.Equal(-1250.50m, new CremulPaymentFileReader().Read(Text(cremul)).Single().Amount);
    }

    /// <summary>
    /// A generated interest note takes its number from the interest note range, not from the creditor number.
    /// </summary>
    [Fact]
    public void TestDataInterestNoteTakesItsNumberFromItsRange()
    {
        var invoice = new Voucher { NumberFormatted = "1001", VoucherType = VoucherType.Invoice, Date = new DateTime(2026, 1, 31), Amount = 1000m, Debtor = new Debtor { Number = "42" } };
        var options = new TestDataGeneratorOptions { CreditorNumber = "7", InterestNoteNumberRange = new Galsarix.Ics.ServiceContracts.Range(500, 599) };

        Assert.Equal("500", TestDataGenerator.GenerateInterestNote(invoice, options).NumberFormatted);
    }

    /// <summary>
    /// With two accounts of the requested VAT class, the sales posting goes to the first of them.
    /// </summary>
    [Fact]
    public void TestDataSalesPostingTakesTheFirstAccountOfItsVatClass()
    {
        var invoice = new Voucher { NumberFormatted = "1001", Amount = 100m, Debtor = new Debtor { Number = "42" } };

        Assert.Equal("1901", TestDataGenerator.GetLedgerTransactions(new TestDataGeneratorOptions(), invoice, VatClass.Tax0)[1].AccountNumber);
    }

    [Fact]
    public void OcrPaymentsAreWrittenInFixedFieldRecords()
    {
        var payment = new Voucher
        {
            VoucherType = VoucherType.Payment,
            Amount = -99.95m,
            Date = new DateTime(2026, 1, 31),
            Kid = "100426",
            CreditorBankAccountNumber = "12345678903",
            Properties = new Dictionary<string, string>()
        };
        var stream = new MemoryStream();
        new OcrPaymentFileWriter().Write(stream, new IVoucher[] { payment });

        var lines = Encoding.ASCII.GetString(stream.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.All(lines, l => Assert.Equal(80, l.Length));
        Assert.Equal(new[] { "NY000010", "NY090020", "NY091330", "NY091331", "NY090088", "NY000089" }, lines.Select(l => l.Substring(0, 8)));
        Assert.Contains("12345678903", lines[1]);
        Assert.Equal("9995", lines[2].Substring(32, 17).TrimStart('0'));
    }
}
