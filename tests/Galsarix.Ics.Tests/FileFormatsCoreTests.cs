using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Unity;
using Unity.Resolution;
using Xunit;

public class FileFormatsCoreTests
{
    /// <summary>
    /// A reader reached the way the file sources reach it: by its configured type name, accepted
    /// only with a FileFormatType, built by the container with the code page's encoding.
    /// </summary>
    private static T CreateReader<T>(string typeName, FileFormatType expected)
    {
        var type = Type.GetType("Galsarix.Ics.FileFormats." + typeName + ", Galsarix.Ics.FileFormats", true);
        Assert.Equal(expected, type.GetFileFormatType());
        return (T)new UnityContainer().Resolve(type, new DependencyOverride(typeof(Encoding), Encoding.GetEncoding(850)));
    }

    private static MemoryStream Text(string text) => new MemoryStream(Encoding.GetEncoding(850).GetBytes(text));

    [Fact]
    public void CsvLedgerTransactionsMakeBalancedVouchers()
    {
        var reader = CreateReader<GenericCsvLedgerTransactionsFileReader>(nameof(GenericCsvLedgerTransactionsFileReader), FileFormatType.CommaSeparatedValues);
        reader.AccountNumberColumn = 0;
        reader.AmountColumn = 1;
        reader.VoucherNumberColumn = 2;
        reader.DateColumn = 3;
        reader.DateFormat = "yyyy-MM-dd";

        var voucher = reader.Read(Text("Konto;Beløp;Bilag;Dato\n1920;125.50;7;2026-01-31\n3000;-125.50;7;2026-01-31\n")).Single();

        Assert.Equal("7", voucher.NumberFormatted);
        Assert.Equal(new[] { ("1920", 125.50m), ("3000", -125.50m) }, voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.GetAmount())));
        Assert.Throws<Exception>(() => reader.Read(Text("Konto;Beløp;Bilag;Dato\n1920;125.50;7;2026-01-31\n")).ToList());
    }

    /// <summary>
    /// Invoices written by the Excel writer come back through both Excel readers: the worksheet
    /// one and the ExcelDataReader one.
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

        var reader = CreateReader<IInvoiceFileReader>(readerName, FileFormatType.Excel);
        var read = reader.Read(new MemoryStream(stream.ToArray())).Single();

        Assert.Equal(("10042", 1250m, "100426", written.Date, written.DateDue), (read.NumberFormatted, read.Amount, read.Kid, read.Date, read.DateDue));
        Assert.Equal(("501", "Fjordkraft Test AS", "Oslo"), (read.Debtor.Number, read.Debtor.Name, read.Debtor.Address.City));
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
