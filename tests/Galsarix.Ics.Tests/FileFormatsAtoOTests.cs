// Tests of the file formats in the FileFormats subfolders Agresso to Ocr: one per format family, on a small sample
// laid out by the records' own field positions, through the program's own reader or writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.DiBusinessExchange;
using Galsarix.Ics.FileFormats.InfoEasy;
using Galsarix.Ics.Library;
using Unity;
using Xunit;
using static FileFormatSamples;

public class FileFormatsAtoOTests
{
    static T Reader<T>(params string[] settings) => (T)CreateReader(typeof(T), settings);

    [Fact]
    public void AgressoCollectionFileGivesInvoicesWithTheirDebtorAndComments()
    {
        var reader = Reader<Galsarix.Ics.FileFormats.Agresso.AgressoCollectionFileReader>("KidCommentPrefix", "'KID:'");
        var file = string.Join("\r\n",
            Rec(39, 1, "A01"),
            Rec(519, 1, "A03C000000042Fjord AS", 64, "Storgata 10, inngang B, 2. etasje, rom 7", 104, "Bygg B", 224, "5003", 264, "Bergen", 344, "NOR", 347, "987654321"),
            Rec(159, 1, "A04R120260131202602140000NOK", 30, "00000000000000012550", 50, "1001", 100, "X-1001"),
            Rec(130, 1, "A05X-1001", 34, "000000002", 43, "Second line"),
            Rec(130, 1, "A05X-1001", 34, "000000001", 43, "KID:0010015"),
            Rec(159, 1, "A04R120260201202602150000NOKC", 30, "00000000000000005000", 50, "K-9", 100, "X-1002"),
            Rec(60, 1, "A09"));

        var vouchers = reader.Read(In(file)).ToList();

        Assert.Equal(new[] { ("1001", 125.50m), ("1002", -50m) }, vouchers.Select(v => (v.NumberFormatted, v.Amount)));
        Assert.Equal(("42", "Fjord AS", "NO", "987654321"), (vouchers[0].Debtor.Number, vouchers[0].Debtor.Name, vouchers[0].Debtor.Address.CountryCode, vouchers[0].Debtor.OrganisationNumber));
        // each 40-character address block is a line of its own, a full one too
        Assert.Equal(("Storgata 10, inngang B, 2. etasje, rom 7", "Bygg B"), (vouchers[0].Debtor.Address.Address1, vouchers[0].Debtor.Address.Address2));
        Assert.Equal(("0010015", "Second line"), (vouchers[0].Kid, vouchers[0].Text));
    }

    // A BgMax file read as payments is written back to the same records from their properties.
    [Fact]
    public void BgMaxPaymentsReadAndWriteBackTheSameFile()
    {
        var lines = new[]
        {
            Rec(80, 1, "01BGMAX", 23, "0120260131103000123456P"),
            Rec(80, 1, "050009912346", 23, "SEK"),
            Rec(80, 1, "200003783511", 13, "                    65599000000000000050000210000000001230"),
            Rec(80, 1, "26Kalle Anka"),
            Rec(80, 1, "15", 3, "000000000000000000000000000991234562026013100001000000000000050000", 69, "SEK00000001K"),
            Rec(80, 1, "7000000001000000000000000000000001"),
        };

        var payments = Reader<Galsarix.Ics.FileFormats.BgMax.BgMaxPaymentFileReader>().Read(In(string.Join("\r\n", lines))).ToList();
        var payment = Assert.Single(payments);
        Assert.Equal((-500m, "65599", "Kalle Anka", new DateTime(2026, 1, 31), "SEK"), (payment.Amount, payment.Kid, payment.Debtor.Name, payment.Date, payment.Currency));

        var written = new MemoryStream();
        new Galsarix.Ics.FileFormats.BgMax.BgMaxPaymentFileWriter().Write(written, payments);
        Assert.Equal(lines, Encoding.GetEncoding(1252).GetString(written.ToArray()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    // A camt.054 transaction without amount details is paid the amount of its entry.
    [Fact]
    public void Camt054TransactionWithoutAmountDetailsTakesTheEntryAmount()
    {
        var file = "<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.054.001.02\"><BkToCstmrDbtCdtNtfctn><Ntfctn><Id>N1</Id><Ntry><NtryRef>7</NtryRef>"
                   + "<Amt Ccy=\"NOK\">125.50</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2026-01-31</Dt></BookgDt><ValDt><Dt>2026-01-31</Dt></ValDt>"
                   + "<BkTxCd><Domn><Cd>PMNT</Cd><Fmly><Cd>RCDT</Cd><SubFmlyCd>DMCT</SubFmlyCd></Fmly></Domn></BkTxCd>"
                   + "<NtryDtls><TxDtls><RltdPties><Dbtr><Nm>Fjord AS</Nm></Dbtr></RltdPties></TxDtls></NtryDtls></Ntry></Ntfctn></BkToCstmrDbtCdtNtfctn></Document>";

        var payment = Assert.Single(Reader<Camt054PaymentFileReader>().Read(In(file)));

        Assert.Equal((-125.50m, "NOK", "Fjord AS"), (payment.Amount, payment.Currency, payment.Debtor.Name));
    }

    [Fact]
    public void ConcordeInvoicesTakeTheirDebtorsFromTheCustomerFilesFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "KUNDER1.WKS"), "10,Fjord AS,Kaia 1,,5003,Bergen,,,,,,,,,,,A,,,,55555555,,99999999\n", Encoding.GetEncoding(850));
        var reader = Reader<Galsarix.Ics.FileFormats.Concorde.ConcordeInvoiceFileReader>("DebtorFilesFolder", Newtonsoft.Json.JsonConvert.SerializeObject(folder));

        var vouchers = reader.Read(In("31.01.26,14.02.26,10,Fjord,1001,,,0,125.50,,,,,,3,,OLA\n31.01.26,14.02.26,11,Ny Kunde,1002,,,0,-50,,,,,,0,,OLA\n")).ToList();

        Assert.Equal(new[] { ("1001", 125.50m, "Fjord AS", "NOK", "3"), ("1002", -50m, "Ny Kunde", "NOK", null) }, vouchers.Select(v => (v.NumberFormatted, v.Amount, v.Debtor.Name, v.Currency, v.DepartmentCode)));
        Assert.Equal(("Bergen", "A", "99999999"), (vouchers[0].Debtor.Address.City, vouchers[0].Debtor.CustomerGroup, vouchers[0].Debtor.CellPhone));
    }

