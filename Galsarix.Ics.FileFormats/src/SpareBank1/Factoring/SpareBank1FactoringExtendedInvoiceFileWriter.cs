/*
 * Writes one fixed-length "U" record per voucher, in input order, using StreamWriter's default
 * UTF-8 encoding. A voucher that the record constructor rejects stops the loop with an exception.
 * Rejected vouchers include non-invoices, a missing debtor number and a blank ClientNumber, and
 * records already written stay in the output.
 */
namespace Galsarix.Ics.FileFormats.SpareBank1.Factoring
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;

    using JetBrains.Annotations;

    /// <summary>
    /// Write SpareBank1 Factoring invoice file "Utvidet Fakturafilformat"
    /// </summary>
    [PublicAPI]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    [DisplayName("SpareBank1 Factoring Invoices")]
    [Description("SpareBank1 Factoring - Utvidet fakturafilformat (for long customer or invoice numbers over 6 characters). Also formerly called \"Glitnir\" or \"Factornor\". ")]
    public class SpareBank1FactoringExtendedInvoiceFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Gets/sets ClientNumber
        /// </summary>
        [PublicAPI, NotNull]
        public string ClientNumber { get; set; }

        /// <summary>
        /// Write vouchers to a <paramref name="stream"/>
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="vouchers"></param>
        public void Write(Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            // Disposal flushes the buffered lines and closes the caller's stream, even when a
            // record throws.
            using (var writer = new StreamWriter(stream))
            {
                foreach (var voucher in vouchers)
                {
                    // Each record is 107 characters.
                    writer.WriteLine(new SpareBank1FactoringExtendedInvoiceRecord(voucher, this.ClientNumber).ToString());
                }
            }
        }
    }
}
