/*
 * Parses a BgMax fixed-length payment file into a tree and flattens that tree into creditor
 * payments. The tree holds a start record, payment sequences, payment and deduction records with
 * their attached name, address, information and extra reference records, and an end record.
 * Read(Stream) decodes the stream as Windows-1252, splits it into lines and builds the tree with
 * the private line reader. It can then check the tree against the end record's counts, and yields
 * payments built by GetCreditorPayment. Each yielded payment carries the raw record data, a
 * SHA-256 hash of the file text and a JSON copy of itself in its Properties. The invoice reader
 * interface returns the same sequence.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.BgMax
{
    /// <summary>
    /// Reader for BgMax files exposed through three reader interfaces; it keeps no state between
    /// calls except the Validate switch.
    /// </summary>
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class BgMaxPaymentFileReader : IPaymentFileReader, IInvoiceFileReader, ICreditorPaymentFileReader
    {
        /// <summary>
        /// Null is treated the same as true by Read, so validation runs unless this is set to
        /// false.
        /// </summary>
        public bool? Validate { get; set; }

        /// <summary>
        /// This is an iterator, so nothing is read from the stream, parsed or validated until the
        /// caller starts enumerating, and parse or validation exceptions surface at that point.
        /// </summary>
        public IEnumerable<ICreditorPayment> Read(Stream stream)
        {
            string text;
            // The whole stream is read into memory because the text is needed twice, once to split
            // into lines and once for the file hash.
            using (var reader = new StreamReader(stream, Encoding.GetEncoding("Windows-1252")))
            {
                text = reader.ReadToEnd();
            }

            // Splitting on '\n' and trimming a trailing '\r' accepts both LF and CRLF line
            // endings.
            var file = Read(text.Split('\n').Select(f => f.TrimEnd('\r')));
            // The hash covers the full decoded text, so re-reading the same file gives the same
            // hash and therefore the same SynchronizationReference values.
            string fileHash = text.HashSha256();
            if (Validate ?? true)
            {
                ValidateFile(file);
            }

            // Running counter shared by every payment yielded from this file, including extra
            // reference payments. It is passed as GetCreditorPayment's lineNumber and becomes the
            // "-p" suffix of SynchronizationReference, so it must start above zero.
            int fileSequenceNumber = 1;

            // Pairs each sequence with its 1-based position, which GetCreditorPayment stores as
            // BgMaxFileSequenceNumber.
            var paymentSequences = file.PaymentSequences
                .Select((p, i) => new { PaymentSequence = p, Number = i + 1 });
            foreach (var item in paymentSequences)
            {
                var paymentSequence = item.PaymentSequence;
                foreach (var payment in paymentSequence.PaymentRecords)
                {
                    // The debtor is built from the optional name, address and organisation number
                    // records; any that are missing leave their fields null.
                    var debtor = new Debtor
                    {
                        Name = payment.NameRecord?.PayerName,
                        Address = new Address
                        {
                            Address1 = payment.Address1Record?.PayerAddress,
                            ZipCode = payment.Address1Record?.PayerPostalCode,
                            City = payment.Address2Record?.PayerCity,
                            Country = payment.Address2Record?.PayerCountry,
                            CountryCode = payment.Address2Record?.PayerCountryCode
                        },
                        OrganisationNumber = payment.OrganisationNumberRecord?.OrganisationNumber
                    };
                    // When the name record has an extra name field, the address lines shift down.
                    // For example, address "Storgatan 1" and extra name "c/o Berg" end up as
                    // Address1 "c/o Berg" and Address2 "Storgatan 1".
                    if (!string.IsNullOrEmpty(payment.NameRecord?.ExtraNameField))
                    {
                        debtor.Address.Address2 = debtor.Address.Address1;
                        debtor.Address.Address1 = payment.NameRecord.ExtraNameField;
                    }
                    // The counter is incremented after each use, so the first payment of the file
                    // gets 1, its extra reference payments get 2, 3 and so on.
                    var creditorPayment = GetCreditorPayment(file, paymentSequence, payment, debtor, fileHash, item.Number, fileSequenceNumber++);
                    var extraCreditorPayments = new List<CreditorPayment>();
                    // Each extra reference record becomes its own payment with the same debtor and
                    // sequence data.
                    foreach (var extraReferenceNumberRecord in payment.ExtraReferenceNumberRecords)
                    {
                        var extraCreditorPayment = GetCreditorPayment(file, paymentSequence, extraReferenceNumberRecord, debtor, fileHash, item.Number, fileSequenceNumber++);
                        extraCreditorPayment.Debtor = debtor;
                        // Its amount is taken out of the main payment so the total stays the same.
                        // For example, a 1000 payment with one extra reference of 300 yields 700
                        // and 300.
                        creditorPayment.Amount -= extraCreditorPayment.Amount;
                        extraCreditorPayments.Add(extraCreditorPayment);
                    }
                    // If the main payment has no Kid and its only extra reference has a Kid and a
                    // zero amount, that Kid moves to the main payment and the extra payment is
                    // dropped. Its counter value has already been consumed, so later suffixes skip
                    // one number.
                    if (creditorPayment.Kid.IsNullOrEmpty() && extraCreditorPayments.Count == 1 && extraCreditorPayments.Single().Kid.IsNotNullOrEmpty() && extraCreditorPayments.Single().Amount == 0)
                    {
                        creditorPayment.Kid = extraCreditorPayments.Single().Kid;
                        extraCreditorPayments.Clear();
                    }
                    // The main payment is yielded before its extra reference payments, keeping
                    // file order.
                    yield return SerializeCreditorPaymentJson(creditorPayment);
                    foreach (var extraCreditorPayment in extraCreditorPayments)
                    {
                        yield return SerializeCreditorPaymentJson(extraCreditorPayment);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the parsed tree with the totals in the end record and throws on the first
        /// mismatch; it needs both the start and the end record.
        /// </summary>
        private void ValidateFile(BgMaxFile bgMaxFile)
        {
            if (bgMaxFile == null)
            {
                throw new ArgumentNullException(nameof(bgMaxFile));
            }
            if (bgMaxFile.StartRecord == null)
            {
                throw new Exception("The file does not have a start record");
            }
            if (bgMaxFile.EndRecord == null)
            {
                throw new Exception("The file does not have an end record");
            }

            // Credit records are excluded from this count, while the error message lists every
            // payment record's payer bankgiro number and amount, credit or not.
            var paymentRecordCount = bgMaxFile.PaymentSequences.Sum(s => s.PaymentRecords.Count(r => !r.IsCreditRecord));
            if (paymentRecordCount != bgMaxFile.EndRecord.NumberOfPaymentRecords)
            {
                throw new Exception("Expected " + bgMaxFile.EndRecord.NumberOfPaymentRecords + " payment records, found " + paymentRecordCount + Environment.NewLine + string.Join(Environment.NewLine, bgMaxFile.PaymentSequences.SelectMany(s => s.PaymentRecords.Select(r => r.PayerBankgiroNumber + " " + r.Amount.ToAmountString()))));
            }
            // Only records parsed from code 21 are BgMaxDeductionRecord, so this counts
            // deductions.
            var deductionCount = bgMaxFile.PaymentSequences.Sum(s => s.PaymentRecords.OfType<BgMaxDeductionRecord>().Count());
            if (deductionCount != bgMaxFile.EndRecord.NumberOfDeductionRecords)
            {
                throw new Exception("Expected " + bgMaxFile.EndRecord.NumberOfDeductionRecords + " deduction records, found " + deductionCount);
            }
            // Extra reference records are counted across every payment record of every sequence.
            var extraReferenceNumberCount = bgMaxFile.PaymentSequences.Sum(s => s.PaymentRecords.Sum(p => p.ExtraReferenceNumberRecords.Count));
            if (extraReferenceNumberCount != bgMaxFile.EndRecord.NumberOfExtraReferenceRecords)
            {
                throw new Exception("Expected " + bgMaxFile.EndRecord.NumberOfExtraReferenceRecords + " extra reference records, found " + extraReferenceNumberCount);
            }
            // One deposit is expected per completed sequence, since a sequence only enters the
            // file when its code 15 record is read.
            int depositCount = bgMaxFile.PaymentSequences.Count;
            if (depositCount != bgMaxFile.EndRecord.NumberOfDepositRecords)
            {
                throw new Exception("Expected " + bgMaxFile.EndRecord.NumberOfDepositRecords + " deposit records, found " + depositCount);
            }
        }

        /// <summary>
        /// Builds one CreditorPayment from a payment, deduction or extra reference record plus the
        /// file, sequence and debtor it belongs to. The fileSequenceNumber argument only feeds the
        /// BgMaxFileSequenceNumber property; lineNumber is the caller's running counter and only
        /// feeds SynchronizationReference.
        /// </summary>
        private CreditorPayment GetCreditorPayment(BgMaxFile file, BgMaxPaymentSequence paymentSequence, BgMaxPaymentRecordBase payment, Debtor debtor, string fileHash, int fileSequenceNumber, int lineNumber)
        {
            // A hash is required because SynchronizationReference is built from it.
            if (string.IsNullOrEmpty(fileHash))
            {
                throw new Exception("fileHash must be specified");
            }
            // Zero or negative counters are rejected so every reference gets a positive "-p"
            // suffix.
            if (lineNumber <= 0)
            {
                throw new Exception("lineNumber must be specified");
            }

            // Every key is distinct, so the initializer cannot hit a duplicate key. Numbers are
            // formatted with the invariant culture so the stored text does not depend on the
            // machine's culture, and the attached records are stored as JSON of their raw Record
            // values, with "null" when a record is absent.
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "BgMaxFileSequenceNumber", fileSequenceNumber.ToString(CultureInfo.InvariantCulture) },
                { "BgMaxFileLineNumber", payment.LineNumber.ToString(CultureInfo.InvariantCulture) },
                { "BgMaxFileCreatedTimestamp", file.StartRecord.CreatedTimestamp },
                { "BgMaxPayeeBankgiroNumber", paymentSequence.OpeningRecord.PayeeBankgiroNumber },
                { "BgMaxPayeePlusgiroNumber", paymentSequence.OpeningRecord.PayeePlusgiroNumber },
                { "BgMaxPayeeBankClearingNumber", paymentSequence.EndRecord.PayeeBankClearingNumber },
                { "BgMaxPayeeBankAccountNumber", paymentSequence.EndRecord.PayeeBankAccountNumber },
                { "BgMaxPayeeBankAccountWithClearingNumber", paymentSequence.EndRecord.PayeeBankAccountWithClearingNumber },
                { "BgMaxPayerBankgiroNumber", payment.PayerBankgiroNumber },
                { "BgMaxReferenceCode", payment.ReferenceCodeValue },
                { "BgMaxReferenceCodeType", payment.ReferenceCodeType },
                { "BgMaxPaymentChannelCode", payment.PaymentChannelCode },
                { "BgMaxPaymentSerialNumber", payment.BankgirotSerialNumber },
                { "BgMaxDepositSerialNumber", paymentSequence.EndRecord.DepositSerialNumber },
                { "BgMaxDepositType", paymentSequence.EndRecord.DepositType },
                { "BgMaxDepositAmount", paymentSequence.EndRecord.DepositAmount.ToString(CultureInfo.InvariantCulture) },
                { "BgMaxDepositCurrency", paymentSequence.EndRecord.Currency },
                { "BgMaxPaymentTypeName", payment.GetType().Name },
                { "BgMaxPaymentTransactionCode", payment.TransactionCode },
                { "BgMaxPaymentImageMarking", payment.ImageMarking },
                { "BgMaxPaymentAmount", payment.Amount.ToString(CultureInfo.InvariantCulture) },
                { "BgMaxPaymentInformationRecordsJson", JsonConvert.SerializeObject(payment.PaymentInformationRecords.Select(r => r.Record)) },
                { "BgMaxExtraReferenceNumberRecordsJson", JsonConvert.SerializeObject(payment.ExtraReferenceNumberRecords.Select(r => r.Record)) },
                { "BgMaxPaymentNameRecordJson", JsonConvert.SerializeObject(payment.NameRecord?.Record) },
                { "BgMaxPaymentAddress1RecordJson", JsonConvert.SerializeObject(payment.Address1Record?.Record) },
                { "BgMaxPaymentAddress2RecordJson", JsonConvert.SerializeObject(payment.Address2Record?.Record) },
                { "BgMaxPaymentOrganisationNumberRecordJson", JsonConvert.SerializeObject(payment.OrganisationNumberRecord?.Record) },
                { "SourceFileHash", fileHash }
            };

            // Only deduction records get a deduction code entry, set through the indexer after the
            // initializer.
            if (payment is BgMaxDeductionRecord deductionRecord)
            {
                properties["BgMaxDeductionCode"] = deductionRecord.DeductionCode;
            }

            // CreditorBankAccountNumber chains GetValueOrDefault from the payee bankgiro number
            // through the plusgiro number to the deposit account number. Text joins the payment
            // reference and each information record text with newlines and skips null or empty
            // parts, so reference "ABC" with texts "X" and "" gives "ABC" and "X" on two lines.
            return new CreditorPayment
            {
                Debtor = debtor,
                Amount = payment.Amount,
                NumberFormatted = payment.BankgirotSerialNumber,
                Date = paymentSequence.EndRecord.PaymentDate,
                CreditorBankAccountNumber = paymentSequence.OpeningRecord.PayeeBankgiroNumber.GetValueOrDefault(paymentSequence.OpeningRecord.PayeePlusgiroNumber).GetValueOrDefault(paymentSequence.EndRecord.PayeeBankAccountNumber),
                Currency = paymentSequence.OpeningRecord.Currency,
                BankAccountNumber = payment.PayerBankgiroNumber,
                DebtorReference = payment.PaymentReference,
                Kid = payment.OcrNumber,
                Properties = properties,
                Text = string.Join(Environment.NewLine, new[] { payment.PaymentReference }.Concat(payment.PaymentInformationRecords.Select(i => i.Text)).Where(t => !string.IsNullOrEmpty(t))),
                SynchronizationReference = "melvilio-BGMAX-" + fileHash + "-p" + lineNumber
            };
        }

        /// <summary>
        /// The JSON is taken before it is added, so the stored snapshot does not contain the
        /// CreditorPaymentJson entry itself.
        /// </summary>
        private static CreditorPayment SerializeCreditorPaymentJson(CreditorPayment creditorPayment)
        {
            string creditorPaymentJson = JsonConvert.SerializeObject(creditorPayment);
            creditorPayment.AddToProperties("CreditorPaymentJson", creditorPaymentJson);

            return creditorPayment;
        }

        /// <summary>
        /// The invoice interface returns the same lazy sequence as the creditor payment reader.
        /// </summary>
        IEnumerable<IVoucher> IInvoiceFileReader.Read(Stream stream) => Read(stream);

        /// <summary>
        /// Builds the file tree line by line as a state machine. The open sequence and the pending
        /// payment are tracked separately, and a payment is only attached to its sequence when the
        /// next payment, deduction or sequence end record arrives.
        /// </summary>
        private static BgMaxFile Read(IEnumerable<string> lines)
        {
            BgMaxFile bgMaxFile = null;
            BgMaxPaymentSequence currentPaymentSequence = null;
            BgMaxPaymentRecordBase currentPayment = null;
            // Lines are numbered before the filter, so reported numbers match the position in the
            // split text even when lines are skipped.
            var numberedLines = from line in lines.Select((l, i) => new Line(i + 1, l))
                                where !line.IsNullOrEmpty()
                                select line;
            foreach (var line in numberedLines)
            {
                var lineNumber = line.Number;
                try
                {
                    var lineText = line.Text;
                    // Padding first keeps a one-character line from throwing; its code then ends
                    // in a space and falls through to the default case.
                    var transactionCode = lineText.PadRight(2).Substring(0, 2);
                    switch (transactionCode)
                    {
                        // Only one start record is accepted, and it must come before any sequence
                        // end or end record that needs the file.
                        case "01":
                            {
                                if (bgMaxFile != null)
                                {
                                    throw new Exception("Unexpected start record after beginning of file");
                                }
                                bgMaxFile = new BgMaxFile(new BgMaxStartRecord(lineText, lineNumber), null);
                                break;
                            }

                        // A new sequence may only open after the previous one was closed by a code
                        // 15 record.
                        case "05":
                            {
                                if (currentPaymentSequence != null)
                                {
                                    throw new Exception("Unexpected opening record before the current sequence has ended");
                                }
                                currentPaymentSequence = new BgMaxPaymentSequence(new BgMaxSequenceOpeningRecord(lineText, lineNumber), null);
                                break;
                            }

                        // Reading a new payment flushes the pending one into the current sequence
                        // before replacing it.
                        case "20":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected payment record when there is no current sequence");
                                }
                                // The pending payment is null for the first payment of a sequence,
                                // because code 15 clears it.
                                if (currentPayment != null)
                                {
                                    currentPaymentSequence.PaymentRecords.Add(currentPayment);
                                }
                                currentPayment = new BgMaxPaymentRecord(lineText, lineNumber);
                                break;
                            }

                        case "21":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected deduction record when there is no current sequence");
                                }
                                if (currentPayment != null)
                                {
                                    currentPaymentSequence.PaymentRecords.Add(currentPayment);
                                }
                                currentPayment = new BgMaxDeductionRecord(lineText, lineNumber);
                                break;
                            }

                        // Codes 22 and 23 are both stored as extra reference records on the
                        // pending payment.
                        case "22":
                        case "23":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected extra reference number record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected extra reference number record when there is no current payment");
                                }
                                currentPayment.ExtraReferenceNumberRecords.Add(new BgMaxExtraReferenceNumberRecord(lineText, lineNumber));
                                break;
                            }

                        case "25":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected payment information record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected payment information record when there is no current payment");
                                }
                                currentPayment.PaymentInformationRecords.Add(new BgMaxPaymentInformationRecord(lineText, lineNumber));
                                break;
                            }

                        // Codes 26 to 29 each attach one optional record to the pending payment
                        // and reject a second one of the same kind.
                        case "26":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected name record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected name record when there is no current payment");
                                }
                                if (currentPayment.NameRecord != null)
                                {
                                    throw new Exception("A name record has already been read for this payment");
                                }
                                currentPayment.NameRecord = new BgMaxNameRecord(lineText, lineNumber);
                                break;
                            }

                        case "27":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected address 1 record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected address 1 record when there is no current payment");
                                }
                                if (currentPayment.Address1Record != null)
                                {
                                    throw new Exception("A address 1 record has already been read for this payment");
                                }
                                currentPayment.Address1Record = new BgMaxAddressRecord1(lineText, lineNumber);
                                break;
                            }

                        case "28":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected address 2 record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected address 2 record when there is no current payment");
                                }
                                if (currentPayment.Address2Record != null)
                                {
                                    throw new Exception("A address 2 record has already been read for this payment");
                                }
                                currentPayment.Address2Record = new BgMaxAddressRecord2(lineText, lineNumber);
                                break;
                            }

                        case "29":
                            {
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected organisation number record when there is no current sequence");
                                }
                                if (currentPayment == null)
                                {
                                    throw new Exception("Unexpected organisation number record when there is no current payment");
                                }
                                if (currentPayment.OrganisationNumberRecord != null)
                                {
                                    throw new Exception("An organisation number record has already been read for this payment");
                                }
                                currentPayment.OrganisationNumberRecord = new BgMaxOrganisationNumberRecord(lineText, lineNumber);
                                break;
                            }

                        // Closing a sequence flushes the pending payment, stores the deposit
                        // record and adds the sequence to the file. A sequence that is still open
                        // when the lines run out is never added.
                        case "15":
                            {
                                if (bgMaxFile == null)
                                {
                                    throw new Exception("Unexpected sequence end (deposit) record when there is no current file");
                                }
                                if (currentPaymentSequence == null)
                                {
                                    throw new Exception("Unexpected sequence end (deposit) record when there is no current sequence");
                                }
                                // The pending payment is cleared so the next sequence cannot pick
                                // it up.
                                if (currentPayment != null)
                                {
                                    currentPaymentSequence.PaymentRecords.Add(currentPayment);
                                    currentPayment = null;
                                }
                                currentPaymentSequence.EndRecord = new BgMaxSequenceEndRecord(lineText, lineNumber);
                                bgMaxFile.PaymentSequences.Add(currentPaymentSequence);
                                currentPaymentSequence = null;
                                break;
                            }

                        // A later code 70 record replaces an earlier one.
                        case "70":
                            {
                                if (bgMaxFile == null)
                                {
                                    throw new Exception("Unexpected end record when there is no current file");
                                }
                                bgMaxFile.EndRecord = new BgMaxEndRecord(lineText, lineNumber);

                                break;
                            }

                        // Any other code, including those of padded short lines, fails the whole
                        // read.
                        default:
                            throw new NotImplementedException("Transaction code " + transactionCode + " is not yet implemented");
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the switch, including those thrown by the record
                    // constructors, is wrapped with the line number and text and keeps the
                    // original as the inner exception.
                    throw new Exception("Failed to read line " + lineNumber + Environment.NewLine + line.Text, ex);
                }
            }

            // A file with no code 01 line, including an empty one, is rejected here rather than
            // returning null.
            if (bgMaxFile == null)
            {
                throw new Exception("Failed to read file (no start record)");
            }

            return bgMaxFile;
        }
    }
}
