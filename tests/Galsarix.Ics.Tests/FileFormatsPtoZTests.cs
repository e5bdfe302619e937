// Tests of the file formats in the FileFormats subfolders Peppol to ZenmetroFinsight: one per format family, on a
// small sample laid out by the records' own field positions, through the program's own reader or writer.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Unity;
using Xunit;

public class FileFormatsPtoZTests
{
    /// <summary>
    /// A reader made as the file connectors make it: by FileInvoiceReader from its configured type name.
    /// </summary>
    static IInvoiceFileReader Reader<T>(params string[] settings) =>
        Galsarix.Ics.Client.Files.FileInvoiceReader.CreateFileReader(new UnityContainer(), typeof(T).FullName + ", Galsarix.Ics.FileFormats", 1252,
            Enumerable.Range(0, settings.Length / 2).Select(i => new Galsarix.Ics.ServiceContracts.Property(settings[2 * i], settings[2 * i + 1])).ToArray());

    static Stream In(string text) => new MemoryStream(Encoding.GetEncoding(1252).GetBytes(text));

    /// <summary>
    /// A fixed-width record of the length, with each text at its 1-based position.
    /// </summary>
    static string Rec(int length, params object[] fields)
    {
        var chars = new string(' ', length).ToCharArray();
        for (var i = 0; i < fields.Length; i += 2)
            ((string)fields[i + 1]).CopyTo(0, chars, (int)fields[i] - 1, ((string)fields[i + 1]).Length);
        return new string(chars);
    }

    /// <summary>
    /// A separated line of the column count, with each text at its 0-based column.
    /// </summary>
    static string Csv(int columns, char separator, params object[] fields)
    {
        var cells = new string[columns];
        for (var i = 0; i < fields.Length; i += 2)
            cells[(int)fields[i]] = (string)fields[i + 1];
        return string.Join(separator.ToString(), cells);
    }

