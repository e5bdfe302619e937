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
using static FileFormatSamples;

public class FileFormatsPtoZTests
{
    static IInvoiceFileReader Reader<T>(params string[] settings) => CreateReader(typeof(T), settings);

    /// <summary>
    /// A semicolon separated line of the column count, with each text at its 0-based column.
    /// </summary>
    static string Csv(int columns, params object[] fields)
    {
        var cells = new string[columns];
        for (var i = 0; i < fields.Length; i += 2)
            cells[(int)fields[i]] = (string)fields[i + 1];
        return string.Join(";", cells);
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

    /// <summary>
    /// A debtor written to a Predator collection file reads back as a business or a private person, with the same
    /// identity.
    /// </summary>
    [Theory]
    [InlineData("987654321", null, null, "False")]
    [InlineData(null, null, "03/15/1985", "True")]
    [InlineData(null, null, "03/15/1980", "True")]
    [InlineData(null, "8503151234", null, "True")]
    public void PredatorCollectionDebtorReadsBackWithItsIdentity(string organisationNumber, string personNumber, string birthDate, string isPrivatePerson)
    {
        var debtor = new Debtor { Number = "42", Name = "Fjord", OrganisationNumber = organisationNumber, PersonNumber = personNumber, Address = new Address { Address1 = "Kaia 1", ZipCode = "5003", City = "Bergen", CountryCode = "NO" } };
        if (birthDate != null)
            debtor.AddToProperties("Debtor.BirthDate", birthDate);
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.Predator.PredatorCollectionFileWriter { CreditorNumber = "123" }.Write(file,
            new[] { new Voucher { NumberFormatted = "1001", Date = new DateTime(2026, 1, 31), Amount = 125.50m, Remainder = 125.50m, Currency = "NOK", Debtor = debtor } });

        var read = Assert.Single(Reader<Galsarix.Ics.FileFormats.Predator.PredatorCollectionFileReader>().Read(new MemoryStream(file.ToArray()))).Debtor;

        Assert.Equal((organisationNumber, personNumber, birthDate, isPrivatePerson),
            (read.OrganisationNumber, read.PersonNumber, read.Properties.TryGet("Debtor.BirthDate"), read.Properties.TryGet("Debtor.IsPrivatePerson")));
    }

    [Fact]
    public void PrinectBusinessManagerGroupsLinesByVoucherAndSignsCreditNotes()
    {
        var file = string.Join("\n", "header",
            Csv(44, 0, "5001", 1, "31.01.2026", 5, "42", 6, "Fjord AS", 30, "Plakat", 35, "100,00", 36, "25,00", 41, "Invoice"),
            Csv(44, 0, "5001", 1, "31.01.2026", 5, "42", 30, "Frakt", 35, "20,00", 36, "5,00", 41, "Invoice"),
            Csv(44, 0, "5002", 1, "01.02.2026", 5, "42", 30, "Plakat", 35, "40,00", 36, "10,00", 41, "Credit Note"));

        var vouchers = Reader<Galsarix.Ics.FileFormats.PrinectBusinessManager.PrinectBusinessManagerFileReader>().Read(In(file)).ToList();

        Assert.Equal(new[] { ("5001", 150m, 2), ("5002", -50m, 1) }, vouchers.Select(v => (v.NumberFormatted, v.Amount, v.Lines.Count())));
        Assert.Equal("Fjord AS", vouchers[0].Debtor.Name);
    }

    // A credit note's invoice number is the credited invoice in the last field, not its product or job flag.
    [Fact]
    public void PrinectBusinessManagerCreditNoteGivesTheInvoiceItCredits()
    {
        var file = string.Join("\n", "header", Csv(44, 0, "5002", 1, "01.02.2026", 5, "42", 35, "40,00", 36, "10,00", 41, "Credit Note", 42, "P", 43, "5001"));

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.PrinectBusinessManager.PrinectBusinessManagerFileReader>().Read(In(file)));

        Assert.Equal(("5002", "5001"), (voucher.NumberFormatted, voucher.InvoiceNumber));
    }

    /// <summary>
    /// A Renlabex invoice row's amount is discounted: the undiscounted amount removes the discount and the net
    /// discounted amount gives the row amount back.
    /// </summary>
    [Fact]
    public void RenlabexInvoiceRowUndiscountedAmountRemovesTheDiscount()
    {
        var row = new Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models.NewSLSCaseLedgerInvoiceRow { RowAmount = 90m, RowDiscountPercentage = 10m };

        Assert.Equal((100m, 90m), (row.GetUndiscountedAmount(), row.GetNetDiscountAmount()));
    }

    /// <summary>
    /// The customer line (an account not of four digits) gives the voucher its due date, amount and debtor, and in
    /// SyteVo's variant its KID.
    /// </summary>
    [Theory]
    [InlineData(typeof(Galsarix.Ics.FileFormats.UniMicro.UniMicroFileReader), null)]
    [InlineData(typeof(Galsarix.Ics.FileFormats.UniMicro.SyteVoUniMicroFileReader), "0010017")]
    public void UniMicroTransactionsMakeOneVoucherWithTheCustomerLine(Type readerType, string kid)
    {
        var file = string.Join("\r\n",
            Csv(23, 0, "30", 1, "10001", 2, "Fjord AS", 3, "Kaia 1", 5, "5003", 6, "Bergen"),
            Csv(24, 0, "60", 1, "1", 2, "310126", 3, "10001", 7, "Faktura", 8, "125,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, 0, "60", 1, "1", 2, "310126", 3, "3000", 7, "Salg", 8, "-100,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, 0, "60", 1, "1", 2, "310126", 3, "2700", 7, "Mva", 8, "-25,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"));

        var voucher = Assert.Single(CreateReader(readerType, "KidFormat", "'{I:6}{M10}'").Read(In(file)));

        Assert.Equal(("1001", 125m, new DateTime(2026, 2, 14), "Fjord AS", kid), (voucher.NumberFormatted, voucher.Amount, voucher.DateDue, voucher.Debtor.Name, voucher.Kid));
        Assert.Equal(3, voucher.LedgerTransactions.Count());
    }

