/*
 * Reads an SIE export as text and turns each #VER entry into a voucher. The voucher takes its
 * number, date and text from the header and its ledger lines from the #TRANS lines that follow.
 * Only entries whose text starts with one of the known payment descriptions are yielded, with
 * debtor number, name and invoice number cut out of that text. The method is an iterator, so the
 * stream is read only when enumeration begins.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Sie;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    [FileFormatType(FileFormatType.Report)]
    public class SieFileReader : IPaymentFileReader, IInvoiceFileReader {
        private static readonly string[] PaymentDescriptions = new [] { "Betaling av faktura ", "Delbetaling av faktura ", "Innbetaling fra " };

        public IEnumerable<IVoucher> Read(Stream stream) {
            string all;
            using (var reader = new StreamReader(stream, SieDefinition.Encoding)) {
                all = reader.ReadToEnd();
            }
            // Each line keeps its one-based number from the file before empty lines are dropped.
            var lines = all.Split('\n').Select((l, index) => new Line(index + 1, l)).Where(l => !String.IsNullOrEmpty(l.Text)).ToArray();

            for (int i = 0; i < lines.Length; i++)
            {
                var text = lines[i].Text;
                if (!text.StartsWith("#VER ", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // Escaped quotes become doubled quotes before the line is split on whitespace with
                // '"' as the quote character. Field 1 and field 2 together form the number, field
                // 3 the yyyyMMdd date and field 4 the text.
                var header = text.Replace("\\\"", "\"\"").SplitCsv(@"\s", ' ', true, '"');

                var description = header[4];
                var payment = new Voucher
                {
                    NumberFormatted = header[1] + header[2],
                    Date = DateTime.ParseExact(header[3], "yyyyMMdd", SieDefinition.Culture),
                    Text = description,
                    VoucherType = VoucherType.Debit
                };

                var transactions = new List<LedgerTransaction>();
                // Skips the #VER line and the line after it, so the loop starts at the first line
                // expected to be #TRANS. When the loop ends, the outer i++ moves past the line
                // that stopped it.
                i += 2;
                while((text = lines[i].Text).StartsWith("#TRANS ")) {
                    var transLine = text.Replace("\\\"", "\"\"").SplitCsv(@"\s", ' ', true, '"');
                    // Positive amounts become debits and negative ones credits with the sign
                    // flipped, so -250 is a credit of 250.
                    var amount = decimal.Parse(transLine[3], SieDefinition.Culture);
                    transactions.Add(new LedgerTransaction 
                    {
                        AccountNumber = transLine[1],
                        Debit = amount < 0 ? 0 : amount,
                        Credit = amount < 0 ? -amount : 0,
                        Date = payment.Date
                    });
                    i++;
                }

                payment.LedgerTransactions = transactions.ToArray();
                // The voucher amount comes only from transactions on account "1500"; other
                // accounts are kept but not summed.
                payment.Amount = transactions.Where(t => t.AccountNumber == "1500").Sum(t => t.GetAmount());

                if (PaymentDescriptions.Any(d => payment.Text.StartsWith(d))) {
                    foreach(var pd in PaymentDescriptions) {
                        // Each known description is passed to TrimStart in turn on the header
                        // text.
                        description = description.TrimStart(pd);
                    }

                    // For a remaining text of "1001 First Last, 2040", the debtor number is "1001"
                    // and the invoice number is "2040". The name is "First Last" after spaces and
                    // commas are trimmed. A single-word text gives the same value for both numbers
                    // and an empty name.
                    var parts = description.Split(' ');
                    payment.InvoiceNumber = parts.Last();
                    payment.Debtor = new Debtor {
                        Number = parts.First(),
                        Name = string.Join(" ", parts.Skip(1).Take(parts.Length - 2)).Trim(' ' , ',')
                    };
                    
                    yield return payment;
                }
            }
        }
    }
}
