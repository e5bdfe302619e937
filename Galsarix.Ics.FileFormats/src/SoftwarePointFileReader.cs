/*
 * Parses a fixed-field-length file whose record type is set by an eight-character prefix. Customer
 * records (prefixes starting 3111) build debtors, and transaction records (prefixes starting
 * 1111990) build vouchers. A record 3 completes the current voucher, links its debtor, adds two
 * balancing ledger transactions and yields it. The order of records matters: customer records 10,
 * 11 and 23 need an earlier record 1, and record 3 needs an earlier record 2 and an earlier record
 * 1 for its debtor. Any other prefix throws and ends the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats.SoftwarePoint;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
using VoucherType = Galsarix.Ics.Library.VoucherType;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class SoftwarePointFileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding;
        private readonly AddressExtractor _addressExtractor;

        public SoftwarePointFileReader(AddressExtractor addressExtractor)
            : this(Encoding.GetEncoding(1252), addressExtractor)
        {
        }

        public SoftwarePointFileReader(Encoding encoding, AddressExtractor addressExtractor)
        {
            if (addressExtractor == null)
                throw new ArgumentNullException(nameof(addressExtractor));

            this._encoding = encoding;
            this._addressExtractor = addressExtractor;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var debtors = new Dictionary<string, Debtor>();
            Debtor debtor = null;
            Voucher voucher = null;

            // The whole file is read into memory at once, and only CRLF separates records. A file
            // using bare LF would arrive as one line and be matched against the prefixes as a
            // whole.
            string text = new StreamReader(stream, this._encoding).ReadToEnd();
            // Lines are numbered from 1 before empty lines are dropped, so each Line keeps its
            // physical position. With a blank third line, the next record still carries number 4.
            IEnumerable<Line> source = text.Split("\r\n")
                .Select((line, index) => new Line(index + 1, line))
                .Where(l => !string.IsNullOrEmpty(l.Text));
            foreach (Line baseLine in source)
            {
                // Record 1 starts a new current debtor for the following 10, 11 and 23 records. The
                // lookup is keyed without leading zeros, as record 3 gives the number, and a
                // repeated number replaces the earlier debtor in it.
                if (baseLine.Text.StartsWith("31111001"))
                {
                    var customerRecord = new SoftwarePointCustomerRecord1(baseLine);
                    debtor = new Debtor
                    {
                        Number = customerRecord.Number,
                        Name = customerRecord.Name
                    };
                    debtors[debtor.Number.TrimStart('0')] = debtor;
                }
                else if (baseLine.Text.StartsWith("31111010"))
                {
                    // Records 10, 11 and 23 change whichever debtor the last record 1 created.
                    // Before any record 1 has been read, they throw.
                    if (debtor == null)
                        throw new Exception("Debtor was null when reading debtor record 10");

                    var customerRecord = new SoftwarePointCustomerRecord10(baseLine);
                    // Only Address1 is stored here. Record 11 later reads it back and joins it to
                    // Address2.
                    debtor.Address.Address1 = customerRecord.Address1;
                }
                else if (baseLine.Text.StartsWith("31111011"))
                {
                    if (debtor == null)
                        throw new Exception("Debtor was null when reading debtor record 11");

                    var customerRecord = new SoftwarePointCustomerRecord11(baseLine);
                    // Joins the stored Address1 and the record's Address2 with a newline and
                    // passes that two-line text to the extractor. The result replaces the debtor's
                    // whole Address, so Address1 is included only when record 10 came first.
                    debtor.Address = this._addressExtractor
                        .Extract($"{debtor.Address.Address1}{Environment.NewLine}{customerRecord.Address2}", false)
                        .AsAddress();
                }
                else if (baseLine.Text.StartsWith("31111023"))
                {
                    if (debtor == null)
                        throw new Exception("Debtor was null when reading debtor record 23");

                    var customerRecord = new SoftwarePointCustomerRecord23(baseLine);
                    debtor.Phone = customerRecord.Phone;
                }
                else if (baseLine.Text.StartsWith("11119901"))
                {
                    // The parsed transaction record 1 is not kept. It has no effect on the
                    // vouchers produced.
                    new SoftwarePointTransactionRecord1(baseLine);
                }
                else if (baseLine.Text.StartsWith("11119902"))
                {
                    var transactionRecord = new SoftwarePointTransactionRecord2(baseLine);
                    // Record 2 starts a new current voucher and replaces the previous one. A
                    // voucher whose record 3 never arrives is dropped without being yielded.
                    voucher = new Voucher
                    {
                        NumberFormatted = transactionRecord.VoucherNumber,
                        Date = transactionRecord.Date,
                        DateDue = transactionRecord.DueDate
                    };
                }
                else if (baseLine.Text.StartsWith("11119903"))
                {
                    if (voucher == null)
                        throw new Exception("Voucher was null when reading transaction");

                    var transactionRecord = new SoftwarePointTransactionRecord3(baseLine);

                    // The dictionary indexer throws KeyNotFoundException when no earlier record 1
                    // stored this number, with leading zeros trimmed, as a key.
                    voucher.Debtor = debtors[transactionRecord.DebtorNumber];
                    voucher.Amount = transactionRecord.Amount;
                    
                    // The sign of the amount chooses the type: -250 gives a credit note, while 0
                    // and positive amounts give an invoice.
                    voucher.VoucherType = transactionRecord.Amount < 0
                        ? VoucherType.NaturalPersonCreditNote
                        : VoucherType.NaturalPersonInvoice;

                    var debtorTransaction = new LedgerTransaction
                    {
                        VoucherNumber = voucher.NumberFormatted,
                        InvoiceNumber = voucher.NumberFormatted,
                        Debtor = voucher.Debtor,
                        AccountNumber = voucher.Debtor.Number,
                        LedgerType = LedgerType.Debtor,
                        VoucherType = voucher.VoucherType,
                        AmountClass = AmountClass.SaleGrossSentAccountingPeriod
                    };
                    // The debtor line takes the record amount and the contra line takes its
                    // negation, so 1000 becomes +1000 and -1000, which sum to zero.
                    debtorTransaction.SetAmount(transactionRecord.Amount);

                    var contraTransaction = new LedgerTransaction
                    {
                        VoucherNumber = voucher.NumberFormatted,
                        InvoiceNumber = voucher.NumberFormatted,
                        Debtor = voucher.Debtor,
                        AccountNumber = transactionRecord.ContraAccountNumber,
                        LedgerType = LedgerType.Other,
                        VoucherType = voucher.VoucherType,
                        AmountClass = AmountClass.SaleGrossSentAccountingPeriod
                    };
                    contraTransaction.SetAmount(-transactionRecord.Amount);

                    voucher.LedgerTransactions = voucher.LedgerTransactions.AddArray(debtorTransaction, contraTransaction);

                    // The voucher stays current after it is yielded. A second record 3 without a
                    // new record 2 changes the same object, adds two more ledger transactions and
                    // yields it again.
                    yield return voucher;
                }
                else
                {
                    // Throwing stops the iterator, but vouchers already yielded stay with the
                    // caller.
                    throw new Exception("Unknown record type " + baseLine);
                }
            }
        }
    }
}
