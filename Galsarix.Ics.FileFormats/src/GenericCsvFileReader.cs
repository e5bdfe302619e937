/*
 * Reads semicolon-separated invoice files into IVoucher objects, using zero-based column indexes
 * set through properties. Read first loads the whole stream, then checks that the required columns
 * are configured. It then turns each remaining line into a Voucher with a Debtor, parsing dates
 * with ParseAsDateTime and TryParseAsDateTime according to DateFormat. An optional callback set
 * through SetOnVoucheReadFunc may replace or drop each voucher before it is collected. Errors are
 * rethrown wrapped twice, first with the line number and then with the stream. The multi-stream
 * Read either reads only the last stream or concatenates the results of every stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// A highly customizable <see cref="CsvFile" />-reader that can be set to read almost any CSV invoice file
    /// </summary>
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class GenericCsvFileReader : IInvoiceFileReader, IMultipleInvoicesFileReader
    {
        /// <summary>
        /// Combines the address, address 2, zip, city and country cells into the debtor's address.
        /// </summary>
        private readonly AddressExtractor _addressExtractor;
        private readonly Encoding _encoding;
        /// <summary>
        /// Used for the amount and remainder cells, so decimal separators follow this format. The
        /// default constructor chain takes it from the current culture.
        /// </summary>
        private readonly NumberFormatInfo _numberFormatInfo;
        /// <summary>
        /// Optional hook applied to every voucher read. A null result drops the voucher, and a
        /// non-null result is collected in its place.
        /// </summary>
        private Func<IVoucher, CsvLine, IVoucher> _onVoucherReadFunc;

        /// <summary>
        /// Defaults the encoding to Windows-1252.
        /// </summary>
        public GenericCsvFileReader(AddressExtractor addressExtractor)
            : this(addressExtractor, Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// Unity resolves the reader through this constructor, with the number format taken from
        /// the current culture.
        /// </summary>
        [InjectionConstructor]
        public GenericCsvFileReader(AddressExtractor addressExtractor, Encoding encoding)
            : this(addressExtractor, encoding, NumberFormatInfo.CurrentInfo)
        {
        }

        public GenericCsvFileReader(AddressExtractor addressExtractor, [NotNull] Encoding encoding, [NotNull] NumberFormatInfo numberFormatInfo)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
            _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
            _numberFormatInfo = numberFormatInfo ?? throw new ArgumentNullException(nameof(numberFormatInfo));
        }

        public void SetOnVoucheReadFunc(Func<IVoucher, CsvLine, IVoucher> func)
        {
            _onVoucherReadFunc = func;
        }
        /// <summary>The row (line) to start reading from, zero-based.</summary>
        public int? StartRowIndex { get; set; }
        /// <summary>The zero-based customer number column.</summary>
        public int? CustomerNumberColumn { get; set; }
        /// <summary>The zero-based customer name column.</summary>
        public int? CustomerNameColumn { get; set; }
        /// <summary>The zero-based customer name  column (2).</summary>
        public int? CustomerNameColumn2 { get; set; }
        /// <summary>The zero-based voucher type code column.</summary>
        public int? VoucherTypeCodeColumn { get; set; }
        /// <summary>Either this or <see cref="InvoiceNumberColumn"/> must be set. The zero-based voucher number column.</summary>
        public int? VoucherNumberColumn { get; set; }
        /// <summary>Either this or <see cref="VoucherNumberColumn"/> must be set. The zero-based invoice number column.</summary>
        public int? InvoiceNumberColumn { get; set; }
        /// <summary>The zero-based invoice date column.</summary>
        public int? InvoiceDateColumn { get; set; }
        /// <summary>The zero-based due date column.</summary>
        public int? DueDateColumn { get; set; }
        /// <summary>The zero-based ISO 4217 currency code column.</summary>
        public int? CurrencyColumn { get; set; }
        /// <summary>The zero-based text column.</summary>
        public int? TextColumn { get; set; }
        /// <summary>Required. The zero-based amount column.</summary>
        public int? AmountColumn { get; set; }
        /// <summary>The zero-based remainder column.</summary>
        public int? RemainderColumn { get; set; }
        /// <summary>The zero-based KID column.</summary>
        public int? KidColumn { get; set; }
        /// <summary>The zero-based customer address column.</summary>
        public int? AddressColumn { get; set; }
        /// <summary>The zero-based customer address column (2).</summary>
        public int? Address2Column { get; set; }
        /// <summary>The zero-based customer zip code column.</summary>
        public int? ZipCodeColumn { get; set; }
        /// <summary>The zero-based customer city column.</summary>
        public int? CityColumn { get; set; }
        /// <summary>The zero-based customer country column.</summary>
        public int? CountryColumn { get; set; }
        /// <summary>The zero-based customer email column.</summary>
        public int? EmailColumn { get; set; }
        /// <summary>The zero-based customer phone column.</summary>
        public int? PhoneColumn { get; set; }
        /// <summary>The zero-based project code column.</summary>
        public int? ProjectCodeColumn { get; set; }
        /// <summary>The zero-based department column.</summary>
        public int? DepartmentColumn { get; set; }
        /// <summary>The zero-based department code column.</summary>
        public int? DepartmentCodeColumn { get; set; }
        /// <summary>The zero-based organisation number column.</summary>
        public int? OrganisationNumberColumn { get; set; }
        /// <summary>
        /// Zero-based column of the debtor's customer group.
        /// </summary>
        public int? CustomerGroupColumn { get; set; }
        /// <summary>
        /// Zero-based column of the cash-invoice flag, read as yes/no text.
        /// </summary>
        public int? CashInvoiceColumn { get; set; }
        /// <summary>The zero-based reference number column.</summary>
        public int? ReferenceNumberColumn { get; set; }
        /// <summary>The format of the date/time values, f.ex. "dd.MM.yyyy".</summary>
        public string DateFormat { get; set; }
        /// <summary>When reading several streams, only read the last one.</summary>
        public bool ReadLastFileOnly { get; set; }
        /// <summary>Allow files that don't contain a date per invoice row.</summary>
        public bool DoNotRequireDate { get; set; }
        /// <summary>Allow files that don't contain an amount per invoice row.</summary>
        public bool DoNotRequireAmount { get; set; }

        /// <summary>
        /// Returns a fully built list of vouchers, one per data line unless the callback drops
        /// some. Any failure surfaces as an exception naming the stream, with the line-number
        /// exception inside it.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            try
            {
                using (var sr = new StreamReader(stream, _encoding))
                {
                    // Lines are split on '\n' with any trailing '\r' removed, so both LF and CRLF
                    // files work. LineNumber is one-based, so error messages count lines from 1.
                    var lines = sr.ReadToEnd().Split('\n').Select((l, i) => new CsvLine(i + 1, l.TrimEnd('\r'), ";", ';', "\"")).ToList();


                    // The column checks run only after the stream has been read to the end. A
                    // missing invoice or voucher number column always fails, while date and amount
                    // can be waived by the DoNotRequire flags.
                    if (InvoiceNumberColumn.HasValue == false && VoucherNumberColumn.HasValue == false)
                    {
                        throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.InvoiceNumber));
                    }

                    if (InvoiceDateColumn.HasValue == false && !DoNotRequireDate)
                    {
                        throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Date));
                    }

                    if (AmountColumn.HasValue == false && !DoNotRequireAmount)
                    {
                        throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Amount));
                    }

                    // Accepted cash-invoice words in English, Norwegian and the current
                    // translation. Any other non-blank value fails the line.
                    var cashInvoiceTrueValues = new[] {"Yes", "Ja", "True", Translations.Yes };
                    var cashInvoiceFalseValues = new[] {"No", "Nei", "False", Translations.No };

                    var vouchers = new List<IVoucher>();

                    // A fresh GUID per Read call, plus a counter starting at 1, gives each voucher
                    // a SynchronizationReference that differs from those of earlier reads. The
                    // counter advances even for vouchers the callback later drops.
                    var fileSourceUniqueIdentifier = "iizy-CSV-" + Guid.NewGuid() + "-";
                    var voucherCounter = 1;
                    // StartRowIndex skips leading rows such as headers. Lines with a Length of 1
                    // or less, such as the empty entry after a trailing newline, are ignored.
                    foreach (var l in lines.Skip(StartRowIndex ?? 0).Where(l => l.Length > 1))
                    {
                        try
                        {
                            // Without a date column, every voucher is dated with the current local
                            // time.
                            var date = InvoiceDateColumn.HasValue ? ParseAsDateTime(l.GetValue(InvoiceDateColumn.Value)) : DateTime.Now;
                            var voucherNumber = l.TryGet(VoucherNumberColumn);
                            var invoiceNumber = l.TryGet(InvoiceNumberColumn);

                            // NumberFormatted falls back to the invoice number when the voucher
                            // number cell is empty. A missing amount becomes zero only when
                            // DoNotRequireAmount is set, otherwise the line fails. Department
                            // falls back to the department code column when no department column
                            // is set.
                            var invoice = new Voucher
                            {
                                NumberFormatted = voucherNumber.GetValueOrDefault(invoiceNumber),
                                InvoiceNumber = invoiceNumber,
                                Date = date,
                                DateDue = TryParseAsDateTime(l.GetValue(DueDateColumn)),
                                Text = l.TryGet(TextColumn),
                                Amount = l.GetValue(AmountColumn).ToDecimalNullable(_numberFormatInfo) ?? (DoNotRequireAmount ? decimal.Zero : throw new Exception("Amount must be specified on all vouchers")),
                                Remainder = l.GetValue(RemainderColumn).ToDecimalNullable(_numberFormatInfo),
                                Kid = l.TryGet(KidColumn),
                                VoucherTypeCode = l.TryGet(VoucherTypeCodeColumn),
                                DepartmentCode = l.TryGet(DepartmentCodeColumn),
                                Department = l.TryGet(DepartmentColumn.GetValueOrDefault(DepartmentCodeColumn)),
                                ProjectCode = l.TryGet(ProjectCodeColumn),
                                Currency = l.TryGet(CurrencyColumn),
                                SynchronizationReference = fileSourceUniqueIdentifier + voucherCounter++
                            }.AddToPropertiesIfNotNullOrEmpty("ReferenceNumber", l.TryGet(ReferenceNumberColumn));

                            var cashInvoiceValue = l.TryGet(CashInvoiceColumn);
                            if (cashInvoiceValue.IsNullOrWhiteSpace() == false)
                            {
                                if (cashInvoiceTrueValues.Any(v => v.EqualText(cashInvoiceValue)))
                                {
                                    invoice.CashInvoice = true;
                                }
                                else if (cashInvoiceFalseValues.Any(v => v.EqualText(cashInvoiceValue)))
                                {
                                    invoice.CashInvoice = false;
                                }
                                else
                                {
                                    throw new Exception("Unknown cash invoice value: " + cashInvoiceValue);
                                }
                            }

                            // An organisation number made only of zeros, such as "000000000", is
                            // treated as absent and stored as null.
                            var organisationNumber = l.TryGet(OrganisationNumberColumn)?.TrimStart('0').IsNullOrWhiteSpace() == true ? null : l.TryGet(OrganisationNumberColumn);

                            invoice.Debtor = new Debtor
                            {
                                Address = (_addressExtractor.GetAddress(l.GetValue(AddressColumn), l.GetValue(Address2Column), l.GetValue(ZipCodeColumn), l.GetValue(CityColumn), l.GetValue(CountryColumn))).AsAddress(),
                                Number = l.GetValue(CustomerNumberColumn),
                                Name = l.GetValue(CustomerNameColumn).Append(l.GetValue(CustomerNameColumn2), " ", true),
                                OrganisationNumber = organisationNumber,
                                Email = l.GetValue(EmailColumn),
                                Phone = l.GetValue(PhoneColumn),
                                CustomerGroup = l.TryGet(CustomerGroupColumn)
                            };

                            // With a callback, only its result is kept; without one, the voucher
                            // is added as read.
                            if (_onVoucherReadFunc != null)
                            {
                                var result = _onVoucherReadFunc(invoice, l);

                                if (result != null)
                                {
                                    vouchers.Add(result);
                                }
                            }
                            else
                            {
                                vouchers.Add(invoice);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Names the one-based line that failed, keeping the original error as
                            // the inner exception.
                            throw new Exception("Failed to read line " + l.LineNumber, ex);
                        }
                    }

                    return vouchers;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to read from " + stream, ex);
            }
        }

        /// <summary>
        /// Returns null if <paramref name="dateTimeStr"/> does not represent a valid date.
        /// </summary>
        public DateTime? TryParseAsDateTime(string dateTimeStr)
        {
            // A missing value is replaced by DateFormat with every date/time letter turned into
            // "0". For example, "dd.MM.yyyy" becomes "00.00.0000", which is not a valid date.
            var dateStr = dateTimeStr.IfNotNullOrDefault(DateFormat.Replace(new[] { "d", "M", "y", "h", "m", "s", "z", "f" }, "0"));
            // Parses with DateFormat exactly when one is set, otherwise with general parsing, and
            // yields null when parsing does not produce a date.
            return (DateFormat.IsNotNullOrEmpty() ? dateStr.TryParseDateExact(DateFormat) : dateStr.TryParseDate()).IfNotNullOrDefault(default(DateTime?));
        }

        public DateTime ParseAsDateTime(string dateTimeStr)
        {
            var defaultFormatVal = DateFormat.Replace(new[] { "d", "M", "y", "h", "m", "s", "z", "f" }, "0");
            // Rejects a value equal to the zero-filled format, so a placeholder such as
            // "00.00.0000" for "dd.MM.yyyy" fails with NotSupportedException instead of reaching
            // the parser.
            if (dateTimeStr.EqualText(defaultFormatVal)) throw new NotSupportedException(dateTimeStr + " can not be parsed as DateTime because it's invalid");

            return DateFormat.IsNotNullOrEmpty() ? dateTimeStr.ParseDateExact(DateFormat) : dateTimeStr.ParseDate();
        }

        /// <summary>
        /// With ReadLastFileOnly, an empty sequence gives an empty result. Otherwise SelectMany is
        /// deferred, so each stream is only read when the result is enumerated.
        /// </summary>
        public IEnumerable<IVoucher> Read(IEnumerable<Stream> streams)
        {
            if (ReadLastFileOnly)
            {
                var stream = streams.LastOrDefault();
                return stream == null ? Array.Empty<IVoucher>() : Read(stream);
            }

            return streams.SelectMany(Read);
        }
    }
}
