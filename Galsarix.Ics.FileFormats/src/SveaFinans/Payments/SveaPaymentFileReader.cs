/*
 * Turns a Svea payment XML file into incoming-payment vouchers. Read deserializes the stream into
 * SveaXmlPaymentRoot, keeps only payments whose transaction type is in the configured or default
 * list, and passes each one to ToVoucher. ToVoucher negates the amount, copies payment fields into
 * properties, builds a pipe-joined identifier, hashes it into a synchronization reference and asks
 * the injected generator for ledger transactions. PaymentAccountNumber and PaymentTransactionTypes
 * are read during Read, so set them before calling it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SveaFinans.Payments
{
    [Description("Payments from Svea Finans")]
    [FileFormatType(FileFormatType.Xml)]
    public class SveaPaymentFileReader : IInvoiceFileReader
    {
        private readonly PaymentLedgerTransactionsGenerator _paymentLedgerTransactionsGenerator;

        public SveaPaymentFileReader([NotNull] PaymentLedgerTransactionsGenerator paymentLedgerTransactionsGenerator)
        {
            // The generator is required. A null argument throws at construction rather than at the
            // first ToVoucher call.
            _paymentLedgerTransactionsGenerator = paymentLedgerTransactionsGenerator ?? throw new ArgumentNullException(nameof(paymentLedgerTransactionsGenerator));
        }

        /// <summary>
        /// Passed to the ledger transaction generator for every voucher. It is not checked here, so
        /// null is handed on as is.
        /// </summary>
        public string PaymentAccountNumber { get; set; }

        [Description("Comma separated. Default: 10, 17, 20")]
        public string PaymentTransactionTypes { get; set; }

        private static readonly int[] DefaultPaymentTransactionTypes = {10, 17, 20};

        public IEnumerable<IVoucher> Read([NotNull] Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            var serializer = new XmlSerializer(typeof(SveaXmlPaymentRoot));

            SveaXmlPaymentRoot root;

            // Schema validation is off. CloseInput keeps its default of false, so disposing the
            // XmlReader leaves the caller's stream open.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { ValidationType = ValidationType.None }))
            {
                if (!(serializer.Deserialize(reader) is SveaXmlPaymentRoot r))
                    throw new Exception($"Could not read file with contents: {reader}");

                root = r;
            }

            // A missing creditor element or a null payment list stops the read before any voucher
            // is built.
            if (root.Creditor?.Payments == null)
                throw new Exception("There is no payment list in the file");

            // A setting of "10, 17,20" is split on commas and each part is trimmed, giving 10, 17
            // and 20. Null or empty falls back to DefaultPaymentTransactionTypes, and the setting
            // is parsed again on each Read.
            IReadOnlyCollection<int> paymentTransactionTypes =
                !PaymentTransactionTypes.IsNullOrEmpty()
                    ? PaymentTransactionTypes
                        .Split(',')
                        .Select(t => t.Trim().ToInt32())
                        .ToReadOnlyCollection()
                    : DefaultPaymentTransactionTypes;

            var vouchers = new List<IVoucher>();

            foreach (var paymentEntry in root.Creditor.Payments)
            {
                try
                {
                    // Payments of any other type are skipped silently and produce no voucher.
                    if (paymentTransactionTypes.Contains(paymentEntry.TransactionType))
                        vouchers.Add(ToVoucher(paymentEntry, root));
                }
                catch (Exception err)
                {
                    // The first payment that fails aborts the whole read, with the original error
                    // kept as the inner exception. Vouchers built before it are not returned.
                    throw new Exception($"Failed to get voucher for {paymentEntry}", err);
                }
            }

            return vouchers;
        }

        private IVoucher ToVoucher(SveaXmlPayment payment, SveaXmlPaymentRoot root)
        {
            // A paid amount of 150.00 becomes -150.00 on the voucher. The date text must be
            // exactly eight digits in year, month, day order. A null PaymentInfo throws here, and
            // the loop in Read wraps that error.
            var voucher = new Voucher
            {
                VoucherType = VoucherType.IncomingPayment,
                Debtor = new Debtor {Number = payment.CustomerNumber},
                InvoiceNumber = payment.InvoiceNumber,
                Date = payment.Date.ParseDateExact("yyyyMMdd"),
                NumberFormatted = root.PaymentInfo.CreatedDate,
                Amount = -payment.Amount,
                Properties = new Dictionary<string, string>
                {
                    {"SveaPayment.TransactionType", payment.TransactionType.ToInvariantCultureString()},
                    {"SveaPayment.AmountType", payment.AmountType},
                    {"SveaPayment.PaymentStatus", payment.PaymentStatus},
                    {"SveaPayment.CreditorNumber", root.Creditor.CreditorNumber}
                }
            };

            // Nine values are joined by "|" in this fixed order. Changing the order, the set of
            // values or the formatting of any value changes every hash derived below. Two payments
            // that agree on all nine values get the same identifier.
            var identifier = new[]
            {
                voucher.NumberFormatted,
                voucher.InvoiceNumber,
                voucher.Date.ToShortDateString(CultureInfo.InvariantCulture),
                voucher.Debtor.Number,
                voucher.Amount.ToInvariantCultureString(),
                payment.TransactionType.ToInvariantCultureString(),
                payment.AmountType,
                payment.PaymentStatus,
                root.Creditor.CreditorNumber
            }.Implode("|");

            voucher.AddToProperties("SveaPayment.Identifier", identifier);

            // Hashing the identifier makes the reference repeatable, so reading the same file
            // again gives each payment the same reference.
            voucher.SynchronizationReference = "melvilio-Svea-" + identifier.HashSha256();

            // This runs last so the generator receives the voucher with its amount, debtor, date
            // and all properties already set.
            voucher.LedgerTransactions = _paymentLedgerTransactionsGenerator.Generate(voucher, PaymentAccountNumber).AsLedgerTransactions();

            return voucher;
        }
    }
}
