/*
 * Turns a settlement report XML into vouchers, one for each SettlementInfo found inside the
 * PaymentsInfo of each SettlementDetailsInfo. Read checks the three account settings and loads the
 * whole document. For each settlement it derives the voucher number, gross amount, date and
 * currency, then asks GetLedgerTransactions for the postings against the customer, fee and net
 * settlement accounts. Both methods are lazy iterators, so nothing runs until the result is
 * enumerated, including the setting checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Converts an XML file in the following format:
    /// 
    /// &lt;RepPayAutoSettlement&gt;
    ///     &lt;SettlementDetailsInfo&gt;
    ///       &lt;SettlementInfo&gt;
    ///         &lt;SettlementID&gt;335&lt;/SettlementID&gt;
    ///         &lt;GrossSettlementAmount&gt;228.71&lt;/GrossSettlementAmount&gt;
    ///         &lt;NetSettlementAmount&gt;227.39&lt;/NetSettlementAmount&gt;
    ///         &lt;FeeSettlementAmount&gt;1.32&lt;/FeeSettlementAmount&gt;
    ///         &lt;SettlementCurrencyCode&gt;NOK&lt;/SettlementCurrencyCode&gt;
    ///         &lt;SettlementDate&gt;2018-06-21&lt;/SettlementDate&gt;
    ///       &lt;/SettlementInfo&gt;
    ///       &lt;PaymentsInfo&gt;
    ///         &lt;SettlementInfo&gt;
    ///           &lt;TransactionInfo&gt;
    ///             &lt;TransactionID&gt;1806211502251000925972&lt;/TransactionID&gt;
    ///             &lt;TransactionCurrencyCode&gt;NOK&lt;/TransactionCurrencyCode&gt;
    ///             &lt;TransactionGrossAmount&gt;228.71&lt;/TransactionGrossAmount&gt;
    ///             &lt;TransactionDate&gt;2018-06-21&lt;/TransactionDate&gt;
    ///             &lt;OrderID&gt;1806211502224171569872&lt;/OrderID&gt;
    ///           &lt;/TransactionInfo&gt;
    ///         &lt;/SettlementInfo&gt;
    ///       &lt;/PaymentsInfo&gt;
    ///     &lt;/SettlementDetailsInfo&gt;
    ///     &lt;ReportTimeIntervalInfo&gt;
    ///       &lt;DateRange&gt;
    ///         &lt;FromDate&gt;2018-06-01&lt;/FromDate&gt;
    ///         &lt;ToDate&gt;2018-06-30&lt;/ToDate&gt;
    ///       &lt;TimeZone&gt;
    ///         &lt;FromTimeZoneCode&gt;CET&lt;/FromTimeZoneCode&gt;
    ///         &lt;ToTimeZoneCode&gt;CET&lt;/ToTimeZoneCode&gt;
    ///       &lt;/TimeZone&gt;
    ///     &lt;/ReportTimeIntervalInfo&gt;
    ///     &lt;ReportSummaryInfo&gt;
    ///       &lt;TotalSettlementsCount&gt;23&lt;/TotalSettlementsCount&gt;
    ///     &lt;/ReportSummaryInfo&gt;
    /// &lt;/RepPayAutoSettlement&gt;
    /// </summary>
    [FileFormatType(FileFormatType.Xml)]
    public class VippsXmlFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Account debited with each settlement's FeeSettlementAmount; Read throws if it is not
        /// set.
        /// </summary>
        public string FeeAccountNumber { get; set; }

        /// <summary>
        /// Receives the customer side: a single credit of the gross settlement amount, or one
        /// posting per TransactionInfo when ReadIndividualTransactions is set.
        /// </summary>
        [Description("The amount paid by the customer")]
        public string CustomerAccountNumber { get; set; }

        /// <summary>
        /// Debited with each settlement's NetSettlementAmount; required like the other two
        /// accounts.
        /// </summary>
        [Description("The amount paid from Vipps to the company bank account")]
        public string NetSettlementAcountNumber { get; set; }

        [Description("Instead of using the gross sum of payments, create one posting for each of them")]
        public bool ReadIndividualTransactions { get; set; }

        /// <summary>
        /// When set, the enclosing SerialNumber is prefixed to the settlement ID left-padded with
        /// zeros to seven characters, e.g. serial 12345 and ID 335 give 123450000335; an ID of
        /// seven or more characters is kept as is.
        /// </summary>
        [Description("Useful when we receive settlements from different Vipps numbers, because the settlement numbers can be overlapping. ")]
        public bool AddVippsNumberToVoucherNumber { get; set; }

        /// <summary>
        /// Because this is an iterator, the setting checks and all parsing happen on first
        /// enumeration, not at the call.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            if (this.FeeAccountNumber.IsNullOrEmpty())
                throw new Exception("FeeAccountNumber must be specified");
            if (this.CustomerAccountNumber.IsNullOrEmpty())
                throw new Exception("CustomerAccountNumber must be specified");
            if (this.NetSettlementAcountNumber.IsNullOrEmpty())
                throw new Exception("NetSettlementAcountNumber must be specified");

            // Disposing the XmlReader when enumeration ends leaves the caller's stream open, since
            // XmlReader.Create does not close its input by default.
            using (var r = XmlReader.Create(stream))
            {
                var xml = XElement.Load(r);
                
                // Names are qualified with the root's default namespace, so lookups work whether
                // or not the root declares an xmlns.
                var ns = xml.GetDefaultNamespace();

                // Only direct children of the root are scanned, and each one must contain
                // PaymentsInfo or reading stops with an exception.
                foreach (var settlement in xml.Elements(ns + "SettlementDetailsInfo"))
                {
                    var payments = settlement.Element(ns + "PaymentsInfo");
                    if (payments == null)
                        throw new Exception("Failed to find payment details");

                    // The SettlementInfo elements nested in PaymentsInfo become vouchers, and each
                    // must carry the ID, amounts and date read below.
                    var settlementInfos = payments.Elements(ns + "SettlementInfo");

                    // Shared by every voucher of this SettlementDetailsInfo as the department code
                    // and the optional voucher number prefix.
                    var vippsNumber = settlement.GetElementValue("SerialNumber", ns);

                    foreach (var settlementInfo in settlementInfos)
                    {
                        // A missing currency code leaves the currency null instead of failing.
                        var currency = settlementInfo.Element(ns + "SettlementCurrencyCode")?.Value;

                        var voucherNumber = settlementInfo.Element(ns + "SettlementID")?.Value;
                        if (voucherNumber == null)
                            throw new Exception("Failed to get settlement number");
                        if (AddVippsNumberToVoucherNumber)
                            voucherNumber = vippsNumber + voucherNumber.PadLeft(7, '0');

                        // Parsed with the invariant culture, so a decimal point is expected, as in
                        // 228.71; an absent element makes the whole chain null and triggers the
                        // exception below.
                        var grossSettlementAmount =
                            settlementInfo.Element(ns + "GrossSettlementAmount")?.Value
                                .ToDecimalNullable(CultureInfo.InvariantCulture);
                        if (!grossSettlementAmount.HasValue)
                            throw new Exception("GrossSettlementAmount should always be specified on each settlement");

                        // Must match yyyy-MM-dd exactly; an absent element passes null to
                        // ParseExact, which throws ArgumentNullException, and any other layout
                        // throws FormatException.
                        var voucherDate = DateTime.ParseExact(settlementInfo.Element(ns + "SettlementDate")?.Value, "yyyy-MM-dd", null);

                        // The postings are built with ToArray, so a missing fee or net amount
                        // throws while this voucher is built.
                        yield return new Voucher
                        {
                            NumberFormatted = voucherNumber,
                            Date = voucherDate,
                            VoucherType = VoucherType.LedgerTransaction,

                            Amount = grossSettlementAmount.Value,
                            Currency = currency,
                            DepartmentCode = vippsNumber,

                            LedgerTransactions = GetLedgerTransactions(voucherDate, voucherNumber, grossSettlementAmount.Value, currency, vippsNumber, settlementInfo, ns).ToArray()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Yields the customer postings first, then the fee debit, then the net debit, all with the
        /// voucher's date, number, currency and department. With the sample figures, the gross
        /// credit 228.71 equals the fee debit 1.32 plus the net debit 227.39; each value is taken
        /// as given from the file.
        /// </summary>
        IEnumerable<LedgerTransaction> GetLedgerTransactions(DateTime voucherDate, string voucherNumber, decimal grossSettlementAmount, string currency, string vippsNumber, XElement settlement, XNamespace ns)
        {
            if (this.ReadIndividualTransactions)
            {
                // Only the TransactionInfo children of this SettlementInfo are read; a settlement
                // without any gives only the fee and net postings in this mode.
                foreach (var payment in settlement.Elements(ns + "TransactionInfo"))
                {                   
                    var refundAmount = payment.GetElementValue("TransactionRefundAmount", ns).ToDecimal(CultureInfo.InvariantCulture);             
                    var grossAmount = payment.GetElementValue("TransactionGrossAmount", ns).ToDecimal(CultureInfo.InvariantCulture);
                    
                    // Only no refund or a full refund is accepted: with gross 228.71, refund 0
                    // posts 228.71, refund 228.71 posts 0, and refund 100 throws.
                    if (refundAmount != Decimal.Zero && refundAmount != grossAmount)
                    {
                        throw new NotSupportedException($"Refund amount {refundAmount.ToAmountString()} is different than gross amount {grossAmount}. This is not yet supported.");
                    }

                    // Both IDs go into the posting text or Properties under fixed keys, so each
                    // posting keeps its payment identity.
                    var transactionId = payment.GetElementValue("TransactionID", ns);
                    var orderId = payment.GetElementValue("OrderID", ns);

                    // The net of gross minus refund is passed to SetContraAmount, and that call's
                    // result is what gets yielded.
                    yield return new LedgerTransaction
                    {
                        Date = voucherDate,
                        VoucherNumber = voucherNumber,
                        AccountNumber = this.CustomerAccountNumber,
                        Currency = currency,
                        LedgerType = LedgerType.CurrentTransaction,
                        Text = "Vipps " + transactionId,
                        DepartmentCode = vippsNumber,
                        Properties = new Dictionary<string, string> { { "Vipps.TransactionId", transactionId }, { "Vipps.OrderId", orderId } }
                    }.SetContraAmount(grossAmount - refundAmount);
                }
            }
            else
            {               

                // One credit of the whole gross amount on the customer account, without
                // transaction IDs.
                yield return new LedgerTransaction
                {
                    Date = voucherDate,
                    VoucherNumber = voucherNumber,
                    AccountNumber = this.CustomerAccountNumber,
                    Credit = grossSettlementAmount,
                    Currency = currency,
                    LedgerType = LedgerType.CurrentTransaction,
                    Text = "Vipps",
                    DepartmentCode = vippsNumber
                };
            }

            // Read from the same SettlementInfo; as this is an iterator, a missing fee element
            // throws only when this posting is reached, which ToArray in Read forces at once.
            yield return new LedgerTransaction
            {
                Date = voucherDate,
                VoucherNumber = voucherNumber,
                AccountNumber = this.FeeAccountNumber,
                Debit = settlement.Element(ns + "FeeSettlementAmount")?.Value.ToDecimalNullable(CultureInfo.InvariantCulture) ?? throw new Exception("FeeSettlementAmount should always be specified on each settlement"),
                Currency = currency,
                LedgerType = LedgerType.CurrentTransaction,
                Text = "Vipps",
                DepartmentCode = vippsNumber
            };
            // The net amount is required in the same deferred way as the fee.
            yield return new LedgerTransaction
            {
                Date = voucherDate,
                VoucherNumber = voucherNumber,
                AccountNumber = this.NetSettlementAcountNumber,
                Debit = settlement.Element(ns + "NetSettlementAmount")?.Value.ToDecimalNullable(CultureInfo.InvariantCulture) ?? throw new Exception("NetSettlementAmount should always be specified on each settlement"),
                Currency = currency,
                LedgerType = LedgerType.CurrentTransaction,
                Text = "Vipps",
                DepartmentCode = vippsNumber
            };
        }
    }
}
