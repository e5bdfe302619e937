using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Predator
{
    /// <summary>
    /// Writes the payments file: one line for each payment or credit note, in numeric order of
    /// voucher number and then by date.
    /// </summary>
    public class PredatorPaymentsFileWriter : IVoucherFileWriter
    {
        private readonly IComparer<string> _comparer = new NumberSortComparer();

        public string CreditorNumber { get; set; }

        /// <summary>
        /// Default: A
        /// </summary>
        [Description("Default: A")]
        public string CreditNoteActionCode { get; set; }

        /// <summary>
        /// Default: B
        /// </summary>
        [Description("Default: B")]
        public string PaymentActionCode { get; set; }

        /// <summary>
        /// When false the currency field is left blank.
        /// </summary>
        public bool SetCurrency { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var records = new List<PredatorFileRecord>();

            foreach (var voucher in vouchers.OrderBy(v => v.NumberFormatted, _comparer).ThenBy(v=>v.Date))
            {
                // Any other voucher type stops the whole file, since records are only written
                // after the loop.
                if (voucher.VoucherType != VoucherType.Payment && voucher.VoucherType != VoucherType.Credit) throw new System.Exception("Only payments and credit notes are supported. Unexpected voucher type " + voucher.VoucherType + " for " + voucher);
                records.Add(new PredatorPaymentRecord
                {
                    // If the credit note or payment does not have the creditor number specified, we will default to the value specified at the form.
                    CreditorNumber      = voucher.Properties.TryGet("CreditorNumber").GetValueOrDefault(CreditorNumber),
                    // If the credit, use the payment number from the original voucher instead of the credit number
                    // as our customer has stated that this is how they prefer it to be.
                    InvoiceNumber       = voucher.VoucherType == VoucherType.Credit ? voucher.CreditInvoiceNumber : voucher.InvoiceNumber,
                    DebtorNumber        = voucher.Debtor?.Number,
                    DebtorPersonNumber  = voucher.Debtor?.PersonNumber,
                    Date                = voucher.Date,
                    // If it is a credit note, the amount value will be negative but needs to be positive.
                    PaidAmount          = -voucher.Amount,
                    PaidInterest        = 0,
                    PaidFee             = 0,
                    CaseNumber          = null,

                    // If this is a credit: use the Action code if it is specified and otherwise A
                    // If this is a payment: use the Action code if it is specified and otherwise B
                    Action              = voucher.VoucherType == VoucherType.Credit ? 
                        CreditNoteActionCode.GetValueOrDefault("A") : 
                        PaymentActionCode.GetValueOrDefault("B"),
                    Reference           = null,
                    Project             = voucher.ProjectCode.GetValueOrDefault(voucher.ProjectName),
                    Currency            = SetCurrency ? voucher.Currency : null
                });
            }

            // Disposing the writer also closes the caller's stream.
            using (var writer = new StreamWriter(stream, Predator.Encoding))
            {
                foreach (var record in records)
                {
                    writer.WriteLine(record);
                }
            }
        }
    }
}