    [Fact]
    public void PredatorSettlementGivesOnePaymentVoucherPerDate()
    {
        var reader = Reader<Galsarix.Ics.FileFormats.Predator.PredatorSettlementFileReader>("CreditorNumber", "'123'", "PaymentAccountNumber", "'1920'", "InterestAccountNumber", "'8050'");
        var file = Rec(107, 1, "0001231001", 27, "42", 58, "20260131000000012550000000000500") + "\r\n"
                   + Rec(107, 1, "0001231002", 27, "43", 58, "20260131000000002000000000000000");

        var voucher = Assert.Single(reader.Read(In(file)));

        Assert.Equal(("260131", 150.50m), (voucher.NumberFormatted, voucher.Amount));
        Assert.Equal(new[] { ("42", 125.50m, 0m), ("8050", 5m, 0m), ("43", 20m, 0m), ("1920", 0m, 150.50m) },
            voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.Credit, t.Debit)));
    }

    [Fact]
    public void PrinectBusinessManagerGroupsLinesByVoucherAndSignsCreditNotes()
    {
        var file = string.Join("\n", "header",
            Csv(44, ';', 0, "5001", 1, "31.01.2026", 5, "42", 6, "Fjord AS", 30, "Plakat", 35, "100,00", 36, "25,00", 41, "Invoice"),
            Csv(44, ';', 0, "5001", 1, "31.01.2026", 5, "42", 30, "Frakt", 35, "20,00", 36, "5,00", 41, "Invoice"),
            Csv(44, ';', 0, "5002", 1, "01.02.2026", 5, "42", 30, "Plakat", 35, "40,00", 36, "10,00", 41, "Credit Note"));

        var vouchers = Reader<Galsarix.Ics.FileFormats.PrinectBusinessManager.PrinectBusinessManagerFileReader>().Read(In(file)).ToList();

        Assert.Equal(new[] { ("5001", 150m, 2), ("5002", -50m, 1) }, vouchers.Select(v => (v.NumberFormatted, v.Amount, v.Lines.Count())));
        Assert.Equal("Fjord AS", vouchers[0].Debtor.Name);
    }

    [Fact]
    public void UniMicroTransactionsMakeOneVoucherWithTheCustomerLine()
    {
        var file = string.Join("\r\n",
            Csv(23, ';', 0, "30", 1, "10001", 2, "Fjord AS", 3, "Kaia 1", 5, "5003", 6, "Bergen"),
            Csv(21, ';', 0, "60", 1, "1", 2, "310126", 3, "10001", 7, "Faktura", 8, "125,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, ';', 0, "60", 1, "1", 2, "310126", 3, "3000", 7, "Salg", 8, "-100,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, ';', 0, "60", 1, "1", 2, "310126", 3, "2700", 7, "Mva", 8, "-25,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"));

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.UniMicro.UniMicroFileReader>().Read(In(file)));

        Assert.Equal(("1001", 125m, new DateTime(2026, 2, 14), "Fjord AS"), (voucher.NumberFormatted, voucher.Amount, voucher.DateDue, voucher.Debtor.Name));
        Assert.Equal(3, voucher.LedgerTransactions.Count());
    }

    /// <summary>
    /// A VAT record's rate field is in hundredths of a percent: 2500 is 25 %, the high Norwegian rate.
    /// </summary>
    [Fact]
    public void VismaContractingVatRecordGivesTheVatClassOfItsRate()
    {
        var record = new Galsarix.Ics.FileFormats.VismaContracting.VismaContractingStandardRecord(Rec(867, 21, "0000007", 28, "0", 57, "12500NOK", 65, "000000000002500+20260131", 95, "0"));

        Assert.Equal(25m, record.VatRate);
        Assert.Equal((VatClass.High, 25m), (record.AsLedgerTransaction().VatClass, record.AsLedgerTransaction().Debit));
    }

    /// <summary>
    /// Vouchers written as SIE 4I verifications are read back by the SIE reader with their accounts and amounts.
    /// </summary>
    [Fact]
    public void SieVerificationsWrittenAreReadBack()
    {
        LedgerTransaction T(string account, decimal amount) =>
            new LedgerTransaction { VoucherNumber = "1001", VoucherTypeCode = "A", Date = new DateTime(2026, 1, 31), AccountNumber = account, Text = "Salg" }.SetAmount(amount);
        var voucher = new Voucher { NumberFormatted = "1001", Date = new DateTime(2026, 1, 31), LedgerTransactions = new[] { T("1510", 125m), T("3000", -100m), T("2610", -25m) } };
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.Sie.Sie4IFileWriter { Creditor = new Creditor { Name = "Kreditor AB" }, VerificationText = "Faktura" }.Write(file, new[] { voucher });

        var read = Assert.Single(Reader<Galsarix.Ics.FileFormats.Sie.SieFileReader>().Read(new MemoryStream(file.ToArray())));

        Assert.Equal(("A1001", new DateTime(2026, 1, 31), 125m), (read.NumberFormatted, read.Date, read.Amount));
        Assert.Equal(new[] { ("1510", 125m, 0m), ("2610", 0m, 25m), ("3000", 0m, 100m) },
            read.LedgerTransactions.Select(t => (t.AccountNumber, t.Debit, t.Credit)).OrderBy(t => t.Item1));
    }

    [Fact]
    public void ZenmetroFactoringBalanceRecordGivesTheDebtorsLastPayment()
    {
        var file = Rec(310, 1, "4", 13, "0000042310126300126", 32, "0000000012550", 231, "Fjord AS", 300, "NO", 308, "NOK");

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.ZenmetroFactoring.K09.ZenmetroFactoringK09V3FileReader>().Read(In(file)));

        Assert.Equal(("26013100001", -125.50m, "42", "Fjord AS", "NOK"), (voucher.NumberFormatted, voucher.Amount, voucher.Debtor.Number, voucher.Debtor.Name, voucher.Currency));
    }
}
