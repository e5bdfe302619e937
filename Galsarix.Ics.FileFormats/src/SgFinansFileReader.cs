/*
 * Parses SG Finans fixed-field text files into vouchers linked to their debtors.
 * Read(IEnumerable<Stream>) decodes every stream with the configured encoding. It sorts each
 * non-blank line by its leading transaction code into customer records or invoice and credit note
 * records, and any other code stops the read. It then indexes debtors by number without leading
 * zeros and maps each voucher record to a Voucher. The single-stream Read always throws, so
 * callers must go through the multiple-stream interface.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats.SgFinans;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class SgFinansFileReader : IMultipleInvoicesFileReader, IInvoiceFileReader
    {
        /// <summary>
        /// Applied to every stream passed to Read; it is never null.
        /// </summary>
        private readonly Encoding _encoding;
        
        /// <summary>
        /// Initializes a new instance of the SgFinansFileReader class. Reads using Windows-1252 encoding.
        /// </summary>
        public SgFinansFileReader() : this(Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// Initializes a new instance of the SgFinansFileReader class.
        /// </summary>
        /// <param name="encoding">Encoding used to read the file.</param>
        [InjectionConstructor]
        public SgFinansFileReader(Encoding encoding)
        {
            _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        /// <inheritdoc />
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            throw new Exception("This must be used as IMultipleInvoicesFileReader");
        }

        /// <inheritdoc />
        public IEnumerable<IVoucher> Read(IEnumerable<Stream> streams)
        {
            // Invoice and credit note records from all streams collect here in stream order and
            // then line order, and vouchers are returned in that same order.
            var lines = new List<SgFinansVoucherRecord>();
            var debtorLines = new List<SgFinansCustomerRecord>();
            foreach (var stream in streams)
            {
                using (var reader = new StreamReader(stream, _encoding))
                {
                    // Captures both lists, so records from every stream accumulate together. Line
                    // numbers restart at 1 for each stream, so an error gives a position within
                    // its own file only.
                    void AddLine(string line, int lineNumber)
                    {
                        if (line.StartsWith(SgFinansRecordBase.TransactionCodeCustomer))
                        {
                            debtorLines.Add(new SgFinansCustomerRecord(line, lineNumber));
                        }
                        else if (line.StartsWith(SgFinansRecordBase.TransactionCodeInvoice))
                        {
                            lines.Add(new SgFinansInvoiceRecord(line, lineNumber));
                        }
                        else if (line.StartsWith(SgFinansRecordBase.TransactionCodeCreditNote))
                        {
                            lines.Add(new SgFinansCreditNoteRecord(line, lineNumber));
                        }
                        else
                        {
                            // The anonymous object's ToString renders as "{ Line = ..., LineNumber
                            // = ... }" in the message.
                            throw new Exception("The following line has an unexpected record type: " + new { Line = line, LineNumber = lineNumber });
                        }
                    }

                    // Line numbers count from 1 and include blank lines, so error messages match
                    // the line position in the file. Blank lines themselves are skipped. Lines end
                    // with carriage return plus line feed or line feed alone.
                    foreach (var numberedLine in from line in reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select((l, i) => new { Line = l, LineNumber = i + 1 }) where !line.Line.IsNullOrEmpty() select line)
                    {
                        AddLine(numberedLine.Line, numberedLine.LineNumber);
                    }
                }
            }

            var debtors = new Dictionary<string, Debtor>();
            foreach (var debtorLine in debtorLines)
            {
                // The key drops leading zeros, so "000123" and "123" share one entry, and a later
                // customer line with the same key replaces an earlier one. The stored
                // Debtor.Number keeps the zeros.
                debtors[debtorLine.DebtorNumber.TrimStart('0')] = GetDebtor(debtorLine);
            }

            // Select is deferred, so GetVoucher runs only when the caller enumerates the result,
            // and mapping errors surface then rather than inside Read.
            return lines.Select(r => GetVoucher(debtors, r));
        }

        private Debtor GetDebtor(SgFinansCustomerRecord customerRecord)
        {
            // Name2 and Address are joined into Address1. The organisation number is parsed with
            // "NO" as the country when the record gives no country code.
            return new Debtor
            {
                Number = customerRecord.DebtorNumber,
                FirstName = customerRecord.FirstName,
                LastName = customerRecord.Name,
                Address = new Address
                {
                    Address1 = customerRecord.Name2.Append(customerRecord.Address, true),
                    ZipCode = customerRecord.ZipCode,
                    City = customerRecord.City,
                    Country = customerRecord.Country,
                    CountryCode = customerRecord.CountryCode,
                },
                Phone = customerRecord.Phone,
                OrganisationNumber = FileFormats.OrganisationNumber.Parse(customerRecord.CountryCode.GetValueOrDefault("NO"), customerRecord.OrganisationNumberOrBirthDate, false),
            };
        }

        private static Voucher GetVoucher(Dictionary<string, Debtor> debtors, [NotNull] SgFinansVoucherRecord voucherRecord)
        {
            if (voucherRecord == null)
            {
                throw new ArgumentNullException(nameof(voucherRecord));
            }

            try
            {
                // A blank debtor number throws here, and the catch below wraps that error with the
                // line number. The found debtor also supplies the default Text through its Name.
                var debtor = debtors.TryGet(voucherRecord.DebtorNumber.ThrowIfNullOrWhiteSpace("Debtor number was not specified"));
                // Amount takes CurrencyAmount when IfNotNullOrZero yields a value, and otherwise
                // falls back to Amount.
                return new Voucher
                {
                    Debtor = debtor,
                    Number = voucherRecord.VoucherNumber,
                    Date = voucherRecord.Date,
                    DateDue = voucherRecord.DateDue,
                    Amount = voucherRecord.CurrencyAmount.IfNotNullOrZero() ?? voucherRecord.Amount,
                    Text = voucherRecord.Text.IfNotNullOrDefault(debtor.Name),
                    SalesPerson = voucherRecord.SalesPersonNumber,
                    ProjectCode = voucherRecord.ProjectCode,
                    Currency = voucherRecord.Currency
                };
            }
            catch (Exception ex)
            {
                // Adds the source line number and the record's text to the message, and keeps the
                // original error as the inner exception.
                throw new Exception("Failed to get voucher from line " + voucherRecord.LineNumber + Environment.NewLine + voucherRecord, ex);
            }
        }
    }
}
