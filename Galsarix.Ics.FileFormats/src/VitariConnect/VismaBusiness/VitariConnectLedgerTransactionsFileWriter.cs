/*
 * Turns ledger transactions into one XML batch document and writes it to a stream. The instance
 * entry points take the client and series values from properties and supply a mapping that turns
 * each transaction into a VismaBusinessTransactionRecord using the injected providers. The static
 * overloads take every value as an argument. AsBatchinfo builds one batch per calendar month,
 * turns each record into a batch line and adds a header and an empty status before the root is
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Galsarix.Ics.FileFormats.VismaBusiness;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using log4net;
using Newtonsoft.Json;
using Unity;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness
{
    public class VitariConnectLedgerTransactionsFileWriter
        : IVoucherFileWriter
    {
        /// <summary>
        /// Required by the instance WriteTransactions: null throws NullReferenceException before
        /// anything is written, and a negative value is rejected by the static overload.
        /// </summary>
        public int? ClientId { get; set; }

        public string DefaultCurrencyCode { get; set; }
        /// <summary>
        /// Optional; when null the header gets Guid.Empty instead.
        /// </summary>
        public Guid? ClientSecureToken { get; set; }

        private readonly ITaxCodeProvider _taxCodeProvider;
        private readonly Contracts.ICurrencyRateProvider _currencyRateProvider;
        /// <summary>
        /// Built on each use, so it follows a DefaultCurrencyCode set after construction; "NOK"
        /// when none is set.
        /// </summary>
        private Galsarix.Ics.FileFormats.VismaBusiness.IVismaBusinessCurrencyResolver VismaBusinessCurrencyResolver =>
            new Galsarix.Ics.FileFormats.VismaBusiness.VismaBusinessCurrencyResolver(DefaultCurrencyCode ?? "NOK")
            {
                UseVismaBusinessCodes = true
            };

        /// <summary>
        /// Formats amounts in AsBatchLine with a decimal comma, e.g. 1234.5m becomes "1234,5"; the
        /// default decimal format adds no thousands separator.
        /// </summary>
        private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        /// <summary>
        /// Passed unchanged to every batch head; it must be set before WriteTransactions or Write,
        /// since the static overload throws ArgumentNullException on null.
        /// </summary>
        public string VoucherSeriesNumber { get; set; }

        /// <summary>
        /// Constructor marked for the container; both providers are required and are used only
        /// inside the per-transaction mapping.
        /// </summary>
        [InjectionConstructor]
        public VitariConnectLedgerTransactionsFileWriter(
            [NotNull] ITaxCodeProvider taxCodeProvider,
            [NotNull] Contracts.ICurrencyRateProvider currencyRateProvider)
        {
            _taxCodeProvider = taxCodeProvider ?? throw new ArgumentNullException(nameof(taxCodeProvider));

            _currencyRateProvider = currencyRateProvider ?? throw new ArgumentNullException(nameof(currencyRateProvider));
        }

        /// <summary>
        /// Delegates to the static overload with a mapping that reads the
        /// VismaBusinessCurrencyResolver property for each transaction, so every record gets a
        /// freshly built resolver that follows the current DefaultCurrencyCode. Each record uses
        /// the transaction's own Debtor, null templates and writeTransactionClass false.
        /// </summary>
        public void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions, long batchNumber, long batchId)
        {
            WriteTransactions(
                stream: stream,
                clientId: ClientId ?? throw new NullReferenceException(nameof(ClientId)),
                batchNumber: batchNumber,
                batchId: batchId,
                clientSecureToken: ClientSecureToken,
                transactions: transactions.ToReadOnlyCollection(),
                asVismaBusinessTransactionRecord: lt => new Galsarix.Ics.FileFormats.VismaBusiness.VismaBusinessTransactionRecord(
                    transaction: lt,
                    debtor: lt.Debtor,
                    taxCodeProvider: _taxCodeProvider,
                    vismaBusinessCurrencyResolver: VismaBusinessCurrencyResolver,
                    currencyRates: _currencyRateProvider,
                    webPgValueTemplate: null,
                    dstGrValueTemplate: null,
                    doNotWriteExchangeRate: null,
                    writeTransactionClass: false),
                voucherSeriesNumber: VoucherSeriesNumber);
        }

        /// <summary>
        /// clientId 0 is accepted and only negative values are rejected. The mapping function is
        /// not checked here; AsBatchinfo throws ArgumentNullException for it.
        /// </summary>
        public static void WriteTransactions([NotNull] Stream stream, int clientId, long batchNumber, long batchId, Guid? clientSecureToken, [NotNull] IReadOnlyCollection<ILedgerTransaction> transactions, [NotNull] Func<ILedgerTransaction, VismaBusinessTransactionRecord> asVismaBusinessTransactionRecord, [NotNull] string voucherSeriesNumber)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            clientSecureToken = clientSecureToken ?? Guid.Empty;
            if (transactions == null) throw new ArgumentNullException(nameof(transactions));
            if (voucherSeriesNumber == null) throw new ArgumentNullException(nameof(voucherSeriesNumber));
            if (clientId < 0) throw new ArgumentOutOfRangeException(nameof(clientId));

            var batchInfoXmlRoot = AsBatchinfo(
                clientId: clientId,
                batchNumber: batchNumber,
                batchId: batchId,
                clientSecureToken: clientSecureToken.Value,
                transactions: transactions,
                asVismaBusinessTransactionRecord: asVismaBusinessTransactionRecord,
                voucherSeriesNumber: voucherSeriesNumber);

            stream.SerializeXml(batchInfoXmlRoot, true, Encoding.UTF8, true);
        }

        /// <summary>
        /// Groups are ordered by the first appearance of each month in the input, not by the
        /// calendar, and batch numbers follow that order. An empty collection yields a root with no
        /// batches, still with header and status.
        /// </summary>
        public static VitariConnectBatchinfoRoot AsBatchinfo(int clientId, long batchNumber, long batchId, Guid clientSecureToken, [NotNull] IReadOnlyCollection<ILedgerTransaction> transactions, [NotNull] Func<ILedgerTransaction, VismaBusinessTransactionRecord> asVismaBusinessTransactionRecord, [NotNull] string voucherSeriesNumber)
        {
            if (transactions == null) throw new ArgumentNullException(nameof(transactions));
            if (asVismaBusinessTransactionRecord == null) throw new ArgumentNullException(nameof(asVismaBusinessTransactionRecord));
            if (voucherSeriesNumber == null) throw new ArgumentNullException(nameof(voucherSeriesNumber));
            if (clientId < 0) throw new ArgumentOutOfRangeException(nameof(clientId));

            // The key is the month's last day: the first of the month plus one month minus one
            // day, so any day in March maps to the 31st and any day in a leap-year February to the
            // 29th.
            var monthGroups = transactions.GroupBy(t => new DateTime(t.Date.Year, t.Date.Month, 1).AddMonths(1).AddDays(-1)).ToReadOnlyCollection();
            var batchinfoXmlRoot = new VitariConnectBatchinfoRoot
            {
                Batch = monthGroups.Select((monthGroup, i) => new VitariConnectBatch
                {
                    BatchHead = new VitariConnectBatchHead
                    {
                        Description = "melvilio.example " + monthGroup.Key.ToString("yyyy-MM") + " b#" + batchId,
                        BatchNo = batchNumber.ToInvariantCultureString() + (monthGroups.Count > 1 ? (i + 1).ToInvariantCultureString().PadLeft(2, '0') : null),
                        ValueDate = monthGroup.Key.ToInvariantCultureString(DateFormat),
                        Origin = "12",
                        VoucherSeriesNo = voucherSeriesNumber
                    },
                    BatchLines = new VitariConnectBatchLines
                    {
                        BatchLine = monthGroup.Select(lt => asVismaBusinessTransactionRecord(lt)).Select(AsBatchLine).ToList()
                    }
                }).ToList(),
                Status = new VitariConnectStatus { MessageId = "", Message = "", MessageDetail = "" },
                Header = new VitariConnectXmlHeader { ClientId = clientId, ClientSecureToken = clientSecureToken.ToString() },
            };

            return batchinfoXmlRoot;
        }

        public const string DateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Both amounts lose their sign through Math.Abs, so a line carries only magnitudes next to
        /// separate debit and credit fields. AmountInCurrency falls back to Amount, e.g. Amount
        /// -250 with no CurrencyAmount gives 250 in both. VoucherDate and ValueDate both take the
        /// record's Date.
        /// </summary>
        private static VitariConnectBatchLine AsBatchLine([NotNull] VismaBusinessTransactionRecord tr) {
            if (tr == null) throw new ArgumentNullException(nameof(tr));

            var batchLine = new VitariConnectBatchLine
            {
                CurrencyNo = tr.Currency,
                Text = tr.Text,
                Cid = tr.Kid,
                VoucherType = tr.VoucherTypeCode,
                AmountDomestic = Math.Abs(tr.Amount).ToString(Norwegian), // Should normally be in NOK in melvilio (= domestic currency)
                AmountInCurrency = Math.Abs(tr.CurrencyAmount ?? tr.Amount).ToString(Norwegian),
                DebitTaxCode = tr.DebitTaxCode,
                InvoiceNo = tr.InvoiceNumber,
                CreditAccountNo = tr.CreditAccountNumber,
                CreditTaxCode = tr.CreditTaxCode,
                CreditAccountType = tr.CreditAccountClass,
                OrgUnit1 = tr.DepartmentCode,
                OrgUnit2 = tr.ProjectCode,
                VoucherNo = tr.VoucherNumber,
                VoucherDate = tr.Date.ToString(DateFormat),
                ValueDate = tr.Date.ToString(DateFormat),
                DueDate = tr.DateDue?.ToString(DateFormat),
                DebitAccountNo = tr.DebitAccountNumber,
                ExternalReference1 = tr.DebtorReference,
                DebitAccountType = tr.DebitAccountClass,
            };

            return batchLine;
        }

        /// <summary>
        /// Writes all ledger transactions of all vouchers as batch number 1 and batch id 1, so
        /// BatchNo becomes 1, or 101, 102 and so on when several months occur; ClientId must be
        /// set.
        /// </summary>
        public void Write([NotNull] Stream stream, [NotNull] IEnumerable<IVoucher> vouchers) 
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            WriteTransactions(stream, vouchers.SelectMany(v => v.LedgerTransactions), 1, 1);
        }
    }

    /// <summary>
    /// Success has no setter, so XmlSerializer neither writes nor reads it; it is derived from
    /// MessageId.
    /// </summary>
    [XmlRoot("Status", IsNullable = false)]
    public class VitariConnectStatus
    {
        /// <summary>
        /// True only when the trimmed MessageId is exactly "0", so " 0 " passes while null or "00"
        /// gives false.
        /// </summary>
        public bool Success => MessageId?.Trim() == "0"; // Positive

        [XmlElement("MessageId", IsNullable = false)]
        public string MessageId { get; set; }

        [XmlElement("Message", IsNullable = false)]
        public string Message { get; set; }

        [Obsolete]
        [XmlElement("MessageDetail", IsNullable = false)]
        public string MessageDetail { get; set; }

        [XmlElement("Pagination", IsNullable = false)]
        public string Pagination { get; set; }

    }

    /// <summary>
    /// Element names differ from the property names. ClientId is an int and is always written,
    /// while null strings are omitted, as the two pagination values are when AsBatchinfo builds the
    /// header.
    /// </summary>
    [XmlRoot("Header")]
    public class VitariConnectXmlHeader
    {
        [XmlElement("ClientId")]
        public int ClientId { get; set; }

        [XmlElement("Guid")]
        public string ClientSecureToken { get; set; }

        [XmlElement("RequestId")]
        public string PaginationRequestId { get; set; }

        [XmlElement("RequestUnits")]
        public string PaginationRequestSkipEntries { get; set; }
    }
}