    // A currency code other than 0 is the invoice's currency.
    [Fact]
    public void ConcordeInvoiceKeepsItsCurrency()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        var reader = Reader<Galsarix.Ics.FileFormats.Concorde.ConcordeInvoiceFileReader>("DebtorFilesFolder", Newtonsoft.Json.JsonConvert.SerializeObject(folder));

        var voucher = Assert.Single(reader.Read(In("31.01.26,14.02.26,10,Fjord AS,1001,,,EUR,125.50,,,,,,0,,OLA\n")));

        Assert.Equal(("EUR", 125.50m), (voucher.Currency, voucher.Amount));
    }

    // The invoice fee becomes a line with VAT, and a difference below 1 to the invoice amount is rounding.
    [Fact]
    public void CordelInvoicesGetTheirFeeLineAndRounding()
    {
        const string xml = "<Eksport><FakturaListe><Faktura><FakturaNummer>1001</FakturaNummer><FakturaDato>2026-01-31</FakturaDato><ForfallsDato>2026-02-14</ForfallsDato><Gebyr>40</Gebyr><FakturaBelop>175.30</FakturaBelop>"
            + "<Kunde><KundeNummer>10</KundeNummer><Navn>Fjord AS</Navn><Adresse><PostNummer>5003</PostNummer></Adresse></Kunde>"
            + "<FakturaLinjer><FakturaLinje><Antall>1</Antall><NettoBelop>100</NettoBelop><MvaBelop>25</MvaBelop><Beskrivelse>Vare</Beskrivelse><OrdreNummer>7</OrdreNummer></FakturaLinje></FakturaLinjer></Faktura></FakturaListe></Eksport>";

        var invoice = Assert.Single(Reader<Galsarix.Ics.FileFormats.Cordel.Cordel20XmlReader>().Read(In(xml)));

        Assert.Equal((VoucherType.Invoice, "1001", 175.30m, (decimal?)0.30m, "7", "5003"), (invoice.VoucherType, invoice.NumberFormatted, invoice.Amount, invoice.Rounding, invoice.OrderNumber, invoice.Debtor.Address.ZipCode));
        Assert.Equal(new decimal?[] { 125m, 50m }, invoice.Lines.Select(l => l.Amount));
    }

    // The Exchange files as the DI Business connector reads them: voucher kinds and customers, then open entries and payments.
    [Fact]
    public void DiBusinessExchangeFilesGiveOpenEntriesAndPayments()
    {
        var kinds = new DiBusinessExchangeVoucherKindsFileReader().Read(In("Nr;Navn\n1;Utg. faktura\n5;Bank\n")).ToDictionary(k => k.Number);
        var debtors = new DiBusinessExchangeCustomersFileReader(new AddressExtractor()).Read(In("Kunder\nNr;Navn\n10;Fjord AS\n")).ToDictionary(d => d.Number);

        var open = Reader<DiBusinessExchangeOpenTransactionsFileReader>();
        (open.VoucherKinds, open.Debtors) = (kinds, debtors);
        var entries = open.Read(In("Konto;Kunde\n1500;10;1;1001;;20260131;20260214;1250,00;250,00;Tekst;'0010015'\n3000;10;1;1001\n1500;11;5;77;1001;20260205;20260205;-1000,00;;;''\n")).ToList();

        Assert.Equal(new[] { (VoucherType.Invoice, "1001", "1001", 1250m, "Fjord AS", "0010015"), (VoucherType.Payment, "77", "1001", -1000m, Galsarix.Ics.Library.Translation.Translations.UnknownDebtor, "") },
            entries.Select(e => (e.VoucherType, e.NumberFormatted, e.InvoiceNumber, e.Amount, e.Debtor.Name, e.Kid)));

        var transactions = Reader<DiBusinessExchangeTransactionsFileReader>();
        (transactions.VoucherKinds, transactions.Debtors, transactions.ReadPayments) = (kinds, debtors, true);
        var payment = Assert.Single(transactions.Read(In("Konto;Kunde\n1500;10;;1;1001;20260131;1250,00;Faktura\n1920;10;;5;78;20260205;-1000,00;'1001';;;;;78" + new string(';', 18) + "20260205\n")));
        Assert.Equal(("78", "1001", -1000m, "Fjord AS"), (payment.NumberFormatted, payment.InvoiceNumber, payment.Amount, payment.Debtor.Name));
    }

    [Fact]
    public void EnoroCxCasesBecomeInvoicesAndCreditNotes()
    {
        const string xml = "<KundeData xmlns='http://www.elis.no/2007/XmlSchema'><Saker>"
            + "<Sak><Faktura><Fakturadato>2026-01-31T00:00:00</Fakturadato><Betalingsfrist>2026-02-14T00:00:00</Betalingsfrist><FakturaNr>1001</FakturaNr><KravSum>125.50</KravSum><KravRestSum>25.50</KravRestSum><ValutaKode>NOK</ValutaKode><Kid>0010015</Kid></Faktura>"
            + "<Debitor ErForetak='false'><Kundenr>10</Kundenr><Namn>Ola Nordmann</Namn><Adresse><Postnr>5003</Postnr><Poststad>Bergen</Poststad></Adresse></Debitor></Sak>"
            + "<Sak><Faktura><FakturaNr>1002</FakturaNr><KravSum>-50</KravSum></Faktura><Debitor><Adresse/></Debitor></Sak></Saker></KundeData>";

        var vouchers = Reader<Galsarix.Ics.FileFormats.EnoroCX.EnoroCxXmlReader>().Read(In(xml)).ToList();

        Assert.Equal(new[] { ("1001", VoucherType.Invoice, 125.50m, (decimal?)25.50m), ("1002", VoucherType.CreditNote, -50m, 0m) }, vouchers.Select(v => (v.NumberFormatted, v.VoucherType, v.Amount, v.Remainder)));
        Assert.Equal(("Ola Nordmann", "Bergen", "True"), (vouchers[0].Debtor.Name, vouchers[0].Debtor.Address.City, vouchers[0].Debtor.Properties["Debtor.IsPrivatePerson"]));
    }

    [Fact]
    public void EuTerminalenShipmentsBecomeShipmentVouchersWithTheirRows()
    {
        var file = "PICKLISTNOREADY\r\n" + Rec(116, 1, "HEAPL1", 16, "20260131CC", 56, "O42", 72, "10", 87, "Fjord AS") + "\r\n" + Rec(68, 1, "ROWPL1", 16, "0001P1", 40, "1", 52, "2", 64, "CCPCE") + "\r\n";

        var shipment = Assert.Single(Reader<Galsarix.Ics.FileFormats.EuTerminalen.EuTerminalenShipmentFileReader>().Read(In(file)));

        Assert.Equal((VoucherType.Shipment, "PL1", "O42", "10", new DateTime(2026, 1, 31)), (shipment.VoucherType, shipment.NumberFormatted, shipment.OrderNumber, shipment.Debtor.Number, shipment.Date));
        var row = Assert.Single(shipment.Lines);
        Assert.Equal(("P1", (decimal?)2m, "1"), (row.ProductNumber, row.Quantity, row.Properties["Shipment.ShippedQuantity"]));
    }

    // A complete shipment (CC) leaves no order in progress; an incomplete one (IC) does.
    [Theory]
    [InlineData("CC", "false")]
    [InlineData("IC", "true")]
    public void EuTerminalenShipmentStatusTellsWhetherTheOrderIsInProgress(string status, string inProgress)
    {
        var file = "PICKLISTNOREADY\r\n" + Rec(116, 1, "HEAPL1", 16, "20260131" + status, 56, "O42", 72, "10", 87, "Fjord AS") + "\r\n";

        var shipment = Assert.Single(Reader<Galsarix.Ics.FileFormats.EuTerminalen.EuTerminalenShipmentFileReader>().Read(In(file)));

        Assert.Equal(inProgress, shipment.Properties["OrderInProgress"]);
    }

    // Invoice type 3 and 4 are credit notes: the amounts turn negative.
    [Theory]
    [InlineData("1", 1)]
    [InlineData("3", -1)]
    public void EpixInvoiceGivesItsLinesAndLedgerTransactions(string typeOfInvoice, int sign)
    {
        var xml = "<Msg xmlns='http://www.noventus.se/epix1/genericheader.xsd'><CustomerInvoice xmlns='http://www.noventus.se/epix1/customerinvoice.xsd'>"
            + "<CustomerInvoiceHeader xmlns=''><CustomerInvoiceNo>1001</CustomerInvoiceNo><Customer><CustomerNo>10</CustomerNo><CustomerName>Fjord AB</CustomerName><InvoiceAddress><City>Lund</City></InvoiceAddress></Customer>"
            + $"<Currency>SEK</Currency><TypeOfInvoice>{typeOfInvoice}</TypeOfInvoice><DueDate>2026-02-14</DueDate><TotalAmount>125</TotalAmount><TotalVATAmount>25</TotalVATAmount><RoundingAmount>0</RoundingAmount><CreatedDate>2026-01-31</CreatedDate></CustomerInvoiceHeader>"
            + "<CustomerInvoiceLines xmlns=''><CustomerInvoiceLine><Description>Vara</Description><VATRate>25</VATRate><CusPrice>100</CusPrice></CustomerInvoiceLine></CustomerInvoiceLines>"
            + "<CodingsDebitCredit xmlns=''><CodingDebitCredit><Debit><AccountNo>1510</AccountNo><Amount>125</Amount></Debit><Credit><AccountNo>3010</AccountNo><Amount>100</Amount></Credit></CodingDebitCredit></CodingsDebitCredit></CustomerInvoice></Msg>";
        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.Epix.EpixXmlInvoiceFileReader>("CustomerLedgerAccountNumber", "'1510'").Read(In(xml)));

        Assert.Equal(("1001", sign * 125m, sign * 25m, "Lund"), (voucher.NumberFormatted, voucher.Amount, voucher.VatAmount, voucher.Debtor.Address.City));
        Assert.Equal(new decimal?[] { sign * 100m, sign * 25m }, new[] { voucher.Lines.Single().NetAmount, voucher.Lines.Single().VatAmount });
        Assert.Equal(new[] { ("3010", LedgerType.Credit, -100m), ("10", LedgerType.Debit, 125m) }, voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.LedgerType, t.GetAmount())));
    }

    [Fact]
    public void HandymanOrdersBecomeSalesOrdersWithTheirMaterials()
    {
        const string xml = "<OrderList><Order><OrderNo>7-1</OrderNo><OrderHead><OrderDate>2026-01-31T00:00:00</OrderDate><Location><Address1>Kaia</Address1><StreetNo>1</StreetNo></Location><Department><DepartmentID>2</DepartmentID></Department></OrderHead>"
            + "<Customer><CustomerNo>10</CustomerNo><CustomerName>Fjord AS</CustomerName></Customer><MaterialList>"
            + "<Material><Date>2026-01-30</Date><ItemNo>R1</ItemNo><CustomerPrice>10.005</CustomerPrice><VATRate>25</VATRate><Quantity>3</Quantity><ExcludeFromInvoice>false</ExcludeFromInvoice></Material>"
            + "<Material><Date>2026-01-30</Date><ItemNo>R2</ItemNo><CustomerPrice>99</CustomerPrice><Quantity>1</Quantity><ExcludeFromInvoice>true</ExcludeFromInvoice></Material></MaterialList></Order></OrderList>";

        var order = Assert.Single(Reader<Galsarix.Ics.FileFormats.Handyman.HandymanOrderFileReader>().Read(In(xml)));

        Assert.Equal((VoucherType.SalesOrder, "71", "2", "Kaia 1"), (order.VoucherType, order.NumberFormatted, order.DepartmentCode, order.Debtor.Address.Address1));
        var line = Assert.Single(order.Lines);
        Assert.Equal(("R1", 30.02m, 7.505m), (line.ProductNumber, line.NetAmount, line.VatAmount));
        Assert.Equal((37.525m, 30.02m), (order.Amount, order.NetAmount));
    }

    // Contact and document ids are database ids, well above 255.
    [Fact]
    public void HandymanOrderWithLargeContactAndDocumentIdsIsRead()
    {
        const string xml = "<OrderList><Order><OrderNo>7-1</OrderNo><OrderHead><OrderDate>2026-01-31T00:00:00</OrderDate><Location><Address1>Kaia</Address1></Location><Department><DepartmentID>2</DepartmentID></Department></OrderHead>"
            + "<Customer><CustomerNo>10</CustomerNo><CustomerName>Fjord AS</CustomerName></Customer>"
            + "<ContactList><Contact><HSContactId>1001</HSContactId><ContactName>Ola</ContactName></Contact></ContactList>"
            + "<DocumentList><Document><HSDocumentId>4711</HSDocumentId><Name>Rapport</Name><DocumentData>JVBERg==</DocumentData></Document></DocumentList></Order></OrderList>";

        var order = Assert.Single(Reader<Galsarix.Ics.FileFormats.Handyman.HandymanOrderFileReader>().Read(In(xml)));

        Assert.Equal(("71", "Rapport.pdf"), (order.NumberFormatted, order.PrintedInvoice.Name));
    }

    [Fact]
    public void DalnerexOrderResponseBecomesASalesOrder()
    {
        const string xml = "<OrderResponse><Header><OrderResponseNumber>5001</OrderResponseNumber><IssueDateTime>20260131120000</IssueDateTime>"
            + "<ReferenceCoded><ReferenceTypeCode>BuyersOrderNumber</ReferenceTypeCode><ReferenceNumber>P7-42</ReferenceNumber></ReferenceCoded>"
            + "<BuyerParty><AdditionalPartyID><PartyIDType>KID</PartyIDType><Identifier>0010015</Identifier></AdditionalPartyID></BuyerParty>"
            + "<ShipToParty><PartyName><NameLine>Fjord AS</NameLine></PartyName><PostalAddress><AddressLine>Kaia 1</AddressLine><PostalTownCity>Bergen</PostalTownCity><PostalCode>5003</PostalCode><CountryCode>NO</CountryCode></PostalAddress></ShipToParty></Header>"
            + "<ItemDetail><ProductID><Identifier>978</Identifier></ProductID><ItemDescription><TitleDetail>Bok</TitleDetail></ItemDescription><Quantity>2</Quantity></ItemDetail></OrderResponse>";
        var order = Assert.Single(Reader<Galsarix.Ics.FileFormats.Dalnerex.DalnerexsOrderResponseXmlFileReader>("PartnerNumber", "'P7'").Read(In(xml)));

        Assert.Equal((VoucherType.SalesOrder, 5001L, "42", "0010015", "Bergen"), (order.VoucherType, order.Number, order.OrderNumber, order.Kid, order.Debtor.Address.City));
        Assert.Equal(("978", (decimal?)2m), (order.Lines.Single().ProductNumber, order.Lines.Single().Quantity));
    }

    // The debtor number is the buyer's identifier with a D added, and the order response number when the buyer has none.
    [Fact]
    public void DalnerexOrderResponseDebtorNumberIsTheBuyersIdentifier()
    {
        string Xml(string number, string buyer) => "<OrderResponse><Header><OrderResponseNumber>" + number + "</OrderResponseNumber><IssueDateTime>20260131120000</IssueDateTime>"
            + "<ReferenceCoded><ReferenceTypeCode>BuyersOrderNumber</ReferenceTypeCode><ReferenceNumber>P7-42</ReferenceNumber></ReferenceCoded>"
            + "<BuyerParty>" + buyer + "</BuyerParty>"
            + "<ShipToParty><PartyName><NameLine>Fjord AS</NameLine></PartyName><PostalAddress><AddressLine>Kaia 1</AddressLine><PostalTownCity>Bergen</PostalTownCity><PostalCode>5003</PostalCode><CountryCode>NO</CountryCode></PostalAddress></ShipToParty></Header>"
            + "<ItemDetail><ProductID><Identifier>978</Identifier></ProductID><ItemDescription><TitleDetail>Bok</TitleDetail></ItemDescription><Quantity>2</Quantity></ItemDetail></OrderResponse>";
        var reader = Reader<Galsarix.Ics.FileFormats.Dalnerex.DalnerexsOrderResponseXmlFileReader>("PartnerNumber", "'P7'");

        var first = Assert.Single(reader.Read(In(Xml("5001", "<AdditionalPartyID><PartyIDType>KID</PartyIDType><Identifier>0010015</Identifier></AdditionalPartyID>"))));
        var second = Assert.Single(reader.Read(In(Xml("5002", "<AdditionalPartyID><PartyIDType>KID</PartyIDType><Identifier>0010023</Identifier></AdditionalPartyID>"))));
        var withoutId = Assert.Single(reader.Read(In(Xml("5003", ""))));

        Assert.Equal(new[] { "0010015D", "0010023D", "5003D" }, new[] { first, second, withoutId }.Select(o => o.Debtor.Number));
    }

    [Fact]
    public void ElconFinansFileGivesInvoicesAndCreditNotesWithCustomersFoundLaterInTheFile()
    {
        var file = Rec(110, 1, "1", 6, "000004711", 15, "00001001", 23, "260131260214", 35, "00000012550") + "\n"
            + Rec(110, 1, "9", 6, "000004711", 15, "00001002", 23, "260201260215", 35, "00000005000") + "\n"
            + Rec(214, 1, "K", 10, "000004711", 30, "Kunde AS", 85, "Veien 1", 115, "0150OSLO");

        var vouchers = Reader<Galsarix.Ics.FileFormats.ElconFinans.ElconFinansFileReader>().Read(In(file)).ToList();

        Assert.Equal(new[] { (1001L, VoucherType.Invoice, 125.50m), (1002L, VoucherType.CreditNote, -50m) }, vouchers.Select(v => (v.Number, v.VoucherType, v.Amount)));
        Assert.Equal(("Kunde AS", "0150", "OSLO"), (vouchers[0].Debtor.Name, vouchers[0].Debtor.Address.ZipCode, vouchers[0].Debtor.Address.City));
    }

    // A file with Windows line endings reads as the same file.
    [Fact]
    public void ElconFinansFileWithWindowsLineEndingsIsRead()
    {
        var file = Rec(110, 1, "1", 6, "000004711", 15, "00001001", 23, "260131260214", 35, "00000012550") + "\r\n"
            + Rec(214, 1, "K", 10, "000004711", 30, "Kunde AS", 85, "Veien 1", 115, "0150OSLO") + "\r\n";

        var voucher = Assert.Single(Reader<Galsarix.Ics.FileFormats.ElconFinans.ElconFinansFileReader>().Read(In(file)));

        Assert.Equal((1001L, 125.50m, "Kunde AS", "OSLO"), (voucher.Number, voucher.Amount, voucher.Debtor.Name, voucher.Debtor.Address.City));
    }

    // The lines of one file voucher make one voucher, numbered and owned by its customer ledger line.
    [Theory]
    [InlineData(typeof(Gbat10FileReader))]
    [InlineData(typeof(Galsarix.Ics.FileFormats.Mamut.ProTas.ProTasGbat10FileReader))]
    public void Gbat10LinesMakeOneVoucherPerFileVoucherNumber(Type readerType)
    {
        using (new ThreadCultureOverride(new System.Globalization.CultureInfo("nb-NO")))
        {
            var vouchers = CreateReader(readerType).Read(In("GBAT10;1;20260131;1;1;2026;1500;0;1250.00;10;;Fjord AS;Kaia 1;5003;Bergen;1001;0010015;20260214\n"
                + "GBAT10;1;20260131;1;1;2026;3000;3;-1000.00;0;;;;;;1001\nGBAT10;1;20260131;1;1;2026;2700;0;-250.00;0;;;;;;1001\n"
                + "GBAT10;2;20260201;1;1;2026;1500;0;-50.00;10;;Fjord AS;Kaia 1;5003;Bergen;1002\nGBAT10;2;20260201;1;1;2026;3000;3;50.00;0;;;;;;1002\n")).ToList();

            Assert.Equal(new[] { ("1001", 1250m, 3), ("1002", -50m, 2) }, vouchers.Select(v => (v.NumberFormatted, v.Amount, v.LedgerTransactions.Count())));
            Assert.Equal(("Fjord AS", "0010015", new DateTime(2026, 2, 14)), (vouchers[0].Debtor.Name, vouchers[0].Kid, vouchers[0].DateDue.Value));
        }
    }

    // A culture without a region still reads: a neutral Danish one takes the Danish customer account, the invariant one the default.
    [Theory]
    [InlineData("", "1500")]
    [InlineData("da", "5600")]
    public void Gbat10CustomerLineIsFoundUnderACultureWithoutARegion(string culture, string customerAccount)
    {
        using (new ThreadCultureOverride(new System.Globalization.CultureInfo(culture)))
        {
            var voucher = Assert.Single(CreateReader(typeof(Gbat10FileReader)).Read(In("GBAT10;1;20260131;1;1;2026;" + customerAccount + ";0;1250.00;10;;Fjord AS;Kaia 1;5003;Bergen;1001\n"
                + "GBAT10;1;20260131;1;1;2026;3000;3;-1250.00;0;;;;;;1001\n")));

            Assert.Equal(("1001", 1250m, "10", "Fjord AS"), (voucher.NumberFormatted, voucher.Amount, voucher.Debtor.Number, voucher.Debtor.Name));
        }
    }

    // The customers of a file are kept in the account file, so later files without them still find them.
    [Fact]
    public void InfoEasyAccountsArePersistedForLaterFiles()
    {
        var accountFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "accounts.txt");
        var setting = new[] { "AccountFile", Newtonsoft.Json.JsonConvert.SerializeObject(accountFile) };
        var first = Reader<InfoEasyFileReader>(setting);
        Assert.Empty(first.Read(In(new AccountRecord { Number = "42", Name = "Fjord AS", City = "Bergen" }.Record + "\n")));
        first.PersistData();

        var second = Reader<InfoEasyFileReader>(setting);
        second.Read(In("")).ToList();
        Assert.Equal(("Fjord AS", "Bergen"), (second.Accounts["42"].Name, second.Accounts["42"].Address.City));
    }

    // Each dimension of a transaction is read from its own columns, also the two that sit side by side.
    [Fact]
    public void InfoEasyTransactionDimensionsAreReadFromTheirOwnColumns()
    {
        var line = Rec(995, 1, "7", 13, "000001001", 31, "20260131", 47, "06", 50, "H", 51, "003000", 57, "100", 60, "200", 66, "300", 72, "400", 128, "125.00");

        var transaction = Assert.Single(Assert.Single(Reader<InfoEasyFileReader>("ReadTransactions", "true").Read(In(line + "\n"))).LedgerTransactions);

        Assert.Equal(new[] { "100", "200", "300", "400" }, new[] { "A", "B", "C", "D" }.Select(d => transaction.Properties["InfoEasy.Dimension" + d]));
    }

    // Rows with a zip code in their address are invoices of their customer; rows without are cash sales.
    [Fact]
    public void InforM3EconomyTransactionsBecomeInvoices()
    {
        const string row = "<EconomyTransDistr><TRCD>10</TRCD><ACDT>20260131</ACDT><DUDT>20260214</DUDT><CUCD>NOK</CUCD><FTCO>NO</FTCO><CUNO>10</CUNO><CUNM>Fjord AS</CUNM><CUA1>Kaia 1</CUA1>";
        var xml = "<Envelope xmlns='http://www.intentia.com/MBM'><Body><EconomyTransDistr_Out>"
            + row + "<CUA2>5003 Bergen</CUA2><CINO>1001</CINO><ACAM>1250</ACAM><CVT1>250</CVT1></EconomyTransDistr>"
            + row + "<CINO>1002</CINO><ACAM>100</ACAM><CVT1>20</CVT1></EconomyTransDistr></EconomyTransDistr_Out></Body></Envelope>";

        var vouchers = Reader<Galsarix.Ics.FileFormats.InforM3.MNS206MI.InforM3_MNS206_MBM_FileReader>().Read(In(xml)).ToList();

        Assert.Equal(new[] { ("1001", VoucherType.Invoice, "10", 1250m, (decimal?)1000m), ("1002", VoucherType.Invoice, "CASH", 100m, 80m) },
            vouchers.Select(v => (v.NumberFormatted, v.VoucherType, v.Debtor.Number, v.Amount, v.NetAmount)));
        Assert.Equal(("5003", "Bergen", new DateTime(2026, 2, 14)), (vouchers[0].Debtor.Address.ZipCode, vouchers[0].Debtor.Address.City, vouchers[0].DateDue.Value));
    }

    // Tax code 3 lines carry 25 % VAT on their net amount.
    [Fact]
    public void IxrinixInvoiceRecordsAndTheirLinesMakeInvoices()
    {
        var vouchers = Reader<IxrinixCsvFileReader>().Read(In("0;;00010;01001;;310126;140226;125.00;25.00;;100.00;;;;Service;Fjord AS;Kaia 1;;5003;Bergen;;;;;;;Ref\r\n1;V1;Vare;stk;2;50.00;100.00;;3;3000\r\n")).ToList();

        var invoice = Assert.Single(vouchers);
        Assert.Equal(("1001", "10", "Ref", 125m, new DateTime(2026, 2, 14)), (invoice.NumberFormatted, invoice.Debtor.Number, invoice.DebtorReference, invoice.Amount, invoice.DateDue.Value));
        var line = Assert.Single(invoice.Lines);
        Assert.Equal(new decimal?[] { 100m, 25m, 125m }, new[] { line.NetAmount, line.VatAmount, line.Amount });
    }

    // Numbers with a decimal comma or padded with spaces are read; prices are rounded to two decimals.
    [Fact]
    public void LnPInvoiceExportGivesOneInvoicePerSalesOrder()
    {
        const string xml = "<InvoiceExportData><Header><Date>31.01.2026 12.00.00</Date><IntfCode>FL130</IntfCode></Header><Invoice><InvoiceNo>9001</InvoiceNo><DeliveryNotes><DeliveryNoteData><SalesOrders>"
            + "<SalesOrderData><SalesOrderNo>5001</SalesOrderNo><LineItems><LineItemData><ProductID>42</ProductID><Quantity>2,5</Quantity><UnitPrice> 100.005 </UnitPrice></LineItemData></LineItems></SalesOrderData>"
            + "</SalesOrders></DeliveryNoteData></DeliveryNotes></Invoice></InvoiceExportData>";

        var invoice = Assert.Single(Reader<Galsarix.Ics.FileFormats.LnP.LnPInvoiceExportDataFileReader>().Read(In(xml)));

        Assert.Equal(("5001", "9001", new DateTime(2026, 1, 31, 12, 0, 0), (decimal?)250.025m), (invoice.NumberFormatted, invoice.InvoiceNumber, invoice.Date, invoice.NetAmount));
        Assert.Equal(("42", (decimal?)2.5m, (decimal?)100.01m), (invoice.Lines.Single().ProductNumber, invoice.Lines.Single().Quantity, invoice.Lines.Single().NetUnitPrice));
    }

    // A decimal comma in a number padded with spaces is read as well.
    [Fact]
    public void LnPInvoiceExportReadsPaddedNumbersWithADecimalComma()
    {
        const string xml = "<InvoiceExportData><Header><Date>31.01.2026 12.00.00</Date><IntfCode>FL130</IntfCode></Header><Invoice><InvoiceNo>9001</InvoiceNo><DeliveryNotes><DeliveryNoteData><SalesOrders>"
            + "<SalesOrderData><SalesOrderNo>5001</SalesOrderNo><LineItems><LineItemData><ProductID>42</ProductID><Quantity> 2,5 </Quantity><UnitPrice> 100,5 </UnitPrice></LineItemData></LineItems></SalesOrderData>"
            + "</SalesOrders></DeliveryNoteData></DeliveryNotes></Invoice></InvoiceExportData>";

        var line = Assert.Single(Assert.Single(Reader<Galsarix.Ics.FileFormats.LnP.LnPInvoiceExportDataFileReader>().Read(In(xml))).Lines);

        Assert.Equal(((decimal?)2.5m, (decimal?)100.5m), (line.Quantity, line.NetUnitPrice));
    }

    // The due date is read with the configured date format, as the date is.
    [Fact]
    public void MultipleAccountColumnsCsvReadsTheDueDateWithTheDateFormat()
    {
        var reader = Reader<MultipleAccountColumnsCsvLedgerTransactionFileReader>("ColumnAccountMapping", "'1;1920;3000\\n2;1920;3000'",
            "DateColumn", "0", "DateDueColumn", "3", "VoucherNumberColumn", "4", "DateFormat", "'yyyyMMdd'");

        var voucher = Assert.Single(reader.Read(In("Dato;Inn;Ut;Forfall;Bilag\r\n20260131;125.50;-125.50;20260214;7\r\n")));

        Assert.Equal(new[] { ("1920", 125.50m, (DateTime?)new DateTime(2026, 2, 14)), ("3000", -125.50m, new DateTime(2026, 2, 14)) },
            voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.GetAmount(), t.DateDue)));
    }

    // The transaction type gives the sign; the records read are written back as they were.
    [Fact]
    public void M21RecordsReadAndWriteBackTheSameFile()
    {
        var lines = new[]
        {
            Rec(242, 1, "100", 11, "10", 27, "310126Fjord AS", 73, "Kaia 1", 123, "5003", 169, "12550", 182, "140226Husleie", 222, "P1001", 238, "01NOK"),
            Rec(242, 1, "100", 11, "10", 27, "310126Fjord AS", 73, "Kaia 1", 123, "5003", 169, "-5000", 182, "140226", 222, "P1002", 238, "02NOK"),
        };

        var vouchers = Reader<Galsarix.Ics.FileFormats.M21.M21FileReader>().Read(In(string.Join(Environment.NewLine, lines))).ToList();
        Assert.Equal(new[] { (1001L, VoucherType.Invoice, 125.50m), (1002L, VoucherType.CreditNote, -50m) }, vouchers.Select(v => (v.Number, v.VoucherType, v.Amount)));

        var written = new MemoryStream();
        new Galsarix.Ics.FileFormats.M21.M21FileWriter().Write(written, vouchers);
        Assert.Equal(lines, Encoding.UTF8.GetString(written.ToArray()).TrimStart('\uFEFF').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    // A settlement makes one balanced voucher: the gross amount, or each transaction when asked, less the fee.
    [Theory]
    [InlineData(false, new[] { -300.0 })]
    [InlineData(true, new[] { -100.0, -200.0 })]
    public void NetsTellerSettlementBecomesABalancedVoucher(bool individual, double[] transactions)
    {
        const string xml = "<SettlementReport xmlns='http://app.teller.no/XMLSchema/SettlementReport.xsd'><CardAcceptorDetailsInfo AcquirerId='1' SettlementCardAcceptorNum='77'><PaymentsInfo SettlementNum='4711'>"
            + "<ActualSettlementDate>2026-01-31</ActualSettlementDate><SettlementCurrencyCode>NOK</SettlementCurrencyCode><GrossTransactionAmount>300.00</GrossTransactionAmount><ServiceChargeAmount>-3.00</ServiceChargeAmount><ExpectedNetSettlementAmount>297.00</ExpectedNetSettlementAmount>"
            + "<BatchInfo><TransactionLevel TransactionNum='1'><TransactionSettlementAmount>100.00</TransactionSettlementAmount></TransactionLevel><TransactionLevel TransactionNum='2'><TransactionSettlementAmount>200.00</TransactionSettlementAmount></TransactionLevel></BatchInfo></PaymentsInfo></CardAcceptorDetailsInfo></SettlementReport>";
        var reader = Reader<Galsarix.Ics.FileFormats.NetsTeller.NetsTellerSettlementXmlReader>("TransactionAmountAccount", "'3000'", "ServiceFeeAccountNumber", "'7770'", "SettlementAccountNumber", "'1920'", "ReadIndividualTransactions", individual ? "true" : "false");

        var voucher = Assert.Single(reader.Read(In(xml)));

        Assert.Equal((4711L, new DateTime(2026, 1, 31)), (voucher.Number, voucher.Date));
        Assert.Equal(transactions.Select(a => ("3000", (decimal)a)).Concat(new[] { ("7770", 3m), ("1920", 297m) }), voucher.LedgerTransactions.Select(t => (t.AccountNumber, t.GetAmount())));
    }

    [Fact]
    public void OcrPaymentsWrittenByTheOcrWriterAreReadBack()
    {
        var written = new MemoryStream();
        new OcrPaymentFileWriter().Write(written, new IVoucher[] { new Voucher { VoucherType = VoucherType.Payment, Amount = -99.95m, Date = new DateTime(2026, 1, 31), Kid = "100426", CreditorBankAccountNumber = "12345678903", Properties = new Dictionary<string, string>() } });

        var payment = Assert.Single(Reader<OcrPaymentFileReader>().Read(new MemoryStream(written.ToArray())));

        Assert.Equal((-99.95m, "100426", "12345678903", new DateTime(2026, 1, 31)), (payment.Amount, payment.Kid, payment.CreditorBankAccountNumber, payment.Date));
    }

    /// <summary>
    /// A KID written twice is skipped once, and the end and stop records count only the change records written.
    /// </summary>
    [Fact]
    public void AvtalegiroKidBytteCountsOnlyTheWrittenChangeRecords()
    {
        var kid = Kid.GenerateStandardKid("{C:5}{I:4}{M10}", "123", "45", null);
        var vouchers = new IVoucher[] { new Voucher { VoucherType = VoucherType.Invoice, Amount = 100m, Date = new DateTime(2026, 1, 31), Kid = kid }, new Voucher { VoucherType = VoucherType.Invoice, Amount = 100m, Date = new DateTime(2026, 1, 31), Kid = kid } };
        var written = new MemoryStream();

        new Galsarix.Ics.FileFormats.Ocr.AvtalegiroKidBytteFileWriter { OldKidFormat = "{C:5}{I:4}{M10}", NewKidFormat = "{C:6}{I:6}{M10}", OldAccountNumber = "12345678903", NewAccountNumber = "12345678903" }.Write(written, vouchers);

        var lines = Encoding.ASCII.GetString(written.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "00000001", "00000001" }, lines.Where(l => l.Substring(6, 2) == "88" || l.Substring(6, 2) == "89").Select(l => l.Substring(8, 8)));
    }
}
