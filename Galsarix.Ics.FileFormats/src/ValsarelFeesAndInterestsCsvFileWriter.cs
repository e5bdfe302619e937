/*
 * Turns vouchers into semicolon-free CSV text lines for a Norwegian fees-and-interest import:
 * Write flattens every voucher's ledger transactions into one sequence, fills one nested line
 * object per transaction and writes its text to the stream. The nested line class maps each named
 * property onto a fixed column index of the base CsvLine and converts values to and from text with
 * the nb-NO culture. ContraAccountNumber is writer-level state set before Write; every line
 * written in that call gets the same value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class ValsarelFeesAndInterestsCsvFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// One row of 21 columns, indexes 0 to 20, each exposed as a typed property; getters parse
        /// the stored text back, so values round-trip only if they were written in these formats.
        /// </summary>
        protected internal class ValsarelFeesAndInterestsCsvLine : CsvLine
        {
            /// <summary>
            /// Fixes the decimal separator to a comma, so a debit of 1234.5 becomes "1234,50"
            /// whatever the machine's culture.
            /// </summary>
            private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

            /// <summary>
            /// Creates a new <see cref="CsvLine"/>.
            /// </summary>
            /// <param name="lineNumber">Identifies the line among other lines in the same file, from 0 and ahead.</param>
            public ValsarelFeesAndInterestsCsvLine(int lineNumber) : base(lineNumber, 21)
            {
            }

            /// <summary>
            /// The datetime format.
            /// </summary>
            /// <remarks>For Norwegian date and/or time. Just overrride with your culture's format string.</remarks>
            protected override string DateFormat => "dd.MM.yy";

            public DateTime TransactionDate
            {
                // Parsing uses the exact DateFormat pattern, so text in any other layout fails
                // here rather than being guessed.
                get { return this[0].ParseDateExact(DateFormat); }
                set { this[0] = value.ToString(DateFormat, Norwegian); }
            }

            public string VoucherNumberFormatted
            {
                get { return this[1]; }
                set { this[1] = value; }
            }

            public LedgerType LedgerType
            {
                get
                {
                    // Trimming and lowercasing let the capitalized values written by the setter,
                    // or input such as " Kunde ", parse back: " Kunde " gives Sales.
                    switch (this[2].Trim().ToLowerInvariant())
                    {
                        case "finans": return LedgerType.Ledger;
                        case "kunde": return LedgerType.Sales;
                        case "leverandør": return LedgerType.Purchases;
                        // Any other text, including an empty column, throws rather than defaulting
                        // to a ledger type.
                        default: throw new NotSupportedException("Unsuported LedgerType: " + this[2].Trim().ToLowerInvariant());
                    }
                }

                set
                {
                    // Only the three mapped ledger types can be written; any other enum value
                    // throws before the column is touched.
                    switch (value)
                    {
                        case LedgerType.Ledger:
                            this[2] = "Finans";
                            break;
                        case LedgerType.Sales:
                            this[2] = "Kunde";
                            break;
                        case LedgerType.Purchases:
                            this[2] = "Leverandør";
                            break;
                        default:
                            throw new NotSupportedException("Unsupported LedgerType: " + value.ToString());
                    }
                }
            }

            public string AccountNumber
            {
                get { return this[3]; }
                set { this[3] = value; }
            }

            public string Text
            {
                get { return this[4]; }
                set { this[4] = value; }
            }

            public decimal? Debit
            {
                get { return this[5].ToDecimalNullable(Norwegian); }
                // A null amount leaves the column null instead of writing zero, so a transaction
                // carries text in only the debit or credit column it has.
                set { this[5] = (value.HasValue ? value.Value.ToString("0.00", Norwegian) : null); }
            }

            public decimal? Credit
            {
                get { return this[6].ToDecimalNullable(Norwegian); }
                set { this[6] = (value.HasValue ? value.Value.ToString("0.00", Norwegian) : null); }
            }

            public string Currency
            {
                get { return this[7]; }
                set { this[7] = value; }
            }

            public decimal? CurrencyExchangeRate
            {
                get { return this[8].ToDecimalNullable(Norwegian); }
                // Rates keep four decimals, so 10.5 is written as "10,5000".
                set { this[8] = (value.HasValue ? value.Value.ToString("0.0000", Norwegian) : null); }
            }

            public string Department
            {
                get { return this[9]; }
                set { this[9] = value; }
            }

            public string CostCenter
            {
                get { return this[10]; }
                set { this[10] = value; }
            }

            public string Project
            {
                get { return this[11]; }
                set { this[11] = value; }
            }

            public string ContraAccountType
            {
                get { return this[12]; }
                set { this[12] = value; }
            }

            public string ContraAccountNumber
            {
                get { return this[13]; }
                set { this[13] = value; }
            }

            public string PaymentMethod
            {
                get { return this[14]; }
                set { this[14] = value; }
            }

            public string PaymentSpecification
            {
                get { return this[15]; }
                set { this[15] = value; }
            }

            public string BankTransactionType
            {
                get { return this[16]; }
                set { this[16] = value; }
            }

            public string InvoiceNumber
            {
                get { return this[17]; }
                set { this[17] = value; }
            }

            public DateTime? InvoiceDate
            {
                // Unlike TransactionDate, these date columns are optional and use a try-parse that
                // yields a nullable result.
                get { return this[18].TryParseDateExact(DateFormat, Norwegian); }
                set { this[18] = (value.HasValue ? value.Value.ToString(DateFormat, Norwegian) : null); }
            }

            public DateTime? DueDate
            {
                get { return this[19].TryParseDateExact(DateFormat, Norwegian); }
                set { this[19] = (value.HasValue ? value.Value.ToString(DateFormat, Norwegian) : null); }
            }

            public string Kid
            {
                get { return this[20]; }
                set { this[20] = value; }
            }
        }

        /// <summary>
        /// Writes the supplied vouchers to the supplied stream.
        /// </summary>
        /// <param name="stream">A stream.</param>
        /// <param name="vouchers">A collection of vouchers.</param>
        public void Write([NotNull] Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // Write vouchers and ledger transactions.
            using (var streamWriter = new StreamWriter(stream))
            {
                // Disposing this writer at the end of the using block also closes the caller's
                // stream.
                if (streamWriter == null)
                    throw new NullReferenceException(nameof(streamWriter));

                // Read once so every line of one call gets the same transaction date, the time of
                // writing, not a date taken from the transaction.
                var now = DateTime.Now;
                int lineNumber = 0;
                // Voucher boundaries are not kept in the output; lines follow voucher order, then
                // each voucher's transaction order.
                foreach (var transaction in vouchers.SelectMany(v => v.LedgerTransactions))
                {
                    // The pre-increment makes the first line number 1.
                    var line = new ValsarelFeesAndInterestsCsvLine(++lineNumber)
                    {
                        Credit = transaction.Credit,
                        Debit = transaction.Debit,
                        ContraAccountNumber = ContraAccountNumber,
                        ContraAccountType = (ContraAccountNumber.IsNotNullOrEmpty() ? "Finans" : null),
                        Currency = transaction.Currency,
                        Kid = transaction.Kid,
                        Project = transaction.ProjectCode,
                        Text = transaction.Text,
                        AccountNumber = transaction.AccountNumber,
                        LedgerType = transaction.LedgerType,
                        CostCenter = transaction.CostsBearer,
                        DueDate = transaction.DateDue,
                        InvoiceDate = transaction.Date,
                        InvoiceNumber = transaction.InvoiceNumber,
                        VoucherNumberFormatted = transaction.VoucherNumber,
                        TransactionDate = now,
                    };

                    string csvLine = line.ToString();
                    // Each line is also echoed to the console before it is written to the stream.
                    Console.WriteLine(csvLine);
                    // Blocking on the async write keeps lines in order, since each finishes before
                    // the next is built.
                    streamWriter.WriteLineAsync(csvLine).WaitForResult();
                }
            }
        }

        /// <summary>
        /// Set this before calling Write; it applies to every line that call writes.
        /// </summary>
        public string ContraAccountNumber { get; set; }
    }
}
