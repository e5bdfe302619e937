/*
 * Turns each row of a semicolon-separated file into ledger transactions, one per mapping line in
 * ColumnAccountMapping whose computed amount is not zero. Read(Stream) decodes the whole stream,
 * drops blank lines, wraps the rest as CsvLine objects and skips header rows. It then passes them
 * to the protected Read, which parses the mapping once and applies every mapping line to every
 * row. A positive amount debits the mapping's debit account, and a negative one credits its credit
 * account. The column properties choose where text, dates and codes come from. The collected
 * transactions are returned through ToVouchers.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class MultipleAccountColumnsCsvLedgerTransactionFileReader : CsvLedgerTransactionsFileReaderBase
    {
        /// <summary>
        /// Decodes the entire input stream in Read(Stream).
        /// </summary>
        private readonly System.Text.Encoding _encoding;

        public MultipleAccountColumnsCsvLedgerTransactionFileReader(System.Text.Encoding encoding)
        {
            _encoding = encoding;
        }

        [Description(
            @"Format: ColumnIndex(Amount);DebitAccount;CreditAccount (lines will be ignored if they begin with #)

For multiple columns per account (with math operations +/-):
ColumIndex1+ColumIndex2-ColumIndex3;DebitAccount;CreditAccount"
            )]
        [TextArea]
        public string? ColumnAccountMapping { get; set; }

        public int? DescriptionColumn { get; set; }
        public int? AdditionalDescriptionColumn { get; set; }

        public int? CurrencyColumn { get; set; }

        public int? DateColumn { get; set; }

        public int? DateDueColumn { get; set; }

        public int? TaxCodeColumn { get; set; }

        public int? VoucherTypeCodeColumn { get; set; }

        public int? ProjectCodeColumn { get; set; }

        public int? DepartmentCodeColumn { get; set; }

        public int? VoucherNumberColumn { get; set; }

        public int? InvoiceNumberColumn { get; set; }

        [Description(
@"Template for ""LedgerTransaction.Text"". If nothing is specified, the raw value will be used.
Macros: 
{br} Line break
{Text} The text in ""DescriptionColumn""
")]
        public string? DescriptionTemplate { get; set; }

        [Description(
@"Template for text that will be appended to ""LedgerTransaction.Text"". If nothing is specified, the raw value will be used (prefixed by a new line).
Macros: 
{br} Line break
{Text} The text in ""AdditionalDescriptionColumn""
")]
        public string? AdditionalDescriptionTemplate { get; set; }

        /// <summary>
        /// When set, each nonzero computed amount is divided by 100. For example, 12345 becomes
        /// 123.45.
        /// </summary>
        public bool AmountInCents { get; set; }

        public override System.Collections.Generic.IEnumerable<IVoucher> Read(System.IO.Stream stream)
        {
            // Blank lines are removed before the index is taken, so CsvLine numbers count only
            // non-blank lines.
            var csvLines = new System.IO.StreamReader(stream, _encoding).ReadToEnd()
                .Split('\n')
                .Select(l => l.Trim('\r')).WhereNotNullOrWhiteSpace()
                .Select((l, i) => new CsvLine(i + 1, FixEmptyFirstColums(l), ";", ';', "\""));

            // StartRowIndex, when set, decides how many rows are skipped. Otherwise one header row
            // is skipped unless HasNoHeaders is set.
            return Read(csvLines.Skip(StartRowIndex ?? (HasNoHeaders ? 0 : 1)));
        }

        protected System.Collections.Generic.IEnumerable<IVoucher> Read([NotNull] System.Collections.Generic.IEnumerable<CsvLine> csvLines)
        {
            if (csvLines == null)
            {
                throw new System.ArgumentNullException(nameof(csvLines));
            }

            var lines = csvLines.ToList();

            if (ColumnAccountMapping.IsNullOrWhiteSpace())
            {
                throw new System.NotSupportedException($"ColumnAccountMapping cannot be null or empty. It has to contain at least one line.");
            }

            // Mapping lines that are blank or start with # are ignored. Every other line needs
            // exactly three semicolon groups: "3;1920;3000" maps column 3 alone, and
            // "3+4-5;1920;3000" combines several columns.
            var columnIndexToDebitCreditMap = ColumnAccountMapping.Split('\n')
                .Select(l => l?.Trim()).WhereNotNullOrWhiteSpace()
                .Where(l => !l.StartsWith("#"))
                .Select(l =>
                {
                    if (!l.Contains(";"))
                    {
                        throw new System.NotSupportedException($"Lines must have ; as separators. Got: {l}");
                    }
                    var split = l.Split(';');
                    if (split.Length != 3)
                    {
                        throw new System.NotSupportedException($"Line {l} did not contain three groups when split by semicolon. It had: {split.Length}");
                    }
                    // Any + or - in the first group marks it as multi-column, so "-3" also takes
                    // the expression path.
                    var isMultiColumn = split[0].Contains("-") || split[0].Contains("+");
                    return new
                    {
                        ColumnIndex = !isMultiColumn ? split[0].ToInt32() : default(int?),
                        MultipleColumnsAndOperators = isMultiColumn ? split[0] : null,
                        DebitAccount = split[1],
                        CreditAccount = split[2]
                    };
                }).ToReadOnlyCollection();

            var transactions = new System.Collections.Generic.List<LedgerTransaction>();

            foreach (var l in lines)
            {
                try
                {
                    foreach (var accountMap in columnIndexToDebitCreditMap)
                    {
                        decimal value = 0;
                        if (!accountMap.ColumnIndex.HasValue)
                        {
                            if (accountMap.MultipleColumnsAndOperators.IsNullOrWhiteSpace())
                            {
                                throw new System.Exception($"Did not expect empty {nameof(accountMap.MultipleColumnsAndOperators)} when {nameof(accountMap.ColumnIndex)} was null.");
                            }
                            // The lookbehind split keeps each operator on the piece before it, so
                            // "3+4-5" becomes "3+", "4-" and "5". Each piece is then split into
                            // its digits and its other characters, giving the queue 3, +, 4, -, 5
                            // once empty strings are dropped.
                            var columnQueue = System.Text.RegularExpressions.Regex.Split(accountMap.MultipleColumnsAndOperators, @"(?<=[-+])")
                                .SelectMany(str => new []{ str.Where(c => c.IsNumber()).Implode() , str.Where(c => !c.IsNumber()).Implode() })
                                .WhereNotNullOrWhiteSpace()
                                .ToQueue();
                            // The operator starts as +, so the first column is added, and each
                            // operator applies to the number after it. With column 3 = 100, column
                            // 4 = 30 and column 5 = 20, the result is 100 + 30 - 20 = 110.
                            var mathOperator = "+";
                            do
                            {
                                var item = columnQueue.Dequeue();
                                if (item.IsNumber())
                                {
                                    var index = item.ToInt32();
                                    // A null parse result counts as 0, so the term does not change
                                    // the sum.
                                    var v = ToDecimalNullable(l.GetValue(index)).GetValueOrDefault();
                                    if (mathOperator == "-") value -= v;
                                    else if (mathOperator == "+") value += v;
                                    else throw new System.NotSupportedException($"Unsupported math operation {mathOperator} was found in mapping: {accountMap.MultipleColumnsAndOperators}");
                                }
                                else if (item == "+" || item == "-")
                                {
                                    mathOperator = item;
                                }
                            } while (columnQueue.Any());
                        }
                        else
                        {
                            // For a single column, a null result from the lookup or parse becomes
                            // 0.
                            value = ToDecimalNullable(l.TryGet(accountMap.ColumnIndex.Value).IfNotNullOrZero()).GetValueOrDefault();
                        }
                        // A zero amount produces no transaction, so a row can yield none at all.
                        if (value == 0)
                        {
                            continue;
                        }
                        if (AmountInCents)
                        {
                            value = value / 100m;
                        }
                        // The sign picks the account, and the stored Debit and Credit values are
                        // never negative. For example, -250 goes to the credit account with Credit
                        // 250 and Debit 0.
                        var account = value < 0 ? accountMap.CreditAccount : accountMap.DebitAccount;
                        var credit = value < 0 ? System.Math.Abs(value) : 0;
                        var debit = value > 0 ? value : 0;
                        // Every transaction gets VoucherType Purchase and LedgerType Fi. The
                        // additional description template defaults to "{br}{Text}", so by default
                        // the additional text follows the description on a new line.
                        transactions.Add(new LedgerTransaction
                        {
                            AccountNumber = account,
                            VoucherType = VoucherType.Purchase,
                            Text = ProcessMacro(l.TryGet(DescriptionColumn), DescriptionTemplate) + ProcessMacro(l.TryGet(AdditionalDescriptionColumn), AdditionalDescriptionTemplate.GetValueOrDefault("{br}{Text}")),
                            Credit = credit,
                            Debit = debit,
                            LedgerType = LedgerType.Fi,
                            VoucherNumber = l.TryGet(VoucherNumberColumn),
                            InvoiceNumber = l.TryGet(InvoiceNumberColumn),
                            VoucherTypeCode = l.TryGet(VoucherTypeCodeColumn),
                            Date = l.TryGet(DateColumn).ParseDate(dateFormat: DateFormat),
                            DateDue = l.TryGet(DateDueColumn).ParseDateNullable(dateFormat: DateFormat),
                            TaxCode = l.TryGet(TaxCodeColumn),
                            ProjectCode = l.TryGet(ProjectCodeColumn),
                            DepartmentCode = l.TryGet(DepartmentCodeColumn),
                            Currency = l.TryGet(CurrencyColumn)
                        });
                    }
                }
                catch(System.Exception e)
                {
                    // Any failure in a row is rethrown with that row's number and text, and the
                    // original exception is kept as the inner one.
                    throw new System.Exception($"Failed to read at line {l.LineNumber}{System.Environment.NewLine}{l}", e);
                }
            }

            return ToVouchers(transactions);
        }

        /// <summary>
        /// An empty or whitespace template returns the text unchanged. Otherwise only the listed
        /// spellings of the Text macro are replaced with the text, and the listed spellings of the
        /// br macro with "\n".
        /// </summary>
        protected string? ProcessMacro(string? text, string template)
        {
            if (template.IsNullOrWhiteSpace())
            {
                return text;
            }

            return template
                .Replace(new string[] {@"{{TEXT}}", @"{{Text}}", @"{{text}}", @"{Text}"}, text)
                .Replace(new string[] {@"{{BR}}", @"{{Br}}", @"{{br}}", "{br}"}, "\n");
        }
    }
}
