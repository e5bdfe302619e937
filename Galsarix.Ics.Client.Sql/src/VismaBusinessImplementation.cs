/*
 * Reads invoices, payments, debtors and ledger bundles from the SQL tables of an accounting
 * database (CustTr, OrdDoc, Actor, WaBnd, WaVo and others), and writes order attachments,
 * collection-case statuses and order EDI files back. The settings choose the invoice source. The
 * order-document query is used when the order module is on and all entries are wanted, the bundle
 * query when bundles are on, and otherwise the customer-transaction query, whose filter can be
 * replaced through the shared _additionalSqlFilter field. Each row then passes through hooks that
 * normalise fields and add properties, and invoice lines are rebuilt so that their sums meet the
 * header amounts. CreateDatabaseConnection has to run before any reads, because it records the
 * database name that is stamped on every invoice and debtor voucher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Client.Api.VismaBusiness;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.CustomProperties;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using Galsarix.Ics.ServiceContracts.Exceptions;
using StringProperty = Galsarix.Ics.ServiceContracts.StringProperty;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Two fields carry state between calls: _additionalSqlFilter, which is set during a fetch, and
    /// _databaseName, which is set per connection. Both are shared by every call on the same
    /// instance. The four voucher-type lists are built once in the constructor and never change
    /// afterwards.
    /// </summary>
    public class VismaBusinessImplementation : SqlImplementationBase<VismaBusinessSettings>
    {
        private readonly ICommandProcessor _commandProcessor;
        private readonly LanguageCodes _languageCodes;
        private readonly ICurrencyRateProvider _currencyRates;
        private readonly IReadOnlyCollection<string> _invoiceVoucherTypes;
        private readonly IReadOnlyCollection<string> _paymentVoucherTypes;
        private readonly IReadOnlyCollection<string> _cashInvoicePaymentVoucherTypes;
        private readonly IReadOnlyCollection<string> _interestNoteVoucherTypes;
        /// <summary>
        /// Extra WHERE condition for the customer-transaction query. It is set only inside the
        /// related-entries loop of FetchInvoiceRanges and is reset to null after that loop. While
        /// it is non-null, it replaces the default voucher-type or remainder filter of that query.
        /// </summary>
        private string _additionalSqlFilter;
        /// <summary>
        /// Name of the database reached through the last CreateDatabaseConnection call. It is
        /// stamped on invoices and debtor vouchers as VismaBusiness.SourceDatabase and is null
        /// until a connection has been created.
        /// </summary>
        private string _databaseName;
        /// <summary>
        /// Bit mask tested against Actor.CustPref. For example, CustPref 33 gives 33 &amp; 32 = 32,
        /// so that customer counts as having no reminders.
        /// </summary>
        private const int CustPrefNoReminders = 32;

        public VismaBusinessImplementation(VismaBusinessSettings settings, ICommandProcessor commandProcessor,
            LanguageCodes languageCodes, ICurrencyRateProvider currencyRates)
            : base(settings)
        {
            _commandProcessor = commandProcessor;
            // Only the language-code map is checked for null here. The command processor and the
            // currency rates are passed on unchecked to the file import implementation in
            // BookTransactions.
            _languageCodes = languageCodes ?? throw new ArgumentNullException(nameof(languageCodes));
            _currencyRates = currencyRates;

            // Each voucher-type setting is a comma-separated list. Entries are trimmed and blanks
            // are dropped, so " 1, 2,,3 " becomes 1, 2 and 3, and a null setting yields an empty
            // list. These lists drive GetVoucherType and the IN clauses of the
            // customer-transaction query.
            _invoiceVoucherTypes = (settings.VoucherTypes ?? "")
                .Split(new[] {','})
                .Select(v => v.Trim())
                .Where(v => v.IsNotNullOrEmpty())
                .ToReadOnlyCollection();

            _cashInvoicePaymentVoucherTypes = (settings.CashInvoicePaymentVoucherTypes ?? "")
                .Split(new[] {','})
                .Select(v => v.Trim())
                .Where(v => v.IsNotNullOrEmpty())
                .ToReadOnlyCollection();

            _paymentVoucherTypes = (settings.PaymentVoucherTypes ?? "")
                .Split(new[] {','})
                .Select(v => v.Trim())
                .Where(v => v.IsNotNullOrEmpty())
                .ToReadOnlyCollection();

            _interestNoteVoucherTypes = (settings.InterestNoteVoucherTypes ?? "")
                .Split(new[] {','})
                .Select(v => v.Trim())
                .Where(v => v.IsNotNullOrEmpty())
                .ToReadOnlyCollection();
        }

        protected override bool RequiresFirstAndLastWithSameDigits
        {
            get { return true; }
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            // A null from the base factory is turned into an exception before the name lookup uses
            // the connection.
            IDbConnection connection =
                base.CreateDatabaseConnection() ?? throw new Exception("No connection was created");
            // Recording the name here is what lets OnInvoiceRead and GetDebtorVoucher tag each
            // record with its source database. Any reader that runs before this call sees null.
            _databaseName = GetDatabaseName(connection);
            return connection;
        }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // Materialised so that related entries can be appended and the list can be enumerated
            // more than once.
            List<IVoucher> vouchers = base.FetchInvoiceRanges(ranges, exportOpenOnly).ToList();

            // An open-only export with related entries returns from inside this branch. Those
            // vouchers therefore skip the deduplication and the non-zero remainder filter further
            // down.
            if (exportOpenOnly && Settings.GetRelatedEntriesForOpenEntries)
            {
                // Distinct formatted numbers are sent 500 at a time, so 1200 open vouchers cause
                // three base fetches (500, 500 and 200). Quotes inside a number are doubled so
                // that each number stays one SQL literal. The second condition of the filter
                // excludes rows whose journal and entry numbers appear in opCustTr, so entries
                // already fetched as open are not added again.
                foreach (var chunk in vouchers.Select(v => v.NumberFormatted).Distinct().Chunk(500))
                {
                    // Fetch and add transactions related (by AgRef) to any transaction with open amount (eg. reversals)
                    _additionalSqlFilter =
                        $"CustTr.AgRef IN ('{chunk.Select(n => n?.Replace("'", "''")).Implode("','")}') AND NOT (cast(CustTr.JNo as nvarchar) + '-' + cast(CustTr.EntNo AS nvarchar)) IN (select cast(JNo as nvarchar) + '-' + cast(EntNo AS nvarchar) FROM opCustTr)";

                    // When neither the order module nor bundles are on, passing exportOpenOnly as
                    // false makes CreateSelectInvoicesCommand query the full CustTr table. In that
                    // query _additionalSqlFilter takes the place of the default voucher-type
                    // filter.
                    var otherVouchers = base
                        .FetchInvoiceRanges(ranges, false)
                        .AsWcfVouchers(true, true)
                        .ToReadOnlyCollection();

                    // Entries fetched this way come from the full table and are not the open ones,
                    // so their remainder is forced to zero.
                    foreach (var e in otherVouchers) e.Remainder = 0;

                    vouchers.AddRange(otherVouchers);
                }

                // Cleared so that later fetches go back to the default filter.
                _additionalSqlFilter = null;
                return vouchers;
            }

            // Deduplication runs for open-only exports and for transaction-based exports. Full
            // exports through the order module skip it.
            if (exportOpenOnly || !Settings.UseOrderModule)
            {
                // Do deduplication of invoices and credits
                vouchers = new Deduplicator(vouchers.OrderBy(v => v.NumberFormatted, new NumberSortComparer())
                        .ThenBy(v => _cashInvoicePaymentVoucherTypes.Contains(v.VoucherTypeCode)))
                    {
                        // Before construction the vouchers are sorted by number with
                        // NumberSortComparer, and within the same number cash-invoice payment
                        // types come last because false sorts before true. UseKid is switched on
                        // only for payment records, and voucher type code and date are switched
                        // off. Afterwards, unless open entries are being exported, cash-invoice
                        // payment vouchers are dropped from the result.
                        UseKid = v => v.VoucherType == VoucherType.PaymentRecord,
                        UseVoucherTypeCode = false,
                        UseDate = false
                    }
                    .Where(v => exportOpenOnly || !_cashInvoicePaymentVoucherTypes.Contains(v.VoucherTypeCode))
                    .ToList();
            }

            if (exportOpenOnly)
            {
                // Settled entries are dropped, so open-only exports contain only vouchers with a
                // non-zero remainder.
                return vouchers.Where(v => v.GetRemainder() != decimal.Zero);
            }

            // Full exports end by handing the deduplicated list, together with the configured path
            // format, to the printed-document lookup.
            return FileInvoiceReader.GetPrintedDocuments(vouchers, Settings.PrintedDocumentPathFormat);
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties,
            Range range)
        {
            properties.Add("VismaBusiness.SourceDatabase", _databaseName);

            string languageName = reader.ReadString("LanguageName");
            if (!string.IsNullOrEmpty(languageName))
            {
                // A language name that the map cannot resolve is ignored. LanguageCode keeps its
                // previous value, but the raw name is still stored as the LanguageName property.
                try
                {
                    invoice.LanguageCode = _languageCodes.GetTwoLetterLanguageCodeByName(languageName);
                }
                catch (Exception)
                {
                    // Language could not be mapped to a language code.
                }

                invoice.Properties = invoice.Properties.AddArray("LanguageName", languageName);
            }

            if (Settings.UseOrderModule)
            {
                // Only the order-module query supplies CreditMonths and CreditDays, taken from the
                // payment terms. A due date already read from the row is kept.
                if (!invoice.DateDue.HasValue)
                {
                    invoice.DateDue = CalculateDueDate(
                        invoice.Date,
                        reader.ReadInt("CreditMonths"),
                        reader.ReadInt("CreditDays"));
                }
            }

            // Rows without a currency code are treated as NOK, which is the same default
            // GetVoucherAmount assumes.
            if (string.IsNullOrEmpty(invoice.Currency))
                invoice.Currency = "NOK";

            // A zero or missing remainder falls back to Remainder2, which the open-entry query
            // reads from CustTr.RAm.
            if (invoice.Remainder.GetValueOrDefault() == 0)
                invoice.Remainder = reader.ReadDecimal("Remainder2");

            // For interest notes the text is parsed. On success, the order number found in the
            // text becomes the invoice number, and a source entry id, when found, replaces the
            // synchronization reference.
            if (invoice.VoucherType == VoucherType.InterestsAndFees)
            {
                if (LocalizationUtilities.IsInterestAndFees(
                    invoice.Text,
                    out string orderNumber,
                    out string sourceEntryId))
                {
                    invoice.InvoiceNumber = orderNumber;
                    if (sourceEntryId.IsNotNullOrEmpty())
                    {
                        invoice.SynchronizationReference = sourceEntryId;
                    }
                }
            }
            else if (invoice.VoucherType != VoucherType.CreditInvoice)
            {
                // Every voucher that is neither an interest note nor a credit invoice loses any
                // credit invoice number read from its row.
                invoice.CreditInvoiceNumber = null;
            }

            // A payment whose invoice reference is just its own voucher number, compared with
            // EqualText, ends up with no invoice number.
            if (invoice.VoucherType == VoucherType.PaymentRecord &&
                !string.IsNullOrEmpty(invoice.InvoiceNumber) &&
                invoice.InvoiceNumber.EqualText(invoice.NumberFormatted))
            {
                invoice.InvoiceNumber = null;
            }

            // CustPref is selected by both the order-module query and the transaction query.
            // Whether it affects the debtor is decided by a setting inside the called method.
            UseCustomerNoRemindersFlag(reader.ReadInt("CustPref"), invoice);

            // Dropped when it equals the formatted voucher number.
            if (!string.IsNullOrEmpty(invoice.DebtorReference) && invoice.DebtorReference == invoice.NumberFormatted)
                invoice.DebtorReference = null;

            // Dimension codes made only of zeros count as no project: "0" and "000" trim to empty
            // and become null, while "010" is kept. The same rule is applied to the project name
            // below.
            if (!string.IsNullOrEmpty(invoice.ProjectCode) && string.IsNullOrEmpty(invoice.ProjectCode.Trim('0')))
                invoice.ProjectCode = null;

            if (!string.IsNullOrEmpty(invoice.Project) && string.IsNullOrEmpty(invoice.Project.Trim('0')))
                invoice.Project = null;

            // AddProperty reads the column named by the last dot-separated segment, so
            // VismaBusiness.OrdDoc.Inf2 reads column Inf2. Null or empty values add nothing.
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf");
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf2");
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf3");
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf4");
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf5");
            AddProperty(properties, reader, "VismaBusiness.OrdDoc.Inf6");
            AddProperty(properties, reader, "VismaBusiness.Ord.StartDate");
            AddProperty(properties, reader, "VismaBusiness.Ord.EndDate");
            AddProperty(properties, reader, "VismaBusiness.CustTr.ExcRem");

            // Stored as "True" or "False" from the IsGrossAmountOrder column. AddLinesToInvoice
            // reads a property with this name from invoice.Properties to decide whether lines are
            // calculated as gross.
            AddBoolProperty(properties, reader, "VismaBusiness.Ord.IsGrossAmountOrder");

            AddProperty(properties, reader, "VismaBusiness.Actor.IntAd2");

            // A debtor whose private-person status is unknown is treated as a private person when
            // the delivery option is chosen.
            var deliveryOption = GetDeliveryOption(
                reader.ReadIntNullable("DocSMt"),
                invoice.Debtor.IsPrivatePerson() ?? true);
            // A null or unrecognised DocSMt code adds no DeliveryOption property.
            if (deliveryOption.HasValue)
            {
                properties.Add("DeliveryOption", deliveryOption.Value.ToString());
            }
        }

        /// <summary>
        /// Maps the DocSMt code to a delivery option. 0 means print, two other specific codes give
        /// electronic invoice and electronic code, and null or any other code gives null. Only the
        /// electronic-code case depends on whether the debtor is a private person.
        /// </summary>
        private static DeliveryOption? GetDeliveryOption(int? docSMt, bool isPrivatePerson)
        {
            if (docSMt == 0)
                return DeliveryOption.Print;

            if (docSMt == 1073741826)
                return DeliveryOption.ElectronicInvoice;

            if (docSMt == int.MinValue)
                return isPrivatePerson ? DeliveryOption.ElectronicCodeDebtor : DeliveryOption.ElectronicCode;

            return null;
        }

        /// <summary>
        /// Credit months are counted from the first day of the invoice month, and then credit days
        /// are added. An invoice dated the 20th with 1 month and 10 days is due on the 11th of the
        /// next month. With 0 months and 14 days it is due 14 days after the 20th. Negative inputs
        /// throw.
        /// </summary>
        public static DateTime CalculateDueDate(DateTime invoiceDate, int creditMonths, int creditDays)
        {
            if (creditMonths < 0)
                throw new ArgumentOutOfRangeException(nameof(creditMonths));

            if (creditDays < 0)
                throw new ArgumentOutOfRangeException(nameof(creditDays));

            // The date snaps to the first of the month only when there are credit months, so terms
            // given in days alone count from the actual invoice date.
            DateTime baseDate = (creditMonths > 0 ? new DateTime(invoiceDate.Year, invoiceDate.Month, 1) : invoiceDate)
                .AddMonths(creditMonths);

            return baseDate.AddDays(creditDays);
        }

        private static void AddProperty(List<InvoiceProperty> properties, IDataRecord reader, string propertyName)
        {
            string value = reader.ReadString(propertyName.Split('.').Last());
            if (!value.IsNullOrEmpty())
            {
                properties.Add(propertyName, value);
            }
        }

        private static void AddBoolProperty(List<InvoiceProperty> properties, IDataRecord reader, string propertyName)
        {
            // A null boolean becomes a null string and adds no property.
            string value = reader.ReadBoolean(propertyName.Split('.').Last())?.ToString(CultureInfo.InvariantCulture);
            if (!value.IsNullOrEmpty())
            {
                properties.Add(propertyName, value);
            }
        }

        /// <summary>
        /// The base address is kept for its other fields; only the four address lines are
        /// rearranged here.
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            Address address = base.GetAddress(reader);

            // Each address line can be switched off by its own setting and is then read as null.
            string address1 = Settings.DoNotUseAddress1 ? null : reader.ReadString("Address1");
            string address2 = Settings.DoNotUseAddress2 ? null : reader.ReadString("Address2");
            string address3 = Settings.DoNotUseAddress3 ? null : reader.ReadString("Address3");
            string address4 = Settings.DoNotUseAddress4 ? null : reader.ReadString("Address4");

            string addressAsAddress2 =
                address2
                    .Append(address3)
                    .Append(address4);

            // When Address1 is switched off, the merged lines take its place and Address2 is left
            // empty.
            if (Settings.DoNotUseAddress1)
            {
                address.Address1 = addressAsAddress2;
                address.Address2 = null;
            }
            else
            {
                address.Address1 = address1;
                address.Address2 = addressAsAddress2;
            }

            return address;
        }

        public void UseCustomerNoRemindersFlag(int custPref, Invoice invoice)
        {
            // With the setting off, neither the debtor nor the properties are changed.
            if (!Settings.UseCustomerNoRemindersFlag)
                return;

            // Only bit 32 decides this; the other bits of CustPref are ignored here.
            bool noReminders = (custPref & CustPrefNoReminders) == CustPrefNoReminders;

            if (noReminders && invoice.Debtor != null)
            {
                // A missing debtor is skipped, but both properties are still added.
                invoice.Debtor.NoMonitoring = true;
            }

            // CustPref is stored in binary, so 33 becomes "100001" and every bit is visible in the
            // properties.
            invoice.Properties =
                invoice.Properties.AddArray(
                    "VismaBusiness.Actor.CustPref",
                    Convert.ToString(custPref, toBase: 2));
            invoice.Properties =
                invoice.Properties.AddArray(
                    "VismaBusiness.Actor.CustPref.NoReminders",
                    noReminders.ToString());
        }

        /// <summary>
        /// When the amount read by the base is zero and the currency is NOK or missing, Amount2
        /// (CustTr.Am) is used instead. A missing Amount2 gives zero.
        /// </summary>
        protected override decimal GetVoucherAmount(IDataReader reader)
        {
            decimal amount = base.GetVoucherAmount(reader);

            if (amount == decimal.Zero && reader.ReadString("CurrencyCode").GetValueOrDefault("NOK").EqualText("NOK"))
            {
                return reader.ReadDecimal("Amount2").GetValueOrDefault();
            }

            return amount;
        }

        /// <summary>
        /// Bundles always force ledger transactions. Otherwise the VoTp code is looked up in the
        /// invoice list, then the payment and cash-invoice payment lists, then the interest-note
        /// list, so a code that appears in two lists takes the first match. A null VoTp falls back
        /// to the base.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            if (Settings.UseBundles)
                return VoucherType.LedgerTransaction;

            string voucherTypeCode = reader.ReadString("VoTp");

            if (voucherTypeCode != null)
            {
                if (_invoiceVoucherTypes.Contains(voucherTypeCode))
                {
                    return base.GetVoucherType(reader, invoice);
                }

                if (_paymentVoucherTypes
                    .Concat(_cashInvoicePaymentVoucherTypes)
                    .Contains(voucherTypeCode))
                {
                    return VoucherType.PaymentRecord;
                }

                if (_interestNoteVoucherTypes.Contains(voucherTypeCode))
                {
                    return VoucherType.InterestsAndFees;
                }

                // Any code outside the configured lists stops the read with an exception naming
                // the voucher, so every voucher type present in the source must be configured.
                throw new Exception(
                    $"Unknown voucher type {voucherTypeCode} for voucher {invoice.NumberFormatted} {invoice.Text}");
            }

            return base.GetVoucherType(reader, invoice);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            InvoiceLine line = base.GetInvoiceLine(reader);

            // UnitPrice is non-null only for gross orders in the lines query. CalculateLineAmounts
            // reads Line.GrossUnitPrice back from the properties to rebuild gross amounts, and
            // AddOrderDiscountLines groups lines by OrderDiscountPercentage.
            line.Properties = line.Properties
                .AddOrCreate("Line.GrossUnitPrice", reader.ReadDecimal("UnitPrice").ToInvariantCultureString())
                .AddOrCreate("OrderDiscountPercentage", reader.ReadDecimal("OrderDiscountPercentage").ToInvariantCultureString());

            return line;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction,
            Invoice[] invoices)
        {
            // No command is built when the GetInvoiceLines setting is off.
            if (!Settings.GetInvoiceLines)
                return null;

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = GetInvoiceLinesQuery(
                connection.Database,
                Settings,
                invoices.ToReadOnlyCollection());

            return command;
        }

        /// <summary>
        /// Bit 256 of OrdPref, the same test the invoice query labels IsGrossAmountOrder, decides
        /// which columns carry values. For gross orders Price and InvoSF go to UnitPrice and Amount
        /// with the net columns NULL, and for other orders it is the other way round.
        /// CalculateLineAmounts relies on NetAmount being NULL to pick its gross branch. The join
        /// repeats the invoice query's DocTp = 1 and CustNo &lt;&gt; 0 conditions, and lines are
        /// ordered by invoice and line number.
        /// </summary>
        public static string GetInvoiceLinesQuery(
            string database,
            VismaBusinessSettings settings,
            IReadOnlyCollection<IVoucher> invoices)
        {
            return $@"SELECT
                        l.InvoNo InvoiceNumber, 
                        l.Descr Text, 
                        l.Dc1P DiscountPercentage, 
                        od.TotDcP OrderDiscountPercentage,
                        IIF((od.OrdPref & 256) = 256, NULL, l.Price) NetUnitPrice,
                        IIF((od.OrdPref & 256) = 256, l.Price, NULL) UnitPrice,
                        l.VatRt VatPercentage, 
                        IIF((od.OrdPref & 256) = 256, NULL, l.InvoSF) NetAmount,
                        IIF((od.OrdPref & 256) = 256, l.InvoSF, NULL) Amount,
                        l.ProdNo ProductNumber,
                        l.NoInvo Quantity,
                        l.DelDt Date
                        FROM [{database}].[{settings.ObjectOwner}].OrdDocLn l
                        INNER JOIN [{database}].[{settings.ObjectOwner}].OrdDoc od ON od.OrdDocNo = l.OrdDocNo AND od.InvoNo = l.InvoNo AND od.DocTp = 1 AND od.CustNo <> 0 
                        WHERE l.OrdNo > 0 AND l.LnNo > 0"
                   + $" AND l.InvoNo IN ('{string.Join("','", invoices.Select(i => i.NumberFormatted?.Replace("'", "''")).ToArray())}')"
                   + " ORDER BY l.InvoNo, l.LnNo ";
        }

        /// <summary>
        /// The steps run in a fixed order. Line amounts must be complete before order discounts are
        /// summed from NetAmount. The fee line absorbs larger header differences before the
        /// correction line checks the small ones that remain. Header totals are filled from the
        /// finished lines last. An invoice without lines goes straight to the base.
        /// </summary>
        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            if (lines.Any())
            {
                // A missing gross flag means net calculation.
                CalculateLineAmounts(lines, amountIsGross: invoice.Properties.TryGet("VismaBusiness.Ord.IsGrossAmountOrder").ToBooleanNullable() ?? false);

                AddOrderDiscountLines(lines);

                AddDifferenceAsFeeLine(lines, invoice);

                // Ensures a difference between net + vat = amount
                AddCorrectionLineIfNeeded(invoice, lines);

                // This only fills header net and VAT when they are missing. In that case
                // AddCorrectionLineIfNeeded did nothing, because it needs both header amounts.
                EnsureInvoiceHeaderAmounts(lines, invoice);
            }

            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// Adds one line holding the differences between header and line totals for net, VAT and
        /// amount, each rounded to two decimals away from zero. Header net 100.00, VAT 25.00 and
        /// amount 125.00 against line sums of 99.99, 25.00 and 124.99 give a line of 0.01, 0.00 and
        /// 0.01. A difference above maxCorrection (1 by default) in any of the three throws.
        /// Orders, and invoices without both header amounts, are left alone.
        /// </summary>
        private static void AddCorrectionLineIfNeeded(IVoucher invoice, ICollection<InvoiceLine> lines,
            decimal maxCorrection = 1)
        {
            const int quantity = 1;
            try
            {
                if (invoice.VatAmount != null && invoice.NetAmount != null && invoice.VoucherType != VoucherType.Order)
                {
                    decimal lineSumNetAmount = Math.Round(lines.Sum(l => l.NetAmount ?? 0), 2, MidpointRounding.AwayFromZero);
                    decimal netAmountCorrection =
                        Math.Round((invoice.NetAmount ?? 0) - lineSumNetAmount, 2, MidpointRounding.AwayFromZero);

                    if (Math.Abs(netAmountCorrection) > maxCorrection)
                    {
                        throw new ValidationException(
                            $"NetAmount difference between invoice ({invoice.NetAmount}) and lines ({lineSumNetAmount}) is larger than the maximum amount of correction {maxCorrection}");
                    }

                    decimal lineSumVatAmount = Math.Round(lines.Sum(l => l.VatAmount ?? 0), 2, MidpointRounding.AwayFromZero);
                    decimal vatAmountCorrection =
                        Math.Round((invoice.VatAmount ?? 0) - lineSumVatAmount, 2, MidpointRounding.AwayFromZero);
         
                    if (Math.Abs(vatAmountCorrection) > maxCorrection)
                    {
                        throw new ValidationException(
                            $"VatAmount difference between invoice ({invoice.VatAmount}) and lines ({lineSumVatAmount}) is larger than the maximum amount of correction {maxCorrection}");
                    }

                    decimal lineSumAmount = Math.Round(lines.Sum(l => l.Amount ?? 0), 2, MidpointRounding.AwayFromZero);
                    // The header rounding is subtracted so that it is not counted again as a line
                    // difference.
                    decimal amountCorrection = Math.Round(invoice.Amount - lineSumAmount - (invoice.Rounding ?? 0),
                        2, MidpointRounding.AwayFromZero);


                    if (Math.Abs(amountCorrection) > maxCorrection)
                    {
                        throw new ValidationException(
                            $"Amount difference between invoice ({invoice.Amount}) and lines ({lineSumAmount}) is larger than the maximum amount of correction {maxCorrection}");
                    }

                    InvoiceLine correctionLine = new InvoiceLine
                    {
                        InvoiceLineType = InvoiceLineType.Correction,
                        NetAmount = netAmountCorrection,
                        VatAmount = vatAmountCorrection,
                        Amount = amountCorrection,
                        Quantity = quantity,
                        Text = Translations.Correction
                    };

                    // The line is added only when HasAmounts reports amounts on it.
                    if (correctionLine.HasAmounts())
                        lines.Add(correctionLine);
                }
            }
            catch (ValidationException ex)
            {
                // Each threshold failure is rethrown with the voucher's name, keeping the original
                // exception as the inner one.
                throw new ValidationException("Failed to validate " + invoice.GetName(), ex);
            }
        }

        /// <summary>
        /// Gross branch: on a gross order, a line with Amount and a VAT rate but no NetAmount has
        /// its amount rebuilt from gross unit price, quantity and discount when all three are
        /// present, and then net and VAT are split out of it. Net branch: a line with NetAmount and
        /// a VAT rate gets any discount applied to NetUnitPrice times quantity, and then VAT and
        /// amount are derived. All other lines stay as read.
        /// </summary>
        private void CalculateLineAmounts([NotNull] List<InvoiceLine> lines, bool amountIsGross)
        {
            if (lines == null)
                throw new ArgumentNullException(nameof(lines));

            foreach (InvoiceLine line in lines)
            {
                if (amountIsGross
                    && line.Amount != null
                    && line.NetAmount == null
                    && line.VatPercentage != null)
                {
                    // Example: quantity 2, gross price 125 and a 10 % discount give 250 - 25 =
                    // 225.00 as Amount. NetUnitPrice becomes 125 / 1.25 = 100 at 25 % VAT, which
                    // is the price before the discount.
                    if (line.PropertiesDictionary.ContainsKey("Line.GrossUnitPrice") && line.Quantity != null &&
                        line.DiscountPercentage != null)
                    {
                        // A price property that cannot be parsed counts as zero.
                        var grossPrice = line.PropertiesDictionary["Line.GrossUnitPrice"]
                            .ToDecimalNullable(CultureInfo.InvariantCulture).GetValueOrDefault();
                        var grossAmount = line.Quantity.Value * grossPrice;
                        var discountAmount =
                            (grossAmount / 100) * line.DiscountPercentage.Value;

                        line.Amount = Math.Round(grossAmount - discountAmount, 2, MidpointRounding.AwayFromZero);
                        line.NetUnitPrice = grossPrice / (1 + line.VatPercentage.Value / 100);
                    }
                    else
                    {
                        line.Amount = Math.Round(line.Amount.Value, 2, MidpointRounding.AwayFromZero);
                    }

                    // Continuing the example at 25 % VAT, 225 / 1.25 gives 180.00 net. VAT is the
                    // 45.00 left over, so in this branch net plus VAT always equals the amount.
                    line.NetAmount = Math.Round(line.Amount.Value / (1 + line.VatPercentage.Value / 100), 2,
                        MidpointRounding.AwayFromZero);

                    line.VatAmount = line.Amount - line.NetAmount;
                }
                else if (line.NetAmount != null && line.VatPercentage != null)
                {
                    // The discount is applied only when unit price, quantity and a non-zero
                    // discount are all present; otherwise the NetAmount from the row is kept. For
                    // example, 100 × 3 with 10 % gives 300 - 30 = 270, left unrounded.
                    if (line.NetUnitPrice != null
                        && line.Quantity != null)
                    {
                        if (line.DiscountPercentage.IsNotNullOrZero())
                        {
                            var basePrice = line.NetUnitPrice.Value * line.Quantity.Value;
                            var discountedPrice =
                                basePrice -
                                ((basePrice / 100) * line.DiscountPercentage.Value);
                            line.NetAmount = discountedPrice;
                        }
                    }

                    // This Math.Round overload rounds midpoints to even, unlike the away-from-zero
                    // rounding used elsewhere. For 270 at 25 % it gives 67.50 and an amount of
                    // 337.50.
                    line.VatAmount = Math.Round((line.NetAmount.Value / 100) * line.VatPercentage.Value, 2);

                    line.Amount = line.NetAmount + line.VatAmount;
                }
            }
        }

        /// <summary>
        /// LINQ's nullable Sum skips null line amounts, so a filled header total counts only the
        /// lines that have a value.
        /// </summary>
        private void EnsureInvoiceHeaderAmounts(IList<InvoiceLine> lines, Invoice invoice)
        {
            if (!invoice.NetAmount.HasValue)
                invoice.NetAmount = RoundTotal(lines.Sum<InvoiceLine>(l => l.NetAmount));

            if (!invoice.VatAmount.HasValue)
                invoice.VatAmount = RoundTotal(lines.Sum<InvoiceLine>(l => l.VatAmount));
        }

        /// <summary>
        /// When the header amount minus its rounding differs from the line sum by more than 0.01,
        /// the whole difference becomes a fee line. Header 1250.00 against lines of 1200.00 with no
        /// rounding gives a 50.00 fee. With header VAT 250.00 against 240.00 on the lines, the fee
        /// holds 10.00 VAT and, without a header net amount, 40.00 net.
        /// </summary>
        private void AddDifferenceAsFeeLine(IList<InvoiceLine> lines, Invoice invoice)
        {
            decimal amountDifference = invoice.Amount - lines.Sum(l => l.Amount ?? 0) - (invoice.Rounding ?? 0);

            if (Math.Abs(amountDifference) > (decimal) 0.01)
            {
                // A missing header VAT makes the VAT difference zero, so the whole difference is
                // then treated as net.
                decimal vatDifference = (invoice.VatAmount - lines.Sum(l => l.VatAmount ?? 0)) ?? 0;
                decimal netAmountDifference = invoice.NetAmount.HasValue
                    ? (invoice.NetAmount.Value - lines.Sum(l => l.NetAmount ?? 0))
                    : amountDifference - vatDifference;
   
                // The fee line carries no VAT rate and no quantity.
                lines.Add(new InvoiceLine
                {
                    Amount = RoundTotal(amountDifference),
                    NetAmount = RoundTotal(netAmountDifference),
                    VatAmount = RoundTotal(vatDifference),
                    Text = Translations.Fee
                });
            }
        }

        /// <summary>
        /// Adds one negative line per distinct pair of order discount percentage and VAT rate,
        /// skipping lines without a discount. Lines with 200 net at 25 % VAT and a 10 % order
        /// discount give net -20, VAT -5, amount -25 and the text "10 % totalrabatt".
        /// </summary>
        private void AddOrderDiscountLines(ICollection<InvoiceLine> lines)
        {
            const int quantity = 1;
            foreach (var orderDiscountGroup in lines
                .GroupBy(l => new
                {
                    OrderDiscountPercentage = l.Properties.TryGet("OrderDiscountPercentage").ToDecimalNullable(CultureInfo.InvariantCulture),
                    l.VatPercentage
                })
                .Where(g => g.Key.OrderDiscountPercentage.GetValueOrDefault(decimal.Zero) != 0))
            {

                // Only discounted groups need a VAT rate; a discounted line without one stops the
                // invoice.
                if (!orderDiscountGroup.Key.VatPercentage.HasValue)
                {
                    throw new Exception("VatPercentage should be set on all lines");
                }

                // The discount is taken from line net amounts, which for net orders already
                // include any line discount applied in CalculateLineAmounts.
                var orderDiscountFraction =
                    orderDiscountGroup.Key.OrderDiscountPercentage / 100;
                var totalNetAmount =
                    RoundTotal(-orderDiscountGroup.Sum(g => g.NetAmount ?? 0) *
                               orderDiscountFraction);

                var vatAmount =
                    RoundTotal(totalNetAmount * (orderDiscountGroup.Key.VatPercentage.GetValueOrDefault() / 100));

                var amount = RoundTotal(totalNetAmount + vatAmount);

                lines.Add(new InvoiceLine
                {
                    NetAmount = totalNetAmount,
                    VatPercentage = orderDiscountGroup.Key.VatPercentage,
                    Quantity = quantity,
                    VatAmount = vatAmount,
                    Amount = amount,
                    Text = $"{orderDiscountGroup.Key.OrderDiscountPercentage.GetValueOrDefault().ToInt32()} % totalrabatt"
                });
            }

        }

        /// <summary>
        /// Builds the order-module invoice query over OrdDoc. Name and address come from the order
        /// document when the invoice customer is the order customer, and otherwise from the Actor
        /// row. That Actor is the invoice customer, or the order customer when invocust is 0.
        /// NetAmount is M1 minus VAT and truncation. Optional columns and joins appear only when
        /// their settings are set, and the start date is compared as a yyyyMMdd number.
        /// </summary>
        public static string CreateSelectInvoicesUsingOrderModuleQuery(string databaseName,
            VismaBusinessSettings settings, Range range)
        {
            // Turns the number range into a WHERE fragment on od.invono; an empty fragment adds no
            // condition.
            string numberSqlFilter = new AlphaNumericSqlRangeFilterBuilder("od.invono").Get(range);

            return $@"SELECT 
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.MaximumRows, $"TOP {settings.MaximumRows}")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.CashInvoiceCriteria, $"CASE WHEN ({settings.CashInvoiceCriteria}) THEN 1 ELSE 0 END CashInvoice,")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.NoInvoiceMonitoringCriteria, $"CASE WHEN ({settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring,")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.NoDebtorMonitoringCriteria, $"CASE WHEN ({settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring,")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.ProjectDimension, $"od.{settings.ProjectDimension} ProjectCode, pr.Nm Project,")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension, $"od.{settings.DepartmentDimension} DepartmentCode, dep.Nm Department,")}
            od.InvoNo InvoiceNumber,
od.InvoRef CreditInvoiceNumber, 
a.custno CustomerNumber,
od.YrRef Reference,
CASE WHEN od.invocust = od.custno THEN od.Nm ELSE a.Nm END Name,
CASE WHEN od.invocust = od.custno THEN od.Ad1 ELSE a.Ad1 END Address1,
CASE WHEN od.invocust = od.custno THEN od.Ad2 ELSE a.Ad2 END Address2,
CASE WHEN od.invocust = od.custno THEN od.Ad3 ELSE a.Ad3 END Address3,
CASE WHEN od.invocust = od.custno THEN od.Ad4 ELSE a.Ad4 END Address4,
CASE WHEN od.invocust = od.custno THEN od.PNo ELSE a.PNo END ZipCode,
CASE WHEN od.invocust = od.custno THEN od.PArea ELSE a.PArea END City,
Ctry.ISO CountryCode, 
Cur.ISO CurrencyCode,
a.privph PrivatePhone,
a.phone Phone,
a.MobPh CellPhone,
a.MailAd Email, 
a.IntAd2 IntAd2, 
a.CustPref CustPref,
od.DocDt InvoiceDate,
od.DueDt DueDate,
            p.CrDy CreditDays,
            p.CrMth CreditMonths,
            (od.M1 - od.VatAm - od.Trunc) NetAmount,
od.VatAm VatAmount,
od.Trunc Rounding, 
a.BsNo OrganisationNumber,
            od.M1 Amount,
'' Text,
Lang.Nm LanguageName, 
od.cid KID, 
od.Inf, 
od.Inf2,
od.Inf3,
od.Inf4,
od.Inf5,
od.Inf6,
            IIF((od.OrdPref & 256) = 256, 1, 0) IsGrossAmountOrder,
od.DocSMt, 
od.SelBuy SalesPerson, 
            sp.Nm SalesPersonName 
                from [{databaseName}].[{settings.ObjectOwner}].OrdDoc od
                LEFT JOIN [{databaseName}].[{settings.ObjectOwner}].PmtTrm AS p ON od.PmtTrm = p.PmtTrmNo
                INNER join [{databaseName}].[{settings.ObjectOwner}].Actor a on a.custno = (CASE WHEN od.invocust = 0 THEN od.CustNo ELSE od.invocust END)
                left join [{databaseName}].[{settings.ObjectOwner}].Lang Lang on Lang.LangNo = a.Lang
                left join [{databaseName}].[{settings.ObjectOwner}].Ctry Ctry on Ctry.CtryNo = od.Ctry
                left join [{databaseName}].[{settings.ObjectOwner}].Cur Cur on Cur.CurNo = od.Cur
                left join [{databaseName}].[{settings.ObjectOwner}].Actor sp ON sp.EmpNo = od.SelBuy AND sp.EmpNo <> 0
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.ProjectDimension, $"left join [{databaseName}].[{settings.ObjectOwner}].[{settings.ProjectDimension}] Pr on Pr.RNo = od.{settings.ProjectDimension} ")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension, $"left join [{databaseName}].[{settings.ObjectOwner}].[{settings.DepartmentDimension}] Dep on Dep.RNo = od.{settings.DepartmentDimension} ")}
                where od.DocTp = 1 AND od.CustNo <> 0 
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.SqlFilter, $" and ({settings.SqlFilter}) ")}
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(numberSqlFilter, $"and ({numberSqlFilter})")}
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.StartDate, $" AND od.DocDt >= {settings.StartDate:yyyyMMdd}")}
                order by InvoiceNumber";
        }

        /// <summary>
        /// Full exports with the order module on use the order-module query. Otherwise bundles are
        /// used when enabled, which is not allowed together with open-only export, and everything
        /// else uses the customer-transaction query. Open-only exports therefore never use the
        /// order-module query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
            bool exportOpenOnly, [NotNull] Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            if (Settings.UseOrderModule && !exportOpenOnly)
            {
                command.CommandText = CreateSelectInvoicesUsingOrderModuleQuery(connection.Database, Settings, range);
            }
            else
            {
                if (Settings.UseBundles)
                {
                    if (exportOpenOnly)
                        throw new NotSupportedException("UseBundles and exportOpenOnly are not supported together.");

                    return CreateSelectBundlesCommand(connection, transaction, range);
                }

                // The default full-export filter admits both invoice and cash-invoice payment
                // types; FetchInvoiceRanges removes the cash-invoice payments after deduplication.
                // Codes are joined as written, without quotes.
                string voucherTypesCsv = 
                    string.Join(",", _invoiceVoucherTypes.Concat(_cashInvoicePaymentVoucherTypes));
                string invoiceVoucherTypesCsv = string.Join(",", _invoiceVoucherTypes);
                string paymentVoucherTypesCsv = string.Join(",", _paymentVoucherTypes);

                command.CommandText = CreateSelectInvoicesFromTransactionsQuery(
                    connection.Database, Settings, exportOpenOnly, range,
                    voucherTypesCsv, invoiceVoucherTypesCsv, paymentVoucherTypesCsv, _additionalSqlFilter);
            }

            return command;
        }

        /// <summary>
        /// Reads customer transactions from CustTr, or from opCustTr when only open entries are
        /// wanted, which also adds reminder and remainder columns. Payment rows take their invoice
        /// number from AgRef. A row counts as a credit when its amount is negative and its type is
        /// an invoice type. Its credit invoice number is then AgRef, or, in full exports with a
        /// blank AgRef, the voucher number of the first MaCustTr entry pointing at it. Every row
        /// gets a synchronization reference built from the database name and the journal and entry
        /// numbers.
        /// </summary>
        public static string CreateSelectInvoicesFromTransactionsQuery(string databaseName,
            VismaBusinessSettings settings, bool exportOpenOnly, Range range, string voucherTypesCsv,
            string invoiceVoucherTypesCsv, string paymentVoucherTypesCsv, string mainSqlFilter)
        {
            string numberSqlFilter = new AlphaNumericSqlRangeFilterBuilder("CustTr.InvoNo").Get(range);
            // Used twice: in the CreditInvoiceNumber column and inside the OUTER APPLY. In the
            // OUTER APPLY it refers to the outer CustTr row, so matches are looked up only for
            // rows that are credits themselves.
            string criteriaSqlFragment = $@"(CustTr.CurAm < 0 OR CustTr.Am < 0) AND CustTr.VoTp IN ({invoiceVoucherTypesCsv})";

            // The final filter uses mainSqlFilter when given, otherwise RAm <> 0 for open entries,
            // otherwise the voucher-type list. The OrdDoc join also requires CustTr.CurAm to equal
            // od.M1, so order details are picked up only when the amounts match. A dimension code
            // of 0 on the transaction falls back to the order's code.
            return $@"SELECT
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.MaximumRows, $"TOP {settings.MaximumRows}")
                            }
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.CashInvoiceCriteria, $"CASE WHEN ({settings.CashInvoiceCriteria}) THEN 1 ELSE 0 END CashInvoice, ")
                            }
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.NoInvoiceMonitoringCriteria, $"CASE WHEN ({settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring, ")
                            }
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.NoDebtorMonitoringCriteria, $"CASE WHEN ({settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring, ")
                            }
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.ProjectDimension, $"CASE WHEN CustTr.{settings.ProjectDimension} = 0 THEN od.{settings.ProjectDimension} ELSE CustTr.{settings.ProjectDimension} END ProjectCode, pr.Nm Project, ")
                            }
                            {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension, $"CASE WHEN CustTr.{settings.DepartmentDimension} = 0 THEN od.{settings.DepartmentDimension} ELSE CustTr.{settings.DepartmentDimension} END DepartmentCode, dep.Nm Department, ")
                            }
                     CustTr.CustNo CustomerNumber, 
                     (CASE WHEN CustTr.VoTp IN ({paymentVoucherTypesCsv}) THEN CustTr.AgRef ELSE CustTr.InvoNo END) InvoiceNumber,
                     CASE WHEN {criteriaSqlFragment} THEN {(exportOpenOnly ? "CustTr.AgRef" : "(CASE WHEN ISNULL(CustTr.AgRef,'') <> '' THEN CustTr.AgRef ELSE matchCustTr.VoNo END)")} ELSE NULL END AS CreditInvoiceNumber, 
                     CustTr.VoNo VoucherNumber,
                     (CASE WHEN CustTr.Ref IS NOT NULL AND CustTr.Ref <> CustTr.InvoNo THEN CustTr.Ref ELSE od.YrRef END) Reference,
                     CustTr.VoTp VoTp,
                     CustTr.VoTp VoucherTypeCode, 
                     CustTr.Txt Text,
                     Actor.Nm Name,
                     Actor.Ad1 Address1,
                     Actor.Ad2 Address2,
                     Actor.Ad3 Address3,
                     Actor.Ad4 Address4,
                     Actor.PNo ZipCode,
                     Actor.PArea City,
                     Ctry.ISO CountryCode,
                     Cur.ISO CurrencyCode,
                     Actor.PrivPh PrivatePhone,
                     Actor.Phone Phone,
                     Actor.MobPh CellPhone,
                     Actor.MailAd Email,
                     Actor.IntAd2 IntAd2, 
                     Actor.BsNo OrganisationNumber,
                     Actor.CustPref CustPref,
                     CustTr.VoDt InvoiceDate,
                     CustTr.DueDt DueDate,
                     case when CustTr.Cur = 47 then CustTr.VatAm else NULL end VatAmount,
                     CustTr.CurAm Amount,
                     CustTr.Am Amount2,
                     {(exportOpenOnly ? "CustTr.Rems NumberOfReminders, " : "")}
                     {(exportOpenOnly ? "CustTr.RemPrDt ReminderDate, " : "")}
                     {(exportOpenOnly ? "CustTr.RCurAm Remainder, " : "")}
                     {(exportOpenOnly ? "CustTr.RAm Remainder2, " : "")}
                     CustTr.CID KID,
                     Lang.Nm LanguageName,
                     od.SelBuy SalesPerson,
                     sp.Nm SalesPersonName,
                     ('VismaBusiness-{databaseName}-' + cast(CustTr.JNo as varchar) + '-' + cast(CustTr.EntNo as varchar)) SynchronizationReference
                from [{databaseName}].[{settings.ObjectOwner}].[{(exportOpenOnly ? "op" : "")}CustTr] CustTr
                inner join [{databaseName}].[{settings.ObjectOwner}].Actor on CustTr.CustNo = Actor.CustNo
                left join [{databaseName}].[{settings.ObjectOwner}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry
                left join [{databaseName}].[{settings.ObjectOwner}].Lang Lang on Lang.LangNo = Actor.Lang
                left join [{databaseName}].[{settings.ObjectOwner}].Cur Cur on Cur.CurNo = CustTr.Cur
                left join [{databaseName}].[{settings.ObjectOwner}].OrdDoc od ON od.DocTp = 1 AND od.CustNo = CustTr.CustNo AND od.InvoNo = CustTr.InvoNo AND CustTr.CurAm = od.M1 

{
                                (exportOpenOnly
                                    ? null
                                    : $@"OUTER APPLY (
                        SELECT top 1 m.JNo, m.EntNo 
                        FROM [{databaseName}].[{settings.ObjectOwner}].[MaCustTr] m 
                        WHERE m.AgJNo = CustTr.JNo AND m.AgEntNo = CustTr.EntNo AND {criteriaSqlFragment}
                    ) AS match
                    LEFT OUTER JOIN [{databaseName}].[{settings.ObjectOwner}].[CustTr] matchCustTr ON match.JNo = matchCustTr.JNo AND match.EntNo = matchCustTr.EntNo")
                            }


                left join [{databaseName}].[{settings.ObjectOwner}].Actor sp ON sp.EmpNo = od.SelBuy AND sp.EmpNo <> 0
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.ProjectDimension, $"left join [{databaseName}].[{settings.ObjectOwner}].[{settings.ProjectDimension}] Pr on Pr.RNo = (CASE WHEN CustTr.{settings.ProjectDimension} = 0 THEN od.{settings.ProjectDimension} ELSE CustTr.{settings.ProjectDimension} END) ")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension, $"left join [{databaseName}].[{settings.ObjectOwner}].[{settings.DepartmentDimension}] Dep on Dep.RNo = (CASE WHEN CustTr.{settings.DepartmentDimension} = 0 THEN od.{settings.DepartmentDimension} ELSE CustTr.{settings.DepartmentDimension} END) ")}
                where 1=1
                {(mainSqlFilter.IsNotNullOrEmpty() ? " AND (" + mainSqlFilter + ")" : (exportOpenOnly ? " and CustTr.RAm <> 0" : " and CustTr.VoTp in (" + voucherTypesCsv + ")"))}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.SqlFilter, $" and ({settings.SqlFilter}) ")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(numberSqlFilter, $"AND ({numberSqlFilter})")}
                {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.StartDate, $"AND CustTr.VoDt >= {settings.StartDate:yyyyMMdd}")}
                order by CustTr.VoNo";
        }

        /// <summary>
        /// Lists bundles from WaBnd by bundle number, exposing the number as VoucherNumber. With a
        /// start date set, bundles whose ValDt is 0 still pass.
        /// </summary>
        public static string CreateSelectBundlesQuery(string databaseName, VismaBusinessSettings settings,
            Range range)
        {
            string numberSqlFilter = new AlphaNumericSqlRangeFilterBuilder("WaBnd.BndNo").Get(range);

            return $@"SELECT
                           WaBnd.BndNo VoucherNumber,
                           WaBnd.Descr Text,
                           WaBnd.SmDb Amount,
                           WaBnd.ValDt InvoiceDate
                        from [{databaseName}].[{settings.ObjectOwner}].[WaBnd] WaBnd
                        where 1=1
                        {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.SqlFilter, $" and ({settings.SqlFilter}) ")}
                        {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(numberSqlFilter, $" and ({numberSqlFilter}) ")}
                        {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.StartDate, $" AND (WaBnd.ValDt = 0 OR WaBnd.ValDt >= {settings.StartDate:yyyyMMdd})")}
                 order by WaBnd.BndNo";
        }

        /// <summary>
        /// The bundle query has no columns for these criteria, so having any of them set is
        /// rejected rather than ignored.
        /// </summary>
        private IDbCommand CreateSelectBundlesCommand(IDbConnection connection, IDbTransaction transaction,
            Range range)
        {
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                throw new NotSupportedException("CashInvoiceCriteria not supported");

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                throw new NotSupportedException("NoInvoiceMonitoringCriteria not supported");

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                throw new NotSupportedException("NoDebtorMonitoringCriteria not supported");

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            string commandText = CreateSelectBundlesQuery(connection.Database, Settings, range);
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Selects the WaVo lines whose bundle number matches the formatted numbers of the given
        /// vouchers, ordered by bundle and line. The account is the debit account when DbAcNo &gt;
        /// 0, otherwise the credit account. CurAm goes to Debit when DbAcNo &gt; 0 and to Credit
        /// when CrAcNo &gt; 0. Account class 1 marks a debtor line and pulls in the matching Actor;
        /// class 3 marks a sales line.
        /// </summary>
        public static string CreateSelectLedgerTransactionsQuery([NotNull] string databaseName,
            [NotNull] VismaBusinessSettings settings, [NotNull] IReadOnlyCollection<Invoice> bulk)
        {
            // Numbers are wrapped in quotes with any inner quotes doubled.
            string bulkNumbers = "'" + string.Join("','",
                bulk.Select(n => n.NumberFormatted?.Replace("'", "''")).ToArray()) + "'";

            return
                $@"
                SELECT
                    WaVo.BndNo BatchNumber,
                    WaVo.VoNo VoucherNumber,
                    WaVo.InvoNo InvoiceNumber,
                    WaVo.VoDt Date,
                    WaVo.VoTp VoucherTypeCode,
                    WaVo.Txt Text,
                    (CASE WHEN DbAcCl = 1 OR CrAcCl = 1 THEN 1 ELSE 0 END) IsDebtorRecord,
                    (CASE WHEN DbAcCl = 3 OR CrAcCl = 3 THEN 1 ELSE 0 END) IsSalesRecord,
                    (CASE WHEN DbAcNo > 0 THEN DbAcNo ELSE CrAcNo END) AccountNumber,
                    (CASE WHEN DbAcNo > 0 THEN CurAm ELSE 0 END) Debit,
                    (CASE WHEN CrAcNo > 0 THEN CurAm ELSE 0 END) Credit,
                    (CASE WHEN DbAcNo > 0 THEN DbTxCd ELSE CrTxCd END) TaxCode,
                    Actor.CustNo CustomerNumber,
                    Actor.Nm Name,
                    Actor.Ad1 Address1,
                    Actor.Ad2 Address2,
                    Actor.Ad3 Address3,
                    Actor.Ad4 Address4,
                    Actor.PNo ZipCode,
                    Actor.PArea City,
                    Ctry.ISO CountryCode,
                    Cur.ISO CurrencyCode,
                    Actor.PrivPh PrivatePhone,
                    Actor.Phone Phone,
                    Actor.MobPh CellPhone,
                    Actor.MailAd Email,
                    Actor.IntAd2 IntAd2 
                FROM [" +
                $@"{databaseName}].[" +
                $@"{settings.ObjectOwner}].[WaVo] WaVo
                    LEFT OUTER JOIN [" +
                $@"{databaseName}].[" +
                $@"{settings.ObjectOwner}].[Actor] Actor ON ((WaVo.DbAcCl = 1 OR WaVo.CrAcCl = 1) AND Actor.CustNo = (CASE WHEN WaVo.DbAcNo > 0 THEN WaVo.DbAcNo ELSE WaVo.CrAcNo END))
                    LEFT OUTER JOIN [" +
                $@"{databaseName}].[" +
                $@"{settings.ObjectOwner}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry
                    LEFT OUTER JOIN [" +
                $@"{databaseName}].[" +
                $@"{settings.ObjectOwner}].Cur Cur on Cur.CurNo = WaVo.Cur
                WHERE WaVo.BndNo IN ({bulkNumbers})
                ORDER BY WaVo.BndNo, WaVo.LnNo";
        }

        protected override IDbCommand CreateSelectLedgerTransactionsCommand([NotNull] IDbConnection connection,
            [NotNull] IDbTransaction transaction, [NotNull] IEnumerable<Invoice> bulk)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            if (bulk == null) throw new ArgumentNullException(nameof(bulk));

            // After the argument checks, no command is returned unless bundles are on.
            if (!Settings.UseBundles)
                return null;

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = CreateSelectLedgerTransactionsQuery(
                connection.Database, Settings, bulk.ToReadOnlyCollection());
            return command;
        }

        /// <summary>
        /// Dates are compared and written as yyyyMMdd numbers throughout these queries. The same
        /// format parses debtor change dates and fills RemRnNo.
        /// </summary>
        protected override string StringDateFormat => "yyyyMMdd";

        /// <summary>
        /// Reads payments from AllAcTr: customer rows of a configured payment type whose voucher
        /// number also appears in CustTr. Amount is CurAm for account class 3 and negated
        /// otherwise. A blank AgRef is replaced by the AgRef of the first CustTr row with the same
        /// voucher number. The range bounds VoNo numerically, and PaymentVoucherTypes enters the IN
        /// list as the raw setting text, not as the trimmed list.
        /// </summary>
        public static string CreateSelectPaymentsQuery(string databaseName, VismaBusinessSettings settings,
            Range range)
        {
            return $@"SELECT
                    AllAcTr.VoNo PaymentNumber,
                    AllAcTr.VoTp VoucherTypeCode,
                    (CASE WHEN AllAcTr.AcCl=3 THEN AllAcTr.CurAm ELSE -AllAcTr.CurAm END) Amount,
                    AllAcTr.CustNo CustomerNumber,
                    (CASE WHEN RTRIM(LTRIM(ISNULL(AllAcTr.AgRef,''))) = '' THEN (select TOP 1 CustTr.AgRef FROM [{databaseName}].[{settings.ObjectOwner}].[CustTr] WHERE VoNo = AllAcTr.VoNo) ELSE AllAcTr.AgRef END) InvoiceNumber,
                    Actor.Nm Name,
                    Actor.Ad1 Address1,
                    Actor.Ad2 Address2,
                    Actor.PNo ZipCode,
                    Actor.PArea City,
                    Ctry.ISO CountryCode,
                    Cur.ISO CurrencyCode,
                    Actor.PrivPh PrivatePhone,
                    Actor.Phone Phone,
                    Actor.MobPh CellPhone,
                    Actor.MailAd Email,
                    Actor.IntAd2 IntAd2, 
                    AllAcTr.VoDt PaymentDate,
                    AllAcTr.Txt Text,
                    AllAcTr.BankG AccountNumber,
                    AllAcTr.CID KID,
                    ('VismaBusiness-{databaseName}-' + cast(JNo as varchar) + '-' + cast(EntNo as varchar)) SynchronizationReference
                    from [{databaseName}].[{settings.ObjectOwner}].[AllAcTr] AllAcTr
                    left join [{databaseName}].[{settings.ObjectOwner}].Actor on AllAcTr.CustNo = Actor.CustNo and AllAcTr.CustNo <> 0
                    left join [{databaseName}].[{settings.ObjectOwner}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry
                    left join [{databaseName}].[{settings.ObjectOwner}].Cur Cur on Cur.CurNo = AllAcTr.Cur
                    where AllAcTr.CustNo > 0 AND AllAcTr.VoTp in ({settings.PaymentVoucherTypes})and exists (select TOP 1 vono FROM [{databaseName}].[{settings.ObjectOwner}].[CustTr] WHERE VoNo = AllAcTr.VoNo)
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.SqlFilter, $" and ({settings.SqlFilter}) ")}
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(range.From, $" and (AllAcTr.VoNo >= {range.From})")}
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(range.To, $" and (AllAcTr.VoNo <= {range.To})")}
                    {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.StartDate, $" AND AllAcTr.VoDt >= {settings.StartDate:yyyyMMdd}")}
                    order by AllAcTr.VoNo, CustomerNumber";
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction,
            [NotNull] Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = CreateSelectPaymentsQuery(connection.Database, Settings, range);
            return command;
        }

        /// <summary>
        /// Reads active debtors (CustNo &gt; 0 and LiaAct = 0). The modified stamp is the change
        /// date and time, or the creation date and time when both change values are 0. For
        /// modifiedSince the date is joined with the time padded to four digits, so date D with
        /// time 930 becomes D followed by 0930. That text is compared with modifiedSince formatted
        /// as yyyyMMddHHmm.
        /// </summary>
        public static string CreateSelectDebtorsQuery(VismaBusinessSettings settings, string databaseName,
            Range range,
            DateTime? modifiedSince)
        {
            return $@"
                        SELECT 
                             {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(settings.MaximumRows, $"TOP {settings.MaximumRows}")
                            }
                             {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.NoInvoiceMonitoringCriteria, $"CASE WHEN ({settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring, ")
                            }
                             Actor.CustNo CustomerNumber,
                             Actor.CreDt DebtorDateCreated,
                             Actor.Nm Name,
                             Actor.Ad1 Address1,
                             Actor.Ad2 Address2,
                             Actor.Ad3 Address3,
                             Actor.Ad4 Address4,
                             Actor.PNo ZipCode,
                             Actor.PArea City,
                             Ctry.ISO CountryCode,
                             Actor.PrivPh PrivatePhone,
                             Actor.Phone Phone,
                             Actor.MobPh CellPhone,
                             Actor.MailAd Email,
                             Actor.IntAd2 IntAd2,
                             Actor.BsNo OrganisationNumber,
                             Actor.YrRef DebtorReference,
                             {
                            SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension, "rd.RNo DepartmentCode, rd.Nm Department, ")
                            }
                             Actor.Gr Gr1, 
                             Actor.Gr7, 
                             CASE WHEN (Actor.ChDt = 0 AND Actor.ChTm = 0) THEN Actor.CreDt ELSE Actor.ChDt END AS DebtorDateModified,
                             CASE WHEN (Actor.ChDt = 0 AND Actor.ChTm = 0) THEN Actor.CreTm ELSE Actor.ChTm END AS DebtorTimeModified
                        FROM [{databaseName}].[{settings.ObjectOwner}].Actor 
                            LEFT OUTER JOIN [{databaseName}].[{settings.ObjectOwner}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry
                            {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.DepartmentDimension,
                $"LEFT JOIN [{databaseName}].[{settings.ObjectOwner}].[{settings.DepartmentDimension}] rd ON Actor.R1 = rd.RNo ")}
                        WHERE Actor.CustNo > 0 AND Actor.LiaAct = 0
                            {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(modifiedSince,
                $"and CAST(CASE WHEN Actor.ChDt = 0 AND Actor.ChTm = 0 THEN Actor.CreDt ELSE Actor.ChDt END as varchar) + RIGHT('0000' + cast((CASE WHEN Actor.ChDt = 0 AND Actor.ChTm = 0 THEN Actor.CreTm ELSE Actor.ChTm END) as varchar),4) > '{modifiedSince:yyyyMMddHHmm}'")}
                            {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNullOrEmpty(settings.SqlFilter, $" and ({settings.SqlFilter}) ")}
                            {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(range.From, $" AND Actor.CustNo >= {range.From} ")}
                            {SqlImplementationBase<VismaBusinessSettings>.AddIfNotNull(range.To, $" AND Actor.CustNo <= {range.To} ")}
                        ORDER BY Actor.CustNo";
        }

        protected override IDbCommand CreateSelectDebtorsCommand(IDbConnection connection, IDbTransaction transaction,
            Range range, DateTime? modifiedSince)
        {
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = CreateSelectDebtorsQuery(Settings, connection.Database, range, modifiedSince);
            return command;
        }

        /// <summary>
        /// Rebuilds the modified stamp the query selected: time 930 is padded to 0930, appended to
        /// the date and parsed with yyyyMMddHHmm. The result is stored on the debtor as
        /// Debtor.DateModified in invariant-culture text before the base builds the voucher.
        /// </summary>
        protected override Invoice GetDebtorVoucher([NotNull] Debtor debtor, IDataReader reader, Range range)
        {
            if (debtor == null) throw new ArgumentNullException(nameof(debtor));

            string dateModified = (reader.ReadString("DebtorDateModified") + reader.ReadString("DebtorTimeModified").PadLeft(4, '0'))
                .ParseDateExact(StringDateFormat + "HHmm", null, DateTimeStyles.None).ToString(CultureInfo.InvariantCulture);

            debtor.Properties = debtor.Properties.AddOrCreate("Debtor.DateModified", dateModified);

            Invoice voucher = base.GetDebtorVoucher(debtor, reader, range);
            // Tagged with the source database in the same way as invoices in OnInvoiceRead.
            voucher.Properties = voucher.Properties.AddOrCreate("VismaBusiness.SourceDatabase", _databaseName);
            return voucher;
        }

        /// <summary>
        /// Booking does not go through SQL. A file-import implementation is built for each call
        /// from the client, executable, extender, row-limit and login settings, and that
        /// implementation does the work.
        /// </summary>
        public override void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            VismaBusinessFileImportSettings vismaBusinessFileImportSettings = new VismaBusinessFileImportSettings
            {
                ClientNumber = Settings.ClientNumber,
                ExecutablePath = Settings.ExecutablePath,
                Extenders = Settings.Extenders,
                MaximumRows = Settings.MaximumRows,
                Username = Settings.Username,
                Password = Settings.Password
            };

            VismaBusinessFileImportImplementation implementation = new VismaBusinessFileImportImplementation(
                    vismaBusinessFileImportSettings, _commandProcessor, _currencyRates);

            implementation.BookTransactions(transactions, debtors);
        }

        protected override IDbCommand CreateInsertVoucherCommand(IVoucher voucher, IDbConnection connection,
            IDbTransaction transaction)
        {
            // Single-voucher inserts are rejected; writes go through DeliverVouchers.
            throw new NotSupportedException("Use other overloads of this method.");
        }

        /// <summary>
        /// Builds the attachment command for one order. It returns null when the voucher has no
        /// attachments, which the caller handles with ?.
        /// </summary>
        private IDbCommand CreateInsertAttachmentCommand(long orderNumber, IVoucher voucher, IDbConnection connection,
            IDbTransaction transaction)
        {
            const VoucherType orderVoucherType = VoucherType.Order;

            if (voucher.VoucherType != orderVoucherType)
            {
                throw new Exception($"Voucher type of {voucher.GetName()} must be {orderVoucherType}.");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            if (!voucher.Attachments.Any())
                return null;

            command = InsertAttachmentSqlQuery(command, orderNumber, voucher.Attachments, Settings,
                connection.Database);

            return command;
        }

        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection,
            IDbTransaction transaction)
        {
            return DeliverVouchersAction(vouchers, connection, transaction);
        }

        /// <summary>
        /// Nothing happens for an empty set. When every voucher is a write-off, collection-case
        /// statuses are updated. Otherwise attachments are uploaded, followed by an EDI order file
        /// when any voucher has lines. Any voucher other than an order or iterative send-out
        /// throws, including write-offs mixed with orders. Every path returns null.
        /// </summary>
        public BookPaymentsResult DeliverVouchersAction([NotNull] IEnumerable<IVoucher> vouchers,
            IDbConnection connection, IDbTransaction transaction)
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException(nameof(vouchers));
            }

            IReadOnlyCollection<IVoucher> voucherCollection = vouchers.ToReadOnlyCollection();

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"Delivering Vouchers to Database {GetDatabaseName(connection)}");
            }

            // Must come before the All check below, which is true for an empty set.
            if (!voucherCollection.Any())
            {
                Log.Debug("No vouchers to process");
                return null;
            }

            if (voucherCollection.All(v => v.VoucherType == VoucherType.WriteOff))
            {
                UpdateCollectionCaseStatus(connection, transaction, voucherCollection);
                return null;
            }

            if (voucherCollection.Any(v =>
                v.VoucherType != VoucherType.Order &&
                v.VoucherType != VoucherType.IterativeSendOut ))
            {
                throw new Exception("This is only implemented for updating orders and uploading order attachments");
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"Delivering {voucherCollection.Count} vouchers");
            }

            UploadVouchers(connection, transaction, voucherCollection);

            // The EDI file is written for the whole collection, including vouchers without lines.
            if (voucherCollection.Any(v => v.Lines.IsNotNullOrEmpty()))
                GenerateOrderEdiFile(connection, transaction, voucherCollection);

            return null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:VerifyDynamicSqlQueriesForInjection")]
        public void UpdateCollectionCaseStatus(IDbConnection connection, IDbTransaction transaction, IEnumerable<IVoucher> vouchers)
        {
            // Vouchers with an invoice number are grouped by date, status code and numeric case
            // number. Each group becomes one command that updates both CustTr and opCustTr, with
            // the invoice numbers split by GetChunk, called with 50, into one UPDATE per chunk.
            foreach (var voucher in vouchers.Where(v => v.InvoiceNumber.IsNotNullOrWhiteSpace())
                .GroupBy(v => new
                {
                    v.Date,
                    StatusCode = v.Properties.TryGet("CollectionCaseStatusCode"),
                    CaseNumber = v.Properties.TryGet("CollectionCaseNumber").IfNumber()
                }))
            {
                IDbCommand command = connection.CreateCommand();
                command.Transaction = transaction;

                StringBuilder commandText = new StringBuilder();
                foreach (string table in new[] { "CustTr", "opCustTr" })
                {
                    foreach (var chunk in GetChunk(voucher, 50))
                    {
                        // RemRnNo gets the group date as yyyyMMdd, St gets the status code with
                        // quotes doubled, and DColCNo gets the case number as filtered by
                        // IfNumber.
                        commandText.Append("UPDATE [" + connection.Database + "].[" +
                                           Settings.ObjectOwner + "].[" + table + "]" +
                                           Environment.NewLine +
                                           "SET RemRnNo = '" + voucher.Key.Date.ToString(StringDateFormat) +
                                           "', St = '" + voucher.Key.StatusCode.Replace("'", "''") +
                                           "', DColCNo = '" + voucher.Key.CaseNumber + "' " + Environment.NewLine +
                                           "WHERE InvoNo IN ('" + string.Join("','", chunk.Select(v =>
                                               v.InvoiceNumber.Replace("'", "''"))) + "')");
                    }
                }

                command.CommandText = commandText.ToString();
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The failing SQL text is added to the message, keeping the original error as
                    // the inner exception.
                    throw new Exception("Failed to execute the following query" + command.CommandText, ex);
                }
            }
        }

        /// <summary>
        /// Writes one EDI order file into a per-database folder under EdiFolderPath. The writer
        /// receives the unfinished quantities of the orders' existing lines and the unit table,
        /// both read within the same transaction, plus the dimension settings.
        /// </summary>
        private void GenerateOrderEdiFile(IDbConnection connection, IDbTransaction transaction,
            IReadOnlyCollection<IVoucher> vouchers)
        {
            if (string.IsNullOrEmpty(Settings.EdiFolderPath))
            {
                throw new Exception($"{nameof(Settings.EdiFolderPath)} must be specified");
            }

            string databaseEdiDir = Path.Combine(Settings.EdiFolderPath, GetDatabaseName(connection))
                .EnsureEndsWith(Path.DirectorySeparatorChar);

            Library.Utilities.IO.DirectoryHelper.EnsureDirectory(databaseEdiDir, false);

            VismaBusinessOrderFileWriter writer = new VismaBusinessOrderFileWriter
            {
                ExistingUnfinishedQuantities = GetExistingQuantityNotFinished(vouchers, connection, transaction),
                Units = GetUnits(connection, transaction).ToReadOnlyCollection(),
                DepartmentDimension = Settings.DepartmentDimension,
                ProjectDimension = Settings.ProjectDimension
            };

            string path = VismaBusinessOrderFileWriter.GetEdiPath(databaseEdiDir, vouchers);

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"Writing EDI file to: \"{path}\".");
            }

            // FileMode.Create replaces any file already at the path.
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            {
                writer.Write(fileStream, vouchers);
            }
        }

        /// <summary>
        /// Only order vouchers with attachments are processed. An order is found by the voucher's
        /// own number when SourceEntryId is set. Otherwise the formatted number is looked up as the
        /// external order number CSOrdNo in Ord, and that lookup runs when any voucher in the
        /// collection lacks a SourceEntryId.
        /// </summary>
        public void UploadVouchers(IDbConnection connection, IDbTransaction transaction,
            IReadOnlyCollection<IVoucher> voucherCollection)
        {
            IReadOnlyCollection<IVoucher> attachmentVouchers = voucherCollection
                .Where(v => v.VoucherType == VoucherType.Order
                            && v.Attachments.IsNotNullOrEmpty())
                .ToReadOnlyCollection();

            if (!attachmentVouchers.Any())
            {
                return;
            }

            IReadOnlyCollection<(long Number, string ExternalOrderNumber)> externalOrderNumbers;
            if (voucherCollection.Any(v => v.SourceEntryId.IsNullOrEmpty()))
            {
                externalOrderNumbers = GetExternalOrderNumbers(connection, transaction,
                        voucherCollection.Select(v => v.NumberFormatted))
                    .ToReadOnlyCollection();
            }
            else
            {
                externalOrderNumbers = new List<(long Number, string ExternalOrderNumber)>();
            }

            foreach (IVoucher voucher in attachmentVouchers)
            {
                long orderNumber;
                if (voucher.SourceEntryId.IsNotNullOrEmpty())
                {
                    orderNumber = voucher.Number;
                }
                else
                {
                    if (externalOrderNumbers.All(o => o.ExternalOrderNumber != voucher.NumberFormatted))
                    {
                        // An unknown external order is skipped when the voucher's
                        // SkipIfOrderDoesNotExist property is true; otherwise it stops the
                        // delivery.
                        bool skipIfOrderDoesNotExist =
                            voucher.Properties.TryGet("SkipIfOrderDoesNotExist").ToBooleanNullable() ?? false;
                        if (skipIfOrderDoesNotExist)
                            continue;

                        throw new Exception("Found no order with external order number " + voucher.NumberFormatted);
                    }

                    // When several orders share the same external number, the first row read is
                    // used.
                    orderNumber = externalOrderNumbers.First(o => o.ExternalOrderNumber == voucher.NumberFormatted)
                        .Number;
                }

                // Each voucher's attachments run as a separate command, and a failure is converted
                // by HandleDeliverVouchersException.
                IDbCommand command = CreateInsertAttachmentCommand(orderNumber, voucher, connection, transaction);
                try
                {
                    command?.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw HandleDeliverVouchersException(ex, command);
                }
            }
        }

        /// <summary>
        /// Reads the unfinished quantity of every product line on the given orders from OrdLn,
        /// newest order and line first, with order numbers compared as quoted text. A null quantity
        /// stops the read, and any read error is rethrown together with the query text.
        /// </summary>
        private IReadOnlyCollection<(long OrderNumber, long LineNumber, decimal QuantityNotFinished)?>
            GetExistingQuantityNotFinished(IEnumerable<IVoucher> vouchers, IDbConnection connection,
                IDbTransaction transaction)
        {
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = $@"
SELECT l.OrdNo OrderNumber,
    l.LnNo LineNumber,
	l.NoInvoAb QuantityNotFinished
FROM [{
                    connection.Database
                }].[{
                    Settings.ObjectOwner
                }].[OrdLn] l
WHERE l.OrdNo > 0 AND l.LnNo > 0 AND l.ProdNo <> '' AND l.OrdNo IN ('{
                    string.Join("','", vouchers.Select(v => v.NumberFormatted?.Replace("'", "''")))
                }')
ORDER BY l.OrdNo DESC, l.LnNo DESC";

            List<(long OrderNumber, long LineNumber, decimal QuantityNotFinished)?>
                quantities = new List<(long OrderNumber, long LineNumber, decimal QuantityNotFinished)?>();

            using (IDataReader reader = command.ExecuteReader())
                try
                {
                    while (reader.Read())
                    {
                        int orderNumber = reader.ReadInt("OrderNumber");
                        int lineNumber = reader.ReadInt("LineNumber");
                        quantities.Add((orderNumber, lineNumber,
                            reader.ReadDecimal("QuantityNotFinished") ??
                            throw new Exception(
                                $"Could not read existing unfinished quantity on order {orderNumber} and line {lineNumber}")));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read existing quantities with the following query" +
                                        Environment.NewLine +
                                        command.CommandText, ex);
                }

            return quantities;
        }

        /// <summary>
        /// Reads the number and description of every unit for the EDI writer.
        /// </summary>
        private IEnumerable<(int Id, string Name)> GetUnits(IDbConnection connection, IDbTransaction transaction)
        {
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = $@"
SELECT u.Un, u.Descr 
FROM [{connection.Database}].[{Settings.ObjectOwner}].[Unit] u";

            List<(int Id, string Name)> units = new List<(int Id, string Name)>();

            using (IDataReader reader = command.ExecuteReader())
                try
                {
                    while (reader.Read())
                    {
                        units.Add((
                            Id: reader.ReadInt("Un"),
                            Name: reader.ReadString("Descr")));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read units with the following query" + Environment.NewLine +
                                        command.CommandText, ex);
                }

            return units;
        }

        /// <summary>
        /// Maps external order numbers (Ord.CSOrdNo) to internal order numbers. A number without a
        /// matching order produces no row.
        /// </summary>
        private IEnumerable<(long Number, string ExternalOrderNumber)> GetExternalOrderNumbers(IDbConnection connection,
            IDbTransaction transaction, IEnumerable<string> orderNumbers)
        {
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = $@"
SELECT o.OrdNo, o.CSOrdNo
FROM [{connection.Database}].[{Settings.ObjectOwner}].[Ord] o WHERE o.CSOrdNo IN ('{
                                      string.Join("','", orderNumbers.Select(n => n?.Replace("'", "''")))
                                  }')";

            List<(long, string)> orders = new List<(long, string)>();

            using (IDataReader reader = command.ExecuteReader())
                try
                {
                    while (reader.Read())
                    {
                        orders.Add((
                            reader.ReadBigInt("OrdNo"),
                            reader.ReadString("CSOrdNo")));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read orders with the following query" + Environment.NewLine +
                                        command.CommandText, ex);
                }

            return orders;
        }

        /// <summary>
        /// Builds one batch with a statement for each attachment on the order. Deleted attachments
        /// get a DELETE. Other attachments get an insert that does nothing when that order and
        /// attachment number already exist, so existing rows are never updated.
        /// </summary>
        public static IDbCommand InsertAttachmentSqlQuery(IDbCommand command, long orderNumber,
            [NotNull] IEnumerable<IAttachment> attachments, VismaBusinessSettings settings, string databaseName)
        {
            if (attachments == null) throw new ArgumentNullException(nameof(attachments));

            StringBuilder sqlCommands = new StringBuilder();
            sqlCommands.AppendLine();
            int blobCounter = 0;
            int unnumberedCounter = 0;
            foreach (IAttachment attachment in attachments)
            {
                // The number comes from Attachment.SourceEntryId, or from a counter starting at 1
                // when that property is missing. Attachments without an id get 1, 2 and so on in
                // order, while one with id 7 gets 7 and does not advance the counter.
                int attachmentNumber =
                    (attachment.Properties.TryGet("Attachment.SourceEntryId").ToInt64Nullable(false) ?? ++unnumberedCounter).ToInt32();

                if (attachment.Properties.TryGet("Attachment.IsDeleted").ToBooleanNullable() ?? false)
                {
                    sqlCommands.Append(
                        $@"DELETE FROM [{
                                databaseName
                            }].[{
                                settings.ObjectOwner
                            }].[OrdAtt] WHERE [OrdNo] = {
                                orderNumber
                            } AND [AttNo] = {
                                attachmentNumber
                            };");
                    sqlCommands.AppendLine();
                }
                else
                {
                    // A missing created timestamp uses the current local time, and a missing
                    // modified timestamp uses the created one.
                    DateTime createdTimestamp =
                        attachment.Properties.TryGet("Attachment.CreatedTimestamp")
                            .ParseDateNullable(CultureInfo.InvariantCulture) ?? DateTime.Now;

                    DateTime modifiedTimestamp =
                        attachment.Properties.TryGet("Attachment.ModifiedTimestamp")
                            .ParseDateNullable(CultureInfo.InvariantCulture) ?? createdTimestamp;

                    // The name joins the order number and the blob counter, so order 1234 gives
                    // @blob12341, @blob12342 and so on. The counter advances only for inserted
                    // attachments.
                    string blobParameterName = "@blob" + orderNumber + ++blobCounter;

                    // Each insert runs in its own BEGIN/COMMIT block. Srt is set to the attachment
                    // number, and the text and file name have their quotes doubled. Change and
                    // creation stamps are written as yyyyMMdd and HHmm numbers together with a
                    // fixed user name.
                    sqlCommands.Append(
                        $@"
BEGIN TRAN
IF NOT EXISTS (SELECT TOP 1 [OrdNo] FROM [{
                                databaseName
                            }].[{
                                settings.ObjectOwner
                            }].[OrdAtt] WHERE [OrdNo] = {
                                orderNumber
                            } AND [AttNo] = {
                                attachmentNumber
                            })
BEGIN
     INSERT INTO [{
                                databaseName
                            }].[{
                                settings.ObjectOwner
                            }].[OrdAtt]
           (
                [OrdNo],
                [AttNo],
                [Srt],
                [Descr],
                [SrcFNm],
                [OrdAttProc],
                [FileTp],
                [ChDt],[ChTm],[ChUsr],
                [LckSt],[ChPrc],[ChSm],
                [CreDt],
                [CreTm],
                [CreUsr],
                [FileData]
    )
    VALUES
    (
            {
                                orderNumber
                            },
            {
                                attachmentNumber
                            },
            {
                                attachmentNumber
                            },
		    '{
                                attachment.Properties.TryGet("Attachment.Text")?.Replace("'", "''")
                            }',
            '{
                                attachment.Name?.Replace("'", "''")
                            }',
            1,
            1,
            {modifiedTimestamp:yyyyMMdd},
            {modifiedTimestamp:HHmm},
           'melvilio',
           0, 0, 0,
           {createdTimestamp:yyyyMMdd},
           {createdTimestamp:HHmm},
           'melvilio',
           {
                                blobParameterName
                            });
END
COMMIT TRAN");
                    sqlCommands.AppendLine();

                    // The file bytes travel as a VarBinary parameter sized to the file length
                    // rather than inside the SQL text.
                    SqlParameter parameter = new SqlParameter(blobParameterName, SqlDbType.VarBinary, attachment.File.Length)
                    {
                        Value = attachment.File
                    };

                    command.Parameters.Add(parameter);
                }
            }

            // The caller's command is reused: its text is replaced, and the parameters were added
            // to it above.
            command.CommandText = sqlCommands.ToString();

            return command;
        }
    }
}
