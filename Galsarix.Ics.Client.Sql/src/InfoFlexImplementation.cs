/*
 * Reads invoices, their lines and vehicle details from an InfoFlex database over Firebird or ODBC,
 * and maps them onto the shared invoice contracts by overriding hooks of the SQL base class. The
 * header query is built from settings and an invoice-number range, and each row is turned into an
 * invoice with prepayments, a remainder and extra properties. GetInvoice and OnInvoiceRead store
 * vehicle, deductible and insurance values as invariant-culture properties, and AddLinesToInvoice
 * parses them back. Consumables are shared state: CreateSelectInvoiceLinesCommand resets the
 * dictionary, GetInvoiceLine fills it per invoice, and AddLinesToInvoice turns it into extra
 * lines, so that order is required.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using CashPayment = Galsarix.Ics.ServiceContracts.CashPayment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using Galsarix.Ics.Client.Files;
using System.Globalization;
using static Galsarix.Ics.ServiceContracts.InvoicePropertyExtensions;

namespace Galsarix.Ics.Client.Sql
{
    public class InfoFlexImplementation : SqlImplementationBase<InfoFlexSqlSettings>
    {
        /// <summary>
        /// Each name is used three ways: the query selects ORH_&lt;name&gt; and
        /// ORH_&lt;name&gt;KTO, GetInvoice reads those same columns back, and the name becomes the
        /// PaymentMethodCode. A new entry therefore needs both columns to exist in ORDHUV.
        /// </summary>
        static readonly string[] PrePaymentMethods = new[] { "KONTANT", "KORT", "PRESKORT", "KORT2", "SWISH" };
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// Maps a formatted invoice number to consumables buckets, one per sales account and VAT
        /// percentage pair. Replaced for each line batch, filled by GetInvoiceLine and read by
        /// AddLinesToInvoice.
        /// </summary>
        private Dictionary<string, List<InfoflexLineConsumables>> _consumables;

        public InfoFlexImplementation(InfoFlexSqlSettings settings, AddressExtractor addressExtractor)
            : base(settings)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
            // These defaults are set on the injected extractor itself, so any other user of the
            // same instance also gets them.
            _addressExtractor.DefaultCountryCode = "SE";
            _addressExtractor.DefaultCountry = "Sweden";
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            // An injected connection takes precedence over the connection string.
            if (OverrideConnection != null)
                return OverrideConnection;

            // A connection string containing "DSN=" is treated as an ODBC data source; any other
            // string is opened as Firebird.
            if (Settings.ConnectionString.Contains("DSN="))
            {
                return new OdbcConnection(Settings.ConnectionString);
            }
            else
            {
                return new FbConnection(Settings.ConnectionString);
            }
        }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // Printed documents are only attached when all invoices are exported. The base results
            // and the path format go to FileInvoiceReader.GetPrintedDocuments.
            if (!exportOpenOnly && !string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
                return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, exportOpenOnly: false), Settings.PrintedDocumentPathFormat);

            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            var cashPayments = new List<CashPayment>();
            // Each method with a nonzero amount becomes a credit cash payment, and a null column
            // counts as zero. For example, KONTANT 500 with KORT 0 gives one payment of 500.
            foreach (var paymentMethod in PrePaymentMethods)
            {
                decimal amount = reader.ReadDecimal($"ORH_{paymentMethod}") ?? decimal.Zero;

                if (amount != decimal.Zero)
                {
                    cashPayments.Add(new CashPayment
                    {
                        PaymentMethodCode = paymentMethod,
                        AccountNumber = reader.ReadString($"ORH_{paymentMethod}KTO"),
                        Amount = amount,
                        LedgerType = LedgerType.Credit,
                    });
                }
            }

            // The account is recorded only when a single method covers the full amount. A 1250
            // invoice paid with KORT 1250 gets CashAccountNumber, but KORT 1000 plus SWISH 250
            // does not.
            if (cashPayments.Count == 1)
            {
                var cashPayment = cashPayments.Single();
                if (cashPayment.Amount == invoice.Amount)
                    invoice.Properties = invoice.Properties.AddOrCreate("CashAccountNumber", cashPayment.AccountNumber);
            }

            // Both come from query columns that are also added into Amount and NetAmount. They are
            // kept as invariant-culture strings on the invoice properties.
            var warrantyAmount = reader.ReadDecimal("WarrantyAmount");
            var internalAmount = reader.ReadDecimal("InternalAmount");

            invoice.Properties = invoice.Properties.AddOrCreate("InfoFlex.WarrantyAmount", warrantyAmount.ToInvariantCultureString());
            invoice.Properties = invoice.Properties.AddOrCreate("InfoFlex.InternalAmount", internalAmount.ToInvariantCultureString());

            // Because the query adds the warranty and internal sums into Amount, this subtraction
            // returns to ORH_SUMMAINKL minus prepayments. Example: Amount 1250, warranty 200,
            // internal 50 and a KORT payment of 300 gives 1250 - 200 - 50 - 300 = 700. For
            // open-only export, Remainder stays as the base set it.
            if (!exportOpenOnly)
            {
                // Infoflex details: WarrantyAmount is included in NetAmount and VatAmount. 
                // Taxable amount must be reduced by WarrantyAmount & InternalAmount:
                invoice.Remainder = invoice.Amount - warrantyAmount - internalAmount - cashPayments.Sum(p => p.Amount);
            }

            // Assigned after the loop. AddLinesToInvoice later appends internal and warranty
            // movements to this array.
            invoice.CashPayments = cashPayments.ToArray();
            return invoice;
        }

        public static string GenerateQueryForSelectInvoicesCommand(InfoFlexSqlSettings settings, Range range)
        {
            // Firebird's FIRST n must follow select directly. MaximumRows 100 gives "select FIRST
            // 100", and a null limit adds nothing.
            var command = new StringBuilder("select"
                + (settings.MaximumRows.HasValue ? string.Format(" FIRST {0}", settings.MaximumRows.Value) : null));

            // The aliases are the names read by this class and the base reader. NetAmount and
            // Amount include the warranty and internal sums. KID is filled only when F.SHOWOPID is
            // 'T'. OrganisationNumber falls back to K.KUN_ORGN when the payer VAT number is empty
            // or null. Email prefers the type 3 address, then type 2, then the payer mail.
            command.AppendLine(@"
                CASE WHEN O.ORH_STAT = 'KON' THEN 1 ELSE 0 END AS CashInvoice, 
                O.ORH_DOKN InvoiceNumber,
                O.ORH_BETKUNR CustomerNumber,
                C.PAYER_NAME Name, 
                C.PAYER_ADRESS_1 Address1,
                C.PAYER_ADRESS_2 Address2,
                C.PAYER_ZIP_AND_CITY ZipAndCity,
                O.ORH_MOMSBEL VatAmount,
                O.ORH_UTJ Rounding,
                O.ORH_DOKD InvoiceDate,
                O.ORH_FORFDAT DueDate,
                (O.ORH_SUMMAEXKL + O.ORH_SUMMAGAR + O.ORH_SUMMAINT) NetAmount,
                (O.ORH_SUMMAINKL + O.ORH_SUMMAGAR + O.ORH_SUMMAINT) Amount,
                O.ORH_SUMMAGAR WarrantyAmount,
                O.ORH_SUMMAINT InternalAmount,  
                O.ORH_RENR Reference,
                O.ORH_REF ReferenceNumber, 
                (CASE WHEN F.SHOWOPID = 'T' THEN O.OCR ELSE NULL END) KID,
                C.PAYER_PHONE Phone, 
                K.KUN_TEL2 CellPhone, 
                (CASE WHEN C.PAYER_VATNO = '' OR C.PAYER_VATNO IS NULL THEN K.KUN_ORGN ELSE C.PAYER_VATNO END) OrganisationNumber,
                COALESCE(INVEM.EMAIL, EM.EMAIL, C.PAYER_MAIL) Email,
                C.VEHICLE_NO CarRegistrationNumber, 
                C.MANUFACTURER CarMake, 
                C.MODEL CarModel, 
                C.VIN CarVehicleIdentificationNumber, 
                C.REGISTRATION_DATE CarRegistrationDate,
                O.ORH_MILS CarMileage,
                F.SJVRSK2KTO DeductibleAccountNumber, 
                O.ORH_SJRISK DeductibleAmount,
                O.ORH_SJRISKMOMS DeductibleVatAmount, 
                O.ORH_MOMS3 InsuranceVatAmount");

            // Prepayment columns get no alias, so GetInvoice reads them by their raw column names.
            foreach (var prePaymentMethod in PrePaymentMethods)
            {
                command.AppendLine(@", o.ORH_" + prePaymentMethod + @"
                                , o.ORH_" + prePaymentMethod + @"KTO");
            }
            // FIRREG is joined on 1=1, so every order row is paired with each FIRREG row. Only
            // rows with ORH_FANR set and status KON, FAK or SAM are selected, and CashInvoice is 1
            // only for KON.
            command.AppendLine(@" FROM ORDHUV O
INNER JOIN FIRREG F ON 1=1
INNER JOIN INVOICEINDIVIDUAL C ON C.INVOICE_NO = O.ORH_DOKN
INNER JOIN KUNREG K ON O.ORH_BETKUNR = K.KUN_KUNR
LEFT OUTER JOIN KUNREG_EMAIL EM ON EM.KUND_NR = K.KUN_KUNR AND EM.EMAIL_TYP = 2
LEFT OUTER JOIN KUNREG_EMAIL INVEM ON INVEM.KUND_NR = KUN_KUNR AND INVEM.EMAIL_TYP = 3
            WHERE O.ORH_FANR is not null AND O.ORH_STAT IN ('KON','FAK','SAM') ");

            // The filter text is inserted into the SQL as written, wrapped in parentheses and
            // joined with and.
            if (!settings.SqlFilter.IsNullOrEmpty())
                command.AppendLine(@" and (" + settings.SqlFilter + ")");

            // Both bounds are inclusive. From 1000 and To 1050 select documents 1000 through 1050,
            // and a missing bound leaves that side open.
            if (range.From.HasValue)
                command.AppendLine(
                    string.Format(" and O.ORH_DOKN >= {0}", range.From.Value)
                    );

            if (range.To.HasValue)
                command.AppendLine(
                    string.Format(" and O.ORH_DOKN <= {0}", range.To.Value)
                    );

            // StartDate gives only a lower bound on ORH_DOKD, written as a yyyy-MM-dd literal.
            if (settings.StartDate.HasValue)
                command.AppendLine(
                    string.Format(" and O.ORH_DOKD >= '{0:yyyy-MM-dd}'", settings.StartDate.Value)
                    );

            // Rows come back in ascending document number.
            command.AppendLine(@" ORDER BY O.ORH_DOKN");

            return command.ToString();
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            // A debtor with an address is required because the parsed zip, city and country are
            // written onto it.
            if (invoice?.Debtor == null)
                throw new ArgumentNullException(nameof(Invoice.Debtor));

            if (invoice.Debtor?.Address == null)
                throw new ArgumentNullException(nameof(Invoice.Debtor));

            var zipAndCity = reader.ReadString("ZipAndCity");
            // The combined zip-and-city field is parsed as an address without a name line. When
            // parsing yields nothing, the address keeps its existing values.
            var address = _addressExtractor.Extract(zipAndCity, false);
            // Only these four fields are replaced; the street lines from the base mapping stay as
            // they are.
            if (address != null)
            {
                invoice.Debtor.Address.ZipCode = address.ZipCode;
                invoice.Debtor.Address.City = address.City;
                invoice.Debtor.Address.CountryCode = address.CountryCode;
                invoice.Debtor.Address.Country = address.Country;
            }

            // Vehicle values are stored as properties so AddLinesToInvoice can build its header
            // lines. The date uses invariant culture so ParseDateNullable there can read it back.
            properties.Add("CarRegistrationNumber", reader.ReadString("CarRegistrationNumber"));
            properties.Add("CarMake", reader.ReadString("CarMake"));
            properties.Add("CarModel", reader.ReadString("CarModel"));
            properties.Add("CarRegistrationDate", ReadDate(reader, "CarRegistrationDate")?.ToString(CultureInfo.InvariantCulture));
            properties.Add("CarMileage", reader.ReadInt("CarMileage").ToInvariantCultureString());

            var infoflexDeductibleVatAmount = reader.ReadDecimal("DeductibleVatAmount");
            // A nonzero VAT on the deductible aborts this invoice with an exception, while null
            // and zero pass.
            if ((infoflexDeductibleVatAmount ?? decimal.Zero) != decimal.Zero)
            {
                throw new Exception($"{invoice.GetName()} has {infoflexDeductibleVatAmount.Value.ToAmountString()} as a VAT amount on the deductible (egenandel). This is not supported and should not be used in Norway, where deductible is always without VAT.");
            }
            // Stored as invariant-culture strings; AddLinesToInvoice parses them back with
            // ToDecimalNullable.
            properties.Add("Infoflex.DeductibleAmount", reader.ReadDecimal("DeductibleAmount")?.ToString(CultureInfo.InvariantCulture));
            properties.Add("Infoflex.DeductibleAccountNumber", reader.ReadString("DeductibleAccountNumber"));
            properties.Add("Infoflex.InsuranceVatAmount", reader.ReadDecimal("InsuranceVatAmount")?.ToString(CultureInfo.InvariantCulture));
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The generated query takes none of these criteria, so any configured value is
            // rejected instead of being ignored. Open-only export is always rejected too.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                throw new NotSupportedException("CashInvoiceCriteria is not supported");

            if (exportOpenOnly)
                throw new Exception("exportOpenOnly is not supported");

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = GenerateQueryForSelectInvoicesCommand(Settings, range);
            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // When line reading is off, null is returned and the consumables dictionary is not
            // created.
            if (!Settings.GetInvoiceLines)
                return null;

            // A fresh dictionary for each batch keeps totals from an earlier batch from carrying
            // over.
            _consumables = new Dictionary<string, List<InfoflexLineConsumables>>();

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            // Numbers are joined without quotes, so invoices 1001 and 1002 give "IN (1001,1002)".
            command.CommandText = CreateSelectInvoiceLinesQuery(invoices.Select(i => i.NumberFormatted));

            return command;
        }

        public static string CreateSelectInvoiceLinesQuery(IEnumerable<string> invoiceNumbers)
        {
            // Aliases match what the base line reader and GetInvoiceLine read. VatAmount is
            // ORD_SUMMAINKL minus ORD_SUMMAEXKL, and TotalCostPrice is ORD_ANTA times ORD_INPRIS.
            return @"SELECT ORD_DOKN InvoiceNumber, ORD_BETALARE CustomerNumber, ORD_ARTN ProductNumber, ORD_ANTA Quantity, ORD_ARTB Text, (ORD_ANTA * ORD_INPRIS) TotalCostPrice, ORD_TYP LineType, ORD_SUMMAEXKL NetAmount, (ORD_SUMMAINKL-ORD_SUMMAEXKL) VatAmount, ORD_SUMMAINKL Amount, ORD_RABA DiscountPercentage, ORD_RABATT_BEL DiscountAmount, ORD_SUMMAFORBR ConsumablesNetAmount, ORD_FORBRKTO ConsumablesSalesAccount, ORD_MOMS VatPercentage, ORD_KTO SalesAccount, ORD_FORBRKTO, ORD_LUKTO, ORD_FORDRKTO DebitAccount, ORD_KOD Code FROM ORDRAD WHERE ORD_DOKN IN (" + string.Join(",", invoiceNumbers) + ")";
        }

        /// <summary>
        /// When header is captured, lines are not yet available. It is therefore
        /// necessary to read lines before spoiling AddLinesToInvoice
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);

            // These two properties are the keys AddLinesToInvoice groups by when it creates
            // internal and warranty cash payments.
            line.Properties = line.Properties
                .AddOrCreate("Line.InfoFlex.DebitAccount", reader.ReadString("DebitAccount"))
                .AddOrCreate("Line.InfoFlex.Code", reader.ReadString("Code"));

            var invoiceNumber = reader.ReadString("InvoiceNumber");
            var salesAccount = reader.ReadString("ConsumablesSalesAccount");
            var vatPercentage = reader.ReadDecimal("VatPercentage");
            // Gets or creates the bucket list for this invoice number.
            var consumables = _consumables.ContainsKey(invoiceNumber) ? _consumables[invoiceNumber] : _consumables[invoiceNumber] = new List<InfoflexLineConsumables>();
            // Lines that share a sales account and VAT percentage add up in one bucket. Two 25%
            // lines on account 3010 with 12.40 and 7.60 give one bucket of 20.00, while 3010 at
            // 12% gets its own bucket.
            var consumablesThisLine = consumables.FirstOrDefault(l => l.ConsumablesSalesAccount == salesAccount && l.VatPercentage == vatPercentage);
            if (consumablesThisLine == null)
            {
                consumablesThisLine = new InfoflexLineConsumables
                {
                    ConsumablesSalesAccount = salesAccount,
                    VatPercentage = vatPercentage,
                };
                consumables.Add(consumablesThisLine);
            }
            // A null amount adds zero. The sum stays unrounded here, and rounding happens once per
            // bucket in AddLinesToInvoice.
            consumablesThisLine.ConsumablesNetAmount += reader.ReadDecimal("ConsumablesNetAmount") ?? 0;

            return line;
        }

        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            const int percentDivisor = 100;
            const int quantityOne = 1;

            // Reads the vehicle properties that OnInvoiceRead stored.
            var carMake = invoice.Properties.TryGet("CarMake");
            var carModel = invoice.Properties.TryGet("CarModel");
            var carVehicleIdentificationNumber = invoice.Properties.TryGet("CarVehicleIdentificationNumber");
            var carRegistrationNumber = invoice.Properties.TryGet("CarRegistrationNumber");
            var carRegistrationDate = invoice.Properties.TryGet("CarRegistrationDate").ParseDateNullable(CultureInfo.InvariantCulture);
            var carMileage = invoice.Properties.TryGet("CarMileage").ToInt32Nullable(CultureInfo.InvariantCulture);

            // With a registration number, two text-only lines with zero amounts are put at the
            // top: make, model and chassis number, then plate, first registration date and
            // mileage.
            if (!carRegistrationNumber.IsNullOrEmpty())
            {
                lines.InsertRange(0, new[]
                {
                    new InvoiceLine
                    {
                        // The chassis part is left out when no VIN is present.
                        Text = carMake + " " + carModel + (carVehicleIdentificationNumber.IsNullOrEmpty() ? null : ", Chassisnr. " +  carVehicleIdentificationNumber),
                        Quantity = 0,
                        NetAmount = 0,
                        VatAmount = 0,
                        Amount = 0,
                    },
                    new InvoiceLine
                    {
                        Text = $"Reg.nr. {carRegistrationNumber}" +
                                (carRegistrationDate != null ? ", Første reg. dato " + carRegistrationDate.Value.ToShortDateString() : null) +
                                (carMileage != null ? ", Km. stand " + carMileage : null),
                        Quantity = 0,
                        NetAmount = 0,
                        VatAmount = 0,
                        Amount = 0,
                    },
                });
            }

            // Adds one consumables line per account and VAT bucket.
            if (_consumables.ContainsKey(invoice.NumberFormatted))
            {
                foreach (var consumablesOnThisVatRatioLine in _consumables[invoice.NumberFormatted])
                {
                    // Net is rounded first and VAT is taken from the rounded net. At 25% a rounded
                    // net of 20.00 gives 0.25 × 20.00 = 5.00 before RoundTotal, so the amount is
                    // 25.00.
                    var roundedConsumablesNetAmount = RoundTotal(consumablesOnThisVatRatioLine.ConsumablesNetAmount);
                    var consumablesOnThisVatRatioVatAmount = RoundTotal((consumablesOnThisVatRatioLine.VatPercentage / percentDivisor) * roundedConsumablesNetAmount);

                    lines.Add(new InvoiceLine
                    {
                        Text = Galsarix.Ics.Library.Translation.Translations.Consumables,
                        Quantity = quantityOne,
                        NetAmount = roundedConsumablesNetAmount,
                        VatAmount = consumablesOnThisVatRatioVatAmount,
                        Amount = roundedConsumablesNetAmount + consumablesOnThisVatRatioVatAmount,
                        VatPercentage = consumablesOnThisVatRatioLine.VatPercentage,
                        SalesAccount = consumablesOnThisVatRatioLine.ConsumablesSalesAccount,
                    });
                }
            }

            var infoflexDeductibleAmount = invoice.Properties.TryGet("Infoflex.DeductibleAmount").ToDecimalNullable(CultureInfo.InvariantCulture);
            // A nonzero deductible removes text-only lines already named Deductible, then adds one
            // line with the deductible amount, no VAT, and the deductible account as sales
            // account.
            if ((infoflexDeductibleAmount ?? decimal.Zero) != decimal.Zero)
            {
                lines.RemoveAll(l => l.Text.EqualText(Galsarix.Ics.Library.Translation.Translations.Deductible) && !l.HasAmounts());
                lines.Add(new InvoiceLine()
                {
                    Text = Galsarix.Ics.Library.Translation.Translations.Deductible,
                    Quantity = quantityOne,
                    NetAmount = infoflexDeductibleAmount,
                    VatAmount = 0,
                    Amount = infoflexDeductibleAmount,
                    SalesAccount = invoice.Properties.TryGet("Infoflex.DeductibleAccountNumber"),
                });
            }

            var infoflexInsuranceVatAmount = invoice.Properties.TryGet("Infoflex.InsuranceVatAmount").ToDecimalNullable(CultureInfo.InvariantCulture);
            // A nonzero insurance VAT stops this invoice with NotSupportedException.
            if ((infoflexInsuranceVatAmount ?? decimal.Zero) != decimal.Zero)
            {
                lines.RemoveAll(l => l.Text.EqualText("MOMS PÅ SKADE") && !l.HasAmounts());
                throw new NotSupportedException($"Insurance invoices where VAT is billed to the owner instead of the insurance company are not yet supported, so {invoice.GetName()} must be skipped. See https://tracker.example/#/tasks/14117306");
            }

            foreach (var cashMovement in lines
                .GroupBy(l => new
                {
                    Code = l.Properties.TryGet("Line.InfoFlex.Code"),
                    Account = l.Properties.TryGet("Line.InfoFlex.DebitAccount"),
                })
                .Select(g => new
                {
                    DebitAccount = g.Key.Account,
                    Amount = g.Sum(l => l.Amount ?? decimal.Zero),
                    Code = g.Key.Code,
                })
                .Where(g => g.Amount != decimal.Zero && g.DebitAccount.IsNotNullOrEmpty() && (g.Code == "I" || g.Code == "G")))
            {
                invoice.CashPayments = invoice.CashPayments.AddArray(new CashPayment
                {
                    LedgerType = LedgerType.Credit,
                    Amount = cashMovement.Amount,
                    AccountNumber = cashMovement.DebitAccount,
                    PaymentMethodCode = cashMovement.Code == "I" ? "INTERN" : "GARANTI",
                });
            }

            // The final array includes the inserted vehicle lines and the appended consumables and
            // deductible lines.
            invoice.Lines = lines.ToArray();
        }

        /// <summary>
        /// Running consumables total for one account and VAT percentage pair on one invoice.
        /// </summary>
        class InfoflexLineConsumables
        {
            public decimal ConsumablesNetAmount { get; set; }
            public string ConsumablesSalesAccount { get; set; }
            public decimal? VatPercentage { get; set; }
        }
    }
}
