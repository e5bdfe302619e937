/*
 * Writes one semicolon-separated debtor line for each distinct debtor number found among the
 * vouchers, encoded as Windows code page 1252. Vouchers are grouped by debtor number, and the last
 * voucher in each group supplies the debtor data. Set ClientNumber before calling Write, because
 * each line's constructor rejects a blank client number.
 */
namespace Galsarix.Ics.FileFormats.SpareBank1.Factoring
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Galsarix.Ics.Library;

    using JetBrains.Annotations;

    /// <summary>
    /// Write SpareBank1 Factoring invoice file Kundefil format (Layout 1), not to be confused with Utvidet Fakturafilformat
    /// </summary>
    [PublicAPI]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    [DisplayName("SpareBank1 Factoring - Debtors")]
    [Description("SpareBank1 Factoring - Debtor file/Kundefil format (Layout 1)")]
    public class SpareBank1FactoringDebtorFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Gets/sets ClientNumber
        /// </summary>
        [PublicAPI]
        public string ClientNumber { get; set; }

        /// <summary>
        /// Write vouchers to a <paramref name="stream"/>
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="vouchers"></param>
        public void Write(Stream stream, [System.Diagnostics.CodeAnalysis.NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException(nameof(vouchers));
            }

            // Pre-incremented below, so the first line gets number 1.
            var lineNumber = 0;
            // Disposing the writer at the end of the method also closes the caller's stream.
            using var writer = new StreamWriter(stream, Encoding.GetEncoding(1252));

            // The key selector throws when a voucher has no debtor or no debtor number. GroupBy
            // reads the whole source on the first iteration, so such a voucher fails the call
            // before any line is written. Groups come out in the order in which each number first
            // appears.
            foreach (var groupByDebtor in
                vouchers.GroupBy(
                    v =>
                        v.Debtor?.Number ??
                        throw new Exception(
                            $"Debtor number was not set on {v.GetName()}")))
            {
                // Two vouchers for debtor 7 yield one line, built from the second voucher's
                // debtor. The text is cut to at most 512 characters.
                writer.WriteLine(
                    new SpareBank1FactoringDebtorCsvLine(
                            ++lineNumber,
                            groupByDebtor.Last().Debtor!,
                            this.ClientNumber)
                        .ToString()
                        .IfNoLongerThan(512));
            }
        }
    }
}
