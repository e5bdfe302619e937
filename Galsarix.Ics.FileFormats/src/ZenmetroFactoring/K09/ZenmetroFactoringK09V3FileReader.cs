/*
 * Reads a K09 balance file and yields one customer voucher per line, carrying the debtor's name,
 * address and last paid amount. Voucher numbers come from a per-date counter that lives on the
 * reader instance, so numbering continues across Read calls on the same object.
 */
using Galsarix.Ics.FileFormats.ZenmetroFactoring.K09;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K09
{
    [DisplayName("ZENMETRO Factoring K09 v3 Saldoinformasjon")]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    [Obsolete("Not sure how we should use this")]
    public class ZenmetroFactoringK09V3FileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Treats any date in year 2000 or earlier as missing. A null input also returns null,
        /// because the lifted comparison is false and the null passes through unchanged.
        /// </summary>
        public DateTime? IfValidDate(DateTime? inputDate)
        {
            if (inputDate?.Year <= 2000)
                return null;

            return inputDate;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts, not even the null check.
        /// The stream stays open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<IVoucher> Read([NotNull]Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                var records = reader
                    .ReadToEnd()
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select((line, i) => new ZenmetroFactoringK09V3Record(line, lineNumber: i + 1))
                    .ToReadOnlyList();

                if (records.IsNullOrEmpty())
                    throw new NotSupportedException("No entries was found");

                foreach (ZenmetroFactoringK09V3Record entry in records)
                {
                    // Uses the last invoice date first, then the last payment date, then today.
                    var voucherDate = IfValidDate(entry.SisteFakturadato) ?? IfValidDate(entry.SisteBetalingsdato) ?? DateTime.Today;

                    // The number is yyMMdd followed by a per-date counter padded to five digits.
                    // The first voucher on a date gets suffix 00001 and the next one 00002.
                    if (!_dateNumbers.ContainsKey(voucherDate))
                        _dateNumbers.Add(voucherDate, 1);

                    // The amount is the last paid amount negated, so 150.00 becomes -150.00, or
                    // zero when it is missing. The raw payment date, without the IfValidDate
                    // filter, is stored as the PaymentDate property.
                    yield return new Voucher
                    {
                        VoucherType = Library.VoucherType.Customer,
                        NumberFormatted = voucherDate.ToInvariantCultureString("yyMMdd") + _dateNumbers[voucherDate]++.ToString("00000"),
                        Debtor = new Debtor
                        {
                            Name = entry.Navn,
                            Number = entry.KundensDebitornr,
                            Address = new Address
                            {
                                ZipCode = entry.PostNummer,
                                City = entry.PostSted,
                                CountryCode = entry.Land
                            },
                            OrganisationNumber = entry.Enhetsnr.IfNotNullOrWhiteSpace()
                        },
                        Date = voucherDate,
                        DateDue = IfValidDate(entry.GyldigTilDato),
                        Amount = -(entry.SistebetalteBeløp ?? 0m),
                        Currency = entry.Valuta
                    }.AddToProperties("PaymentDate", entry.SisteBetalingsdato);
                }
            }
        }

        /// <summary>
        /// Shared by every Read on this instance. Entries are only added or incremented, so numbers
        /// do not restart while the reader exists.
        /// </summary>
        private readonly Dictionary<DateTime, long> _dateNumbers = new Dictionary<DateTime, long>();
    }
}