    /// <summary>
    /// An invoice record with no invoice-line records after it gives the voucher its amounts and no lines.
    /// </summary>
    [Fact]
    public void UniMicroInvoiceRecordWithoutLinesGivesTheVoucherItsAmounts()
    {
        var file = string.Join("\r\n",
            Csv(29, 0, "80", 1, "1001", 2, "10001", 3, "1", 4, "125.00", 6, "25.00", 10, "Fjord AS", 17, "31.01.2026", 18, "14.02.2026"),
            Csv(24, 0, "60", 1, "1", 2, "310126", 3, "10001", 7, "Faktura", 8, "125,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, 0, "60", 1, "1", 2, "310126", 3, "3000", 7, "Salg", 8, "-100,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, 0, "60", 1, "1", 2, "310126", 3, "2700", 7, "Mva", 8, "-25,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"));

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.UniMicro.UniMicroFileReader>().Read(In(file)));

        Assert.Equal(("1001", 125m, 25m, 100m), (voucher.NumberFormatted, voucher.Amount, voucher.VatAmount, voucher.NetAmount));
        Assert.Empty(voucher.Lines);
    }

    /// <summary>
    /// An invoice line's VAT code field holds the file's code: 5 for mid VAT excluded, 8 for low VAT excluded and NONE
    /// for no VAT, not the enum's own numbers.
    /// </summary>
    [Theory]
    [InlineData("0", 25, 125)]
    [InlineData("5", 15, 115)]
    [InlineData("8", 12, 112)]
    [InlineData("NONE", 0, 100)]
    public void UniMicroInvoiceLineVatCodeGivesTheLineItsRate(string code, int vatPercentage, int amount)
    {
        var file = string.Join("\r\n",
            Csv(29, 0, "80", 1, "1001", 2, "10001", 3, "1", 4, "999.00", 10, "Fjord AS", 17, "31.01.2026", 18, "14.02.2026"),
            Csv(23, 0, "81", 1, "10001", 2, "A1", 3, "1", 4, "100.00", 5, "0", 6, "3000", 7, code, 8, "Vare"),
            Csv(24, 0, "60", 1, "1", 2, "310126", 3, "10001", 7, "Faktura", 8, "125,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"),
            Csv(21, 0, "60", 1, "1", 2, "310126", 3, "3000", 7, "Salg", 8, "-125,00", 12, "1", 13, "1001", 14, "140226", 15, "NOK"));

        var line = Assert.Single(Assert.Single(Reader<Galsarix.Ics.FileFormats.UniMicro.UniMicroFileReader>().Read(In(file))).Lines);

        Assert.Equal(((decimal)vatPercentage, (decimal)amount), (line.VatPercentage.Value, line.Amount.Value));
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

    /// <summary>
    /// A verification text with a quote, which the SIE writer escapes as \", is read back whole.
    /// </summary>
    [Fact]
    public void SieTextWithAQuoteIsReadBack()
    {
        LedgerTransaction T(string account, decimal amount) =>
            new LedgerTransaction { VoucherNumber = "1001", VoucherTypeCode = "A", Date = new DateTime(2026, 1, 31), AccountNumber = account, Text = "Salg" }.SetAmount(amount);
        var voucher = new Voucher { NumberFormatted = "1001", Date = new DateTime(2026, 1, 31), LedgerTransactions = new[] { T("1510", 125m), T("3000", -125m) } };
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.Sie.Sie4IFileWriter { Creditor = new Creditor { Name = "Kreditor AB" }, VerificationText = "Skjerm 24\" svart" }.Write(file, new[] { voucher });

        var read = Assert.Single(Reader<Galsarix.Ics.FileFormats.Sie.SieFileReader>().Read(new MemoryStream(file.ToArray())));

        Assert.Equal(("Skjerm 24\" svart", 2), (read.Text, read.LedgerTransactions.Count()));
    }

    /// <summary>
    /// Transactions of the year before the latest one give a second #RAR with year number -1, after year 0.
    /// </summary>
    [Fact]
    public void SieEarlierFiscalYearGetsANegativeRarNumber()
    {
        LedgerTransaction T(DateTime date, string account, decimal amount) =>
            new LedgerTransaction { VoucherNumber = "1001", VoucherTypeCode = "A", Date = date, AccountNumber = account, Text = "Salg" }.SetAmount(amount);
        var vouchers = new[] { new DateTime(2025, 12, 30), new DateTime(2026, 1, 31) }.Select(d => new Voucher { NumberFormatted = "1001", Date = d, LedgerTransactions = new[] { T(d, "1510", 125m), T(d, "3000", -125m) } });
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.Sie.Sie4IFileWriter { Creditor = new Creditor { Name = "Kreditor AB" } }.Write(file, vouchers.ToArray());

        var rar = Encoding.ASCII.GetString(file.ToArray()).Split('\n').Where(l => l.StartsWith("#RAR ")).Select(l => l.Trim());

        Assert.Equal(new[] { "#RAR 0 20260101 20261231", "#RAR -1 20250101 20251231" }, rar);
    }

    [Fact]
    public void ZenmetroFactoringBalanceRecordGivesTheDebtorsLastPayment()
    {
        var file = Rec(310, 1, "4", 13, "0000042310126300126", 32, "0000000012550", 231, "Fjord AS", 300, "NO", 308, "NOK");

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.ZenmetroFactoring.K09.ZenmetroFactoringK09V3FileReader>().Read(In(file)));

        Assert.Equal(("26013100001", -125.50m, "42", "Fjord AS", "NOK"), (voucher.NumberFormatted, voucher.Amount, voucher.Debtor.Number, voucher.Debtor.Name, voucher.Currency));
    }

    [Fact]
    public void SoftwarePointTransactionsGiveInvoicesForTheCustomersRead()
    {
        var file = string.Join("\r\n", Rec(51, 1, "3111100142", 22, "Fjord AS"), Rec(28, 1, "11119902", 11, "001001260131260214"),
            Rec(40, 1, "11119903", 9, "0000000000042", 26, "300000000012550"));

        var voucher = Assert.Single(Reader<SoftwarePointFileReader>().Read(In(file)));

        Assert.Equal(("001001", 125.50m, new DateTime(2026, 2, 14), "Fjord AS"), (voucher.NumberFormatted, voucher.Amount, voucher.DateDue, voucher.Debtor.Name));
        Assert.Equal(new[] { ("42", 125.50m), ("3000", -125.50m) }, voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.Debit - t.Credit)));
    }

    [Fact]
    public void SoftwarePointCustomerNumberWithLeadingZerosIsFoundByItsTransactions()
    {
        var file = string.Join("\r\n", Rec(51, 1, "3111100100042", 22, "Fjord AS"), Rec(28, 1, "11119902", 11, "001001260131260214"),
            Rec(40, 1, "11119903", 9, "0000000000042", 26, "300000000012550"));

        var voucher = Assert.Single(Reader<SoftwarePointFileReader>().Read(In(file)));

        Assert.Equal(("00042", "Fjord AS", 125.50m), (voucher.Debtor.Number, voucher.Debtor.Name, voucher.Amount));
    }

    [Fact]
    public void SpecterInvoicesAreReadWithTheirCustomers()
    {
        var file = "<invoices><invoice><customerNo>42</customerNo><customerName>Fjord AS</customerName><invoiceNo>1001</invoiceNo><invoiceType>kredit</invoiceType>"
                   + "<invoiceDate>2026-01-31</invoiceDate><currency>NOK</currency><sumexVat>-100,00</sumexVat><sumVat>-25,00</sumVat><suminclVat>-125,00</suminclVat></invoice></invoices>";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.Specter.SpecterInvoiceFileReader>().Read(In(file)));

        Assert.Equal(("1001", VoucherType.CreditNote, -125m, -25m, "Fjord AS"), (voucher.NumberFormatted, voucher.VoucherType, voucher.Amount, voucher.VatAmount, voucher.Debtor.Name));
    }

    /// <summary>
    /// A SAF-T journal becomes an invoice from its customer line, with the VAT class of each line's tax percentage.
    /// </summary>
    [Fact]
    public void StandardAuditFileJournalGivesAnInvoice()
    {
        string Line(string account, string side, string amount, string more = "") => $"<Line>{account}<ReferenceNumber>1001</ReferenceNumber>{more}<{side}Amount><Amount>{amount}</Amount></{side}Amount></Line>";
        var file = "<AuditFile xmlns=\"urn:StandardAuditFile-Taxation-Financial:NO\"><Header><AuditFileCountry>NO</AuditFileCountry><DefaultCurrencyCode>NOK</DefaultCurrencyCode></Header>"
                   + "<MasterFiles><Customers><Customer><CustomerID>42</CustomerID><Name>Fjord AS</Name></Customer></Customers></MasterFiles><GeneralLedgerEntries><Journal><Transaction><SystemEntryDate>2026-01-31</SystemEntryDate>"
                   + Line("<CustomerID>42</CustomerID>", "Debit", "125", "<DueDate>2026-02-14</DueDate>")
                   + Line("<AccountID>3000</AccountID>", "Credit", "100", "<TaxInformation><TaxPercentage>25</TaxPercentage></TaxInformation>")
                   + Line("<AccountID>2700</AccountID>", "Credit", "25") + "</Transaction></Journal></GeneralLedgerEntries></AuditFile>";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial.StandardAuditFileTaxationNorwegianFinancialFileReader>().Read(In(file)));

        Assert.Equal(("1001", VoucherType.Invoice, 125m, new DateTime(2026, 2, 14), "Fjord AS"), (voucher.NumberFormatted, voucher.VoucherType, voucher.Amount, voucher.DateDue, voucher.Debtor.Name));
        Assert.Equal(new[] { VatClass.Exempt, VatClass.High, VatClass.Exempt }, voucher.LedgerTransactions.Select(t => t.VatClass).ToArray());
    }

    /// <summary>
    /// Every transaction of a journal is read: journal S holds two, journal K one.
    /// </summary>
    [Fact]
    public void StandardAuditFileJournalGivesEveryTransaction()
    {
        string Transaction(string number) => $"<Transaction><SystemEntryDate>2026-01-31</SystemEntryDate><Line><CustomerID>42</CustomerID><ReferenceNumber>{number}</ReferenceNumber><DebitAmount><Amount>125</Amount></DebitAmount></Line></Transaction>";
        var file = "<AuditFile xmlns=\"urn:StandardAuditFile-Taxation-Financial:NO\"><Header><AuditFileCountry>NO</AuditFileCountry><DefaultCurrencyCode>NOK</DefaultCurrencyCode></Header><MasterFiles><Customers/></MasterFiles><GeneralLedgerEntries>"
                   + "<Journal><JournalID>S</JournalID>" + Transaction("30011") + Transaction("30012") + "</Journal><Journal><JournalID>K</JournalID>" + Transaction("30013") + "</Journal></GeneralLedgerEntries></AuditFile>";

        var vouchers = Reader<Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial.StandardAuditFileTaxationNorwegianFinancialFileReader>().Read(In(file));

        Assert.Equal(new[] { "30011", "30012", "30013" }, vouchers.Select(v => v.NumberFormatted));
    }

    [Fact]
    public void SveaPaymentsOfTheConfiguredTransactionTypesBecomePaymentVouchers()
    {
        string Payment(string type) => $"<betalning><kundnr>42</kundnr><faktnr>1001</faktnr><bokfdat>20260130</bokfdat><transtyp>{type}</transtyp><belopp>125.50</belopp></betalning>";
        var file = "<betalfile><betalinfo skapaddatum=\"20260131\"/><uppdragsgivare upgnr=\"77\">" + Payment("10") + Payment("30") + "</uppdragsgivare></betalfile>";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.SveaFinans.Payments.SveaPaymentFileReader>("PaymentAccountNumber", "'1920'").Read(In(file)));

        Assert.Equal(("20260131", "1001", -125.50m), (voucher.NumberFormatted, voucher.InvoiceNumber, voucher.Amount));
        Assert.Equal(new[] { ("42", -125.50m), ("1920", 125.50m) }, voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.Debit - t.Credit)));
    }

    [Fact]
    public void SvefakturaCreditNoteIsReadWithNegativeAmounts()
    {
        var file = "<Invoice xmlns=\"urn:sfti:documents:BasicInvoice:1:0\" xmlns:b=\"urn:oasis:names:tc:ubl:CommonBasicComponents:1:0\" xmlns:a=\"urn:sfti:CommonAggregateComponents:1:0\">"
                   + "<ID>1001</ID><b:IssueDate>2026-01-31</b:IssueDate><InvoiceTypeCode>381</InvoiceTypeCode><InvoiceCurrencyCode>SEK</InvoiceCurrencyCode>"
                   + "<a:BuyerParty><a:Party><a:PartyName><b:Name>Fjord AB</b:Name></a:PartyName></a:Party></a:BuyerParty><a:TaxTotal><b:TotalTaxAmount>25</b:TotalTaxAmount></a:TaxTotal>"
                   + "<a:LegalTotal><b:TaxExclusiveTotalAmount>100</b:TaxExclusiveTotalAmount><b:TaxInclusiveTotalAmount>125</b:TaxInclusiveTotalAmount></a:LegalTotal></Invoice>";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.Svefaktura.v1.SvefakturaV1FileReader>().Read(In(file)));

        Assert.Equal(("1001", -125m, -100m, -25m, "Fjord AB", "SEK"), (voucher.NumberFormatted, voucher.Amount, voucher.NetAmount, voucher.VatAmount, voucher.Debtor.Name, voucher.Currency));
    }

    /// <summary>
    /// A payment written as a Total-IN file is read back by the Total-IN reader.
    /// </summary>
    [Fact]
    public void TotalInPaymentWrittenIsReadBack()
    {
        var payment = new Voucher { NumberFormatted = "1001", Date = new DateTime(2026, 1, 31), Amount = -125.50m, Currency = "SEK", CreditorBankAccountNumber = "99123456",
            Debtor = new Debtor { Name = "Fjord AB", Address = new Address { City = "Boras" } } };
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.TotalIn.TotalInPaymentFileWriter().Write(file, new[] { payment });

        var read = Assert.Single(Reader<Galsarix.Ics.FileFormats.TotalIn.TotalInPaymentFileReader>().Read(new MemoryStream(file.ToArray())));

        Assert.Equal(("1001", -125.50m, new DateTime(2026, 1, 31), "SEK", "99123456", "Boras"), (read.NumberFormatted, read.Amount, read.Date, read.Currency, read.CreditorBankAccountNumber, read.Debtor.Address.City));
    }

    /// <summary>
    /// Each writer puts the invoice's own fields at its record's positions.
    /// </summary>
    [Theory]
    [InlineData(typeof(Galsarix.Ics.FileFormats.Predator.PredatorFileWriter), "CreditorNumber", "F1001     2026013120260214    0000012550")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.Predator.PredatorCollectionFileWriter), "CreditorNumber", "S                               1001                20260131")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.SmartEdge.SmartEdgeImportFinancialTransactionsFileWriter), null, "\tInvoice\t\t125.50\t100.40\t\tNOK\t125.50\t")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.SpareBank1.Factoring.SpareBank1FactoringDebtorFileWriter), "ClientNumber", "A123;42;Fjord AS;Kaia 1;;;5003;Bergen;")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.SpareBank1.Factoring.SpareBank1FactoringExtendedInvoiceFileWriter), "ClientNumber", "U0123000000042000000100126013126021400000000000021      12550")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.SyteVo.SyteVoInnfordringFileWriter), null, "082026013120260214     0000012550           1001")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.VitecAutodata.VitecAutoDataAccountsReceivableFileWriter), null, "0000000420000125,50")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.Xledger.XledgerAr02FileWriter), null, "\n42;42;Fjord AS;;;987654321;")]
    [InlineData(typeof(Galsarix.Ics.FileFormats.ZenmetroFinsight.ZenmetroFinsightOpenEntriesCsvFileWriter), "DefaultBankAccountNumber", "123;14.02.2026;;1001;AR-Fjord AS;125.50")]
    public void WritersPutTheInvoiceAtTheirRecordPositions(Type writerType, string setting, string expected)
    {
        var writer = (IVoucherFileWriter)Activator.CreateInstance(writerType);
        if (setting != null)
            writerType.GetProperty(setting).SetValue(writer, "123");
        var debtor = new Debtor { Number = "42", Name = "Fjord AS", OrganisationNumber = "987654321", Address = new Address { Address1 = "Kaia 1", ZipCode = "5003", City = "Bergen", CountryCode = "NO" } };
        var invoice = new Voucher { NumberFormatted = "1001", Number = 1001, VoucherType = VoucherType.Invoice, Date = new DateTime(2026, 1, 31), DateDue = new DateTime(2026, 2, 14),
            Amount = 125.50m, NetAmount = 100.40m, VatAmount = 25.10m, Remainder = 125.50m, Currency = "NOK", Debtor = debtor };
        var file = new MemoryStream();

        writer.Write(file, new[] { invoice });

        Assert.Contains(expected, Encoding.GetEncoding(1252).GetString(file.ToArray()));
    }

    /// <summary>
    /// A voucher of unspecified type is written as an invoice when its amount is positive and as a credit note when
    /// it is negative.
    /// </summary>
    [Theory]
    [InlineData(125.50, "\tIN\t")]
    [InlineData(-125.50, "\tCN\t")]
    public void SmartEdgeUnspecifiedVoucherTakesItsTransactionCodeFromTheSign(decimal amount, string code)
    {
        var debtor = new Debtor { Number = "42", Name = "Fjord AS", Address = new Address { City = "Bergen" } };
        var voucher = new Voucher { NumberFormatted = "1001", VoucherType = VoucherType.Unspecified, Date = new DateTime(2026, 1, 31), Amount = amount, Currency = "NOK", Debtor = debtor,
            Lines = new[] { new InvoiceLine { Text = "Plakat", Quantity = 1, Amount = amount, NetAmount = amount * 0.8m, VatAmount = amount * 0.2m } } };
        var file = new MemoryStream();

        new Galsarix.Ics.FileFormats.SmartEdge.SmartEdgeImportFinancialTransactionsFileWriter().Write(file, new[] { voucher });

        Assert.Contains(code, Encoding.GetEncoding(1252).GetString(file.ToArray()));
    }

    /// <summary>
    /// A line discount with a fractional percent reads back unchanged.
    /// </summary>
    [Fact]
    public void SmartEdgeLineDiscountKeepsItsFractionalPercent()
    {
        var line = new Galsarix.Ics.FileFormats.SmartEdge.SmartEdgeLine(1, 68, "1") { LineDiscount = 12.5m };

        Assert.Equal(12.5m, line.LineDiscount);
    }

    /// <summary>
    /// Invoices of two debtors are written as one XML document holding the cases of both.
    /// </summary>
    [Fact]
    public void UnicornInvoicesOfTwoDebtorsAreOneDocument()
    {
        Voucher Invoice(string number, string debtor) => new Voucher { NumberFormatted = number, VoucherType = VoucherType.Invoice, Date = new DateTime(2026, 1, 31), DateDue = new DateTime(2026, 2, 14),
            Amount = 125m, Remainder = 125m, Currency = "NOK", Debtor = new Debtor { Number = debtor, Name = "Fjord AS", Address = new Address { Address1 = "Kaia 1", ZipCode = "5003", City = "Bergen", CountryCode = "NO" } } };
        var file = new MemoryStream();

        new Galsarix.Ics.FileFormats.UnicornSolutions.UnicornSolutionsDataFormatInvoiceFileWriter { PrincipalId = "123", TransferCondition = Galsarix.Ics.FileFormats.UnicornSolutions.InvoiceTransferCondition.SendAll }
            .Write(file, new[] { Invoice("1001", "42"), Invoice("1002", "43") });

        var document = System.Xml.Linq.XDocument.Load(new MemoryStream(file.ToArray()));
        Assert.Equal(new[] { "1001", "1002" }, document.Descendants().Where(e => e.Name.LocalName == "CaseNumber").Select(e => e.Value));
    }

    /// <summary>
    /// With individual transactions, a payment refunded in full is posted at nothing, so the settlement still balances.
    /// </summary>
    [Fact]
    public void VippsRefundedPaymentLeavesTheSettlementBalanced()
    {
        string Payment(string id, string gross, string refund) => "<TransactionInfo><TransactionID>" + id + "</TransactionID><TransactionGrossAmount>" + gross
            + "</TransactionGrossAmount><TransactionRefundAmount>" + refund + "</TransactionRefundAmount><OrderID>" + id + "</OrderID></TransactionInfo>";
        var file = "<RepPayAutoSettlement><SettlementDetailsInfo><SerialNumber>555</SerialNumber><PaymentsInfo><SettlementInfo><SettlementID>335</SettlementID>"
                   + "<GrossSettlementAmount>100.00</GrossSettlementAmount><NetSettlementAmount>98.00</NetSettlementAmount><FeeSettlementAmount>2.00</FeeSettlementAmount>"
                   + "<SettlementCurrencyCode>NOK</SettlementCurrencyCode><SettlementDate>2026-01-31</SettlementDate>"
                   + Payment("1", "100.00", "0.00") + Payment("2", "50.00", "50.00") + "</SettlementInfo></PaymentsInfo></SettlementDetailsInfo></RepPayAutoSettlement>";

        var voucher = Assert.Single(Reader<VippsXmlFileReader>("FeeAccountNumber", "'7770'", "CustomerAccountNumber", "'1500'", "NetSettlementAcountNumber", "'1920'", "ReadIndividualTransactions", "true").Read(In(file)));

        Assert.Equal(0m, voucher.LedgerTransactions.Sum(t => t.Debit - t.Credit));
    }

    /// <summary>
    /// A voucher's own ZenmetroFinsight bank account property is written when no default account is set.
    /// </summary>
    [Fact]
    public void ZenmetroFinsightWritesTheBankAccountOfTheVoucherProperty()
    {
        var invoice = new Voucher { NumberFormatted = "1001", DateDue = new DateTime(2026, 2, 14), Amount = 125.50m, Debtor = new Debtor { Name = "Fjord AS" } };
        invoice.Properties["ZenmetroFinsight.BankAccountNumber"] = "15030012345";
        var file = new MemoryStream();

        new Galsarix.Ics.FileFormats.ZenmetroFinsight.ZenmetroFinsightOpenEntriesCsvFileWriter().Write(file, new[] { invoice });

        Assert.StartsWith("15030012345;14.02.2026;", Encoding.GetEncoding(1252).GetString(file.ToArray()));
    }

    /// <summary>
    /// The Handyman reader marks an internal order "True": its PM01 project is written as not external, not invoiceable
    /// and closed for posting, while an external order's project is all three.
    /// </summary>
    [Fact]
    public void XledgerPm01WritesTheProjectOfAnInternalOrderAsInternal()
    {
        Voucher Order(string project, bool internalOrder)
        {
            var voucher = new Voucher { ProjectCode = project, ProjectName = "Prosjekt " + project };
            voucher.Properties["Handyman.InternalOrder"] = internalOrder.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return voucher;
        }
        var file = new MemoryStream();

        new Galsarix.Ics.FileFormats.Xledger.XledgerPm01FileWriter().Write(file, new[] { Order("P1", true), Order("P2", false) });

        var lines = Encoding.UTF8.GetString(file.ToArray()).Split('\n');
        Assert.Equal(("P1;Prosjekt P1;;;;0;0;0;0", "P2;Prosjekt P2;;;;1;1;0;1"), (lines[1].Substring(0, 25), lines[2].Substring(0, 25)));
    }

    /// <summary>
    /// A discounted line is written to SO01B with its discount amount worked out from quantity and unit price; a
    /// discount set before any price leaves the percentage empty.
    /// </summary>
    [Fact]
    public void XledgerSo01BWritesTheDiscountAmountOfADiscountedLine()
    {
        var invoice = new Voucher { NumberFormatted = "1001", Date = new DateTime(2026, 1, 31), Currency = "NOK", Debtor = new Debtor { Number = "42", Name = "Fjord AS" },
            Lines = new[] { new InvoiceLine { ProductNumber = "P1", Quantity = 2, NetUnitPrice = 100m, DiscountPercentage = 10m } } };
        var file = new MemoryStream();

        new Galsarix.Ics.FileFormats.XledgerSo01BFileWriter().Write(file, new[] { invoice });

        Assert.Equal("000020.00", Encoding.UTF8.GetString(file.ToArray()).Split('\n')[1].Split(';')[30]);
        Assert.Null(new Galsarix.Ics.FileFormats.Xledger.So01BFileRecord(1) { Discount = 5 }.DiscountPercentage);
    }

    class Processor : Galsarix.Ics.Client.Core.ICommandProcessor
    {
        public string File;
        public void ProcessCommand(Galsarix.Ics.ServiceContracts.ClientCommand command)
        {
            var arguments = ((Galsarix.Ics.ServiceContracts.ExecuteProcessCommand)command).Arguments;
            File = System.IO.File.ReadAllText(arguments.Substring(3, arguments.IndexOf("\" /U") - 3), Encoding.GetEncoding(1252));
        }
        public void ProcessCommand(Galsarix.Ics.ServiceContracts.ClientCommand command, Galsarix.Ics.Client.Core.IErrorHandling errorHandling) => ProcessCommand(command);
    }

    /// <summary>
    /// The Visma Business import connector writes the transactions as a Visma Business batch file and runs the importer on it.
    /// </summary>
    [Fact]
    public void VismaBusinessImportConnectorWritesTheBatchFile()
    {
        var processor = new Processor();
        var connector = new Galsarix.Ics.Client.Api.VismaBusiness.VismaBusinessFileImportImplementation(
            new Galsarix.Ics.ServiceContracts.VismaBusinessFileImportSettings { ClientNumber = "7", ExecutablePath = "import.exe" }, processor, null);
        LedgerTransaction T(string account, LedgerType type, decimal amount) => new LedgerTransaction
            { VoucherNumber = "1001", InvoiceNumber = "1001", Date = new DateTime(2026, 1, 31), AccountNumber = account, LedgerType = type, VoucherType = VoucherType.DebitInvoice, Text = "Faktura" }.SetAmount(amount);

        connector.BookTransactions(new[] { T("42", LedgerType.Ledger, 125m), T("3000", LedgerType.Result, -125m) },
            new[] { new Debtor { Number = "42", Name = "Fjord AS", Address = new Address { City = "Bergen" } } });

        Assert.Contains("@FIRM_BEGIN(7)", processor.File);
        Assert.Contains("\"42\" \"Fjord AS\"", processor.File);
        Assert.Contains("\"1001\" \"20260131\" \"20260131\" \"11\" \"Faktura\" \"42\" \"\" \"1\" ", processor.File);
        Assert.Contains("\"Faktura\" \"\" \"\" \"\" \"3000\" \"\" \"3\" ", processor.File);
    }

    /// <summary>
    /// A Visma Business batch file written for the import is read back by the Visma Business reader, its actor and
    /// voucher records alike.
    /// </summary>
    [Fact]
    public void VismaBusinessBatchWrittenIsReadBack()
    {
        LedgerTransaction T(string account, LedgerType type, decimal amount) => new LedgerTransaction
            { VoucherNumber = "1001", InvoiceNumber = "1001", Date = new DateTime(2026, 1, 31), AccountNumber = account, LedgerType = type, VoucherType = VoucherType.DebitInvoice, Text = "Faktura" }.SetAmount(amount);
        var file = new MemoryStream();
        new VismaBusinessFileWriter(null) { ClientNumber = "7" }.WriteTransactions(file, new[] { T("42", LedgerType.Ledger, 125m), T("3000", LedgerType.Result, -125m) },
            new[] { new Debtor { Number = "42", Name = "Fjord AS", Address = new Address { City = "Bergen" } } });

        var voucher = Assert.Single(Reader<VismaBusinessFileReader>("AccountFile", "''").Read(new MemoryStream(file.ToArray())));

        Assert.Equal(("1001", 125m, "Fjord AS"), (voucher.NumberFormatted, voucher.Amount, voucher.Debtor.Name));
    }

    /// <summary>
    /// A Vitari Connect batch takes a default currency set after the writer is built: lines without a currency carry its
    /// Visma Business number (46 for SEK).
    /// </summary>
    [Fact]
    public void VitariConnectBatchLinesTakeTheDefaultCurrencySet()
    {
        LedgerTransaction T(string account, LedgerType type, decimal amount) => new LedgerTransaction
            { VoucherNumber = "1001", InvoiceNumber = "1001", Date = new DateTime(2026, 1, 31), AccountNumber = account, LedgerType = type, VoucherType = VoucherType.DebitInvoice, Text = "Faktura" }.SetAmount(amount);
        var file = new MemoryStream();
        new Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness.VitariConnectLedgerTransactionsFileWriter(new Galsarix.Ics.FileFormats.VismaBusiness.VismaBusinessTaxCode(), new FileCurrencyRateProvider(null))
            { ClientId = 7, VoucherSeriesNumber = "1", DefaultCurrencyCode = "SEK" }
            .Write(file, new[] { new Voucher { LedgerTransactions = new[] { T("42", LedgerType.Ledger, 125m), T("3000", LedgerType.Ledger, -125m) } } });

        var currencies = System.Xml.Linq.XDocument.Load(new MemoryStream(file.ToArray())).Descendants("CurrencyNo").Select(e => e.Value);

        Assert.Equal(new[] { "46", "46" }, currencies);
    }

    /// <summary>
    /// An invoice written as SG Finans invoice and customer files is read back from both files.
    /// </summary>
    [Fact]
    public void SgFinansInvoiceWrittenIsReadBack()
    {
        var invoice = new Voucher { NumberFormatted = "1001", Number = 1001, VoucherType = VoucherType.Invoice, Date = new DateTime(2026, 1, 31), DateDue = new DateTime(2026, 2, 14), Amount = 125.50m, Currency = "NOK",
            Debtor = new Debtor { Number = "42", Name = "Fjord AS", Address = new Address { Address1 = "Kaia 1", ZipCode = "5003", City = "Bergen", CountryCode = "NO" } } };
        var files = new System.Collections.Generic.List<MemoryStream>();
        new SgFinansFileWriter(new FileCurrencyRateProvider(null)) { ClientNumber = "77", DefaultCurrencyCode = "NOK" }.WriteInvoices(new[] { invoice }, name => { files.Add(new MemoryStream()); return files.Last(); });

        var read = Assert.Single(((IMultipleInvoicesFileReader)Reader<SgFinansFileReader>()).Read(files.Select(f => new MemoryStream(f.ToArray()))));

        Assert.Equal(("1001", 125.50m, new DateTime(2026, 2, 14), "NOK"), (read.NumberFormatted, read.Amount, read.DateDue, read.Currency));
        Assert.Equal(("Fjord AS", "Bergen"), (read.Debtor.Name, read.Debtor.Address.City));
    }

    /// <summary>
    /// Debtor lines of a Visma Scenario journal become invoices (debit debtor) and credit notes (credit debtor); other lines are skipped.
    /// </summary>
    [Fact]
    public void VismaScenarioJournalGivesInvoicesAndCreditNotes()
    {
        var file = string.Join("\r\n",
            Rec(433, 12, "000000072026013120260214", 44, "000000000042", 158, "0000001001", 213, "0000000125050NOK0010015", 259, "Fjord AS"),
            Rec(433, 12, "000000082026020100000000", 105, "000000000042", 158, "0000001001", 213, "0000000040000"),
            Rec(433, 12, "000000072026013100000000", 98, "00003000", 213, "0000000125050"));

        var vouchers = Reader<VismaScenarioInvoiceFileReader>().Read(In(file)).ToList();

        Assert.Equal(new[] { ("1001", 125.50m, (string)null), ("8", -40m, "1001") }, vouchers.Select(v => (v.NumberFormatted, v.Amount, v.CreditInvoiceNumber)));
        Assert.Equal(("0010015", new DateTime(2026, 2, 14), "42", "Fjord AS"), (vouchers[0].Kid, vouchers[0].DateDue, vouchers[0].Debtor.Number, vouchers[0].Debtor.Name));
    }

    /// <summary>
    /// Quoted or plain, each row stands alone.
    /// </summary>
    [Theory]
    [InlineData("\"")]
    [InlineData("")]
    public void TalenomSalesLedgerGivesTheInvoicesOfTheStatusesAsked(string q)
    {
        var file = string.Join("\n", "header",
            Csv(24, 0, "1", 2, "1001", 3, "42", 4, "Fjord Oy", 5, "31.01.2026", 6, "14.02.2026", 7, q + "Open" + q, 12, "Kaffe", 16, "100,00", 17, "24,00", 18, "124,00"),
            Csv(24, 0, "1", 2, "1001", 3, "42", 4, "Fjord Oy", 5, "31.01.2026", 6, "14.02.2026", 7, q + "Open" + q, 12, "Frakt", 16, "10,00", 17, "2,40", 18, "12,40"),
            Csv(24, 0, "1", 2, "1002", 3, "43", 5, "01.02.2026", 7, q + "Paid" + q, 18, "50,00"));

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.Talenom.TalenomSalesLedgerCsvFileReader>("StatusFilters", "'Open'").Read(In(file)));

        Assert.Equal(("1001", 136.40m, 110m, new DateTime(2026, 2, 14), "Fjord Oy"), (voucher.NumberFormatted, voucher.Amount, voucher.NetAmount, voucher.DateDue, voucher.Debtor.Name));
        Assert.Equal(new[] { "Kaffe", "Frakt" }, voucher.Lines.Select(l => l.Text));
    }

    [Fact]
    public void TapNetInvoiceGroupGivesRoundedInvoices()
    {
        var file = "<InvoiceGroups xmlns=\"http://www.codab.se/Invoice_20160229.xsd\"><InvoiceGroup InvoiceGroupID=\"5\"><ToDate>2026-01-31T23:59:00</ToDate><CreatedDate>2026-02-01T06:00:00</CreatedDate>"
                   + "<Invoices><Invoice InvoiceID=\"1001\"><Customer><Name>Fjord AS</Name><Number>42</Number></Customer><AmountInclVat>125.475</AmountInclVat><AmountExclVat>100.38</AmountExclVat><Fillings/></Invoice></Invoices></InvoiceGroup></InvoiceGroups>";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.TapNet.TapNetOrderXmlFileReader>().Read(In(file)));

        Assert.Equal(("1001", 125.48m, 0.005m, "InvoiceGroupID=5", "42"), (voucher.NumberFormatted, voucher.Amount, voucher.Rounding, voucher.SourceEntryId, voucher.Debtor.Number));
    }

    [Fact]
    public void VoucherValidationReportsDuplicateInvoiceNumbers()
    {
        Voucher Invoice() => new Voucher { NumberFormatted = "1001", Number = 1001, VoucherType = VoucherType.Invoice, Date = new DateTime(2026, 1, 31), DateDue = new DateTime(2026, 2, 14), Currency = "NOK",
            Amount = 125m, NetAmount = 100m, VatAmount = 25m, Debtor = new Debtor { Number = "42", Name = "Fjord AS", OrganisationNumber = "987654321", Address = new Address { Address1 = "Kaia 1", ZipCode = "5003", City = "Bergen", CountryCode = "NO" } } };

        var validation = new[] { new[] { Invoice() }, new[] { Invoice(), Invoice() } }.Select(v => Galsarix.Ics.FileFormats.VoucherValidation.Validation.Validate(v)).ToList();

        Assert.Equal(new[] { false, true }, validation.Select(r => r.HasErrors));
        Assert.Contains(validation[1].GetResults(), r => r.Message.Contains("duplicate invoice and credit note numbers were detected: 1001"));
    }

    /// <summary>
    /// M-nett lines are read at their columns: numbers lose their zero padding, S (sales) ledger lines keep their sign and
    /// lines of zero amount are dropped.
    /// </summary>
    [Fact]
    public void WelvarenMnettInvoicesAreReadAtTheirColumns()
    {
        string Line(string number, string amount) => Csv(31, 0, "1", 1, number, 4, "31.01.2026", 9, "NOK", 10, "S", 11, amount, 15, "14.02.2026", 18, "00042", 19, "Fjord AS", 21, "Kaia 1", 22, "5003", 23, "Bergen");

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.Welvaren.WelvarenMnettInvoiceCsvFileReader>().Read(In(Line("0001001", "1.125,50") + "\n" + Line("0001002", "0,00"))));

        Assert.Equal(("1001", 1125.50m, new DateTime(2026, 2, 14), "42", "Bergen"), (voucher.NumberFormatted, voucher.Amount, voucher.DateDue, voucher.Debtor.Number, voucher.Debtor.Address.City));
    }
}
