/*
 * Parses a fixed-width TotalIn payment file into one creditor payment per payment record. The
 * public Read decodes the stream as text and splits it into non-blank lines. The private Read
 * walks those lines as a state machine and builds a file → account/currency group → payment tree.
 * The public Read then checks the line count against the end record and flattens the tree,
 * choosing a debtor from name or sender records. GetCreditorPayment maps each payment, and
 * SerializeCreditorPaymentJson attaches the payment's own JSON before it is yielded.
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

namespace Galsarix.Ics.FileFormats.TotalIn
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class TotalInPaymentFileReader : IPaymentFileReader, IInvoiceFileReader, ICreditorPaymentFileReader
    {
        /// <summary>
        /// Lets the reader serve as an invoice file reader by returning the same creditor payments
        /// that the public Read produces.
        /// </summary>
        IEnumerable<IVoucher> IInvoiceFileReader.Read(Stream stream)
        {
            return Read(stream);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated: the stream is read,
        /// and every parse or line-count exception is thrown, on the first MoveNext rather than at
        /// the call.
        /// </summary>
        public IEnumerable<ICreditorPayment> Read(Stream stream)
        {
            string fileContents;
            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // read again after enumeration starts.
            using (var streamReader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                fileContents = streamReader.ReadToEnd();
            }

            // Splitting on "\n" and trimming a trailing '\r' handles both LF and CRLF endings;
            // blank and whitespace-only lines are dropped, so they count neither here nor in the
            // numbering of the private Read.
            var lines = fileContents.Split("\n")
                .Select(l => l.TrimEnd('\r'))
                .Where(l => string.IsNullOrWhiteSpace(l) == false)
                .ToCollection();

            var totalInFile = Read(lines);
            // The hash covers the whole decoded text, so identical files give identical hashes and
            // therefore identical synchronization references for their payments.
            var fileHash = fileContents.HashSha256();

            // The end record's declared line count must equal the number of non-blank lines; a
            // file with three blank lines and 40 record lines must declare 40.
            if (totalInFile.EndRecord.LineCount != lines.Count)
            {
                throw new Exception($"Expected {totalInFile.EndRecord.LineCount} lines, read {lines.Count}");
            }

            // Running payment ordinal across all account/currency groups, starting at 1. For
            // example, two groups with 3 and 2 payments give 1–5, and it becomes the "p" suffix of
            // each synchronization reference.
            var lineNumber = 1;
            // Number is the 1-based position of the group in the file and is passed on as the file
            // sequence number property.
            foreach (var co in totalInFile.AccountCurrencies.Select((p, i) => new { AccountCurrency = p, Number = i + 1 }))
            {
                var accountCurrency = co.AccountCurrency;
                foreach (var payment in accountCurrency.PaymentRecords)
                {
                    // If the payment's own name record is absent or has both names empty, the
                    // debtor is built from the sender name/address/zip records; otherwise it comes
                    // from the payment's name/address/zip records. The organisation number is read
                    // from the sender record in both cases.
                    var debtor = (string.IsNullOrEmpty(payment.NameRecord?.Name1) && string.IsNullOrEmpty(payment.NameRecord?.Name2))
                        ? new Debtor
                        {
                            Name = (payment.SenderNameRecord?.Name1).Append(payment.SenderNameRecord?.Name2, " ", true),
                            Address = new Address
                            {
                                Address1 = payment.SenderAddressRecord?.Address1,
                                Address2 = payment.SenderAddressRecord?.Address2,

                                ZipCode = payment.SenderZipCityCountryRecord?.ZipCode,
                                City = payment.SenderZipCityCountryRecord?.City,
                                CountryCode = payment.SenderZipCityCountryRecord?.CountryCode,
                            },
                            OrganisationNumber = payment.SenderRecord?.OrganisationNumber
                        }
                        : new Debtor
                        {
                            Name = payment.NameRecord?.Name1.Append(payment.NameRecord?.Name2, " ", true),
                            Address = new Address
                            {
                                Address1 = payment.AddressRecord?.Address1,
                                Address2 = payment.AddressRecord?.Address2,

                                ZipCode = payment.ZipCityCountryRecord?.ZipCode,
                                City = payment.ZipCityCountryRecord?.City,
                                CountryCode = payment.ZipCityCountryRecord?.CountryCode,
                            },
                            OrganisationNumber = payment.SenderRecord?.OrganisationNumber
                        };
                    // The post-increment hands out the current ordinal and advances it for the
                    // next payment.
                    var creditorPayment = GetCreditorPayment(totalInFile, accountCurrency, payment, debtor, fileHash, co.Number, lineNumber++);
                    yield return SerializeCreditorPaymentJson(creditorPayment);
                }
            }
        }

        /// <summary>
        /// Maps one parsed payment to a CreditorPayment. The raw record lines are kept in
        /// Properties so that no source data is lost in the mapping. Here lineNumber is the payment
        /// ordinal, while payment.LineNumber is the record's position among the non-blank lines.
        /// </summary>
        private CreditorPayment GetCreditorPayment(
            TotalInFile file,
            TotalInAccountCurrency accountCurrency,
            TotalInPaymentRecordBase payment,
            Debtor debtor,
            string fileHash,
            int fileSequenceNumber,
            int lineNumber)
        {
            // These guards matter because the hash and the ordinal form the synchronization
            // reference, and an empty or zero part would weaken its uniqueness.
            if (accountCurrency == null) throw new ArgumentNullException(nameof(accountCurrency));
            if (string.IsNullOrEmpty(fileHash)) throw new Exception($"{nameof(fileHash)} must be specified");
            if (lineNumber <= 0) throw new Exception($"{nameof(lineNumber)} must be specified");

            // Every value is written as an invariant-culture string. Optional records that are
            // absent give null values, and repeatable records are stored as JSON arrays of their
            // raw lines.
            var properties = new Dictionary<string, string>
            {
                ["TotalIn.File.FileTypeName"] = file.StartRecord.FileTypeName,
                ["TotalIn.File.SequenceNumber"] = fileSequenceNumber.ToString(CultureInfo.InvariantCulture),
                ["TotalIn.File.Identification"] = file.StartRecord.Identification,
                ["TotalIn.File.SendingNumber"] = file.StartRecord.SendingNumber.ToString(CultureInfo.InvariantCulture),

                ["TotalIn.LineNumber"] = payment.LineNumber.ToString(CultureInfo.InvariantCulture),

                ["TotalIn.File.CreatedTimestamp"] = file.StartRecord.CreatedTimestamp,

                ["TotalIn.Payment.SerialNumber"] = payment.SerialNumber.ToString(CultureInfo.InvariantCulture),
                ["TotalIn.Payment.RecipientBankgiroNumber"] = payment.RecipientBankgiroNumber,

                ["TotalIn.AccountCurrency.AccountStatementReference"] = accountCurrency.EndRecord.AccountStatementReference,
                ["TotalIn.AccountCurrency.TotalAmount"] = accountCurrency.EndRecord.TotalAmount.ToString(CultureInfo.InvariantCulture),
                ["TotalIn.AccountCurrency.Currency"] = accountCurrency.StartRecord.Currency,

                ["TotalIn.Payment.TypeName"] = payment.GetType().Name,
                ["TotalIn.Payment.TransactionCode"] = payment.TransactionCode,
                ["TotalIn.Payment.Amount"] = payment.Amount.ToString(CultureInfo.InvariantCulture),
                ["TotalIn.Payment.Reference"] = payment.Reference,

                ["SourceFileHash"] = fileHash,

                ["TotalIn.Payment.ExtraReferenceNumberRecordsJson"] = JsonConvert.SerializeObject(payment.ExtraReferenceNumberRecords.Select(r => r.Record)),

                ["TotalIn.Payment.MessageRecordsJson"] = JsonConvert.SerializeObject(payment.MessageRecords.Select(r => r.Record)),

                ["TotalIn.Payment.NameRecord"] = payment.NameRecord?.Record,

                ["TotalIn.Payment.AddressRecord"] = payment.AddressRecord?.Record,

                ["TotalIn.Payment.ZipCityCountryRecord"] = payment.ZipCityCountryRecord?.Record,

                ["TotalIn.Payment.OriginCode"] = payment.SenderRecord?.OriginCode,

                ["TotalIn.Payment.SenderNameRecord"] = payment.SenderNameRecord?.Record,

                ["TotalIn.Payment.SenderAddressRecord"] = payment.SenderAddressRecord?.Record,

                ["TotalIn.Payment.SenderZipCityCountryRecord"] = payment.SenderZipCityCountryRecord?.Record,

                ["TotalIn.Payment.InternationalPaymentRecord"] = payment.InternationalPaymentRecord?.Record,
            };

            // Only deduction records carry a deduction code, so the key exists only for them.
            if (payment is TotalInDeductionRecord deductionRecord)
            {
                properties["TotalIn.Deduction.Code"] = deductionRecord.DeductionCode;
            }

            // All first reference numbers come before all second ones rather than alternating. For
            // example, two extra records (A1, A2) and (B1, B2) give A1, B1, A2, B2.
            var unstructuredReferences = payment.ExtraReferenceNumberRecords.Select(r => r.ReferenceNumber1)
                .Concat(payment.ExtraReferenceNumberRecords.Select(r => r.ReferenceNumber2))
                .ToCollection();
            // The KID is the first candidate, starting with the payment reference, that is not
            // empty or all zeros and passes the control-digit check. For example, a reference of
            // "0000" is skipped, and a valid reference number in an extra record is chosen
            // instead. Null is used when nothing qualifies.
            var kid =
                new[] { payment.Reference }.Concat(unstructuredReferences)
                    .FirstOrDefault(r => r.TrimStart('0').IsNullOrEmpty() == false && Kid.IsValidControlDigit(r));

            // DebtorReference holds the payment reference only when that reference was not chosen
            // as the KID. Text lists every unstructured reference, including one picked as the
            // KID, followed by each message record's two parts joined by a space.
            return new CreditorPayment
            {
                Debtor = debtor,
                Amount = payment.Amount,
                Number = payment.SerialNumber,
                Date = accountCurrency.StartRecord.PostingDate,
                CreditorBankAccountNumber = accountCurrency.StartRecord.CreditorAccountNumber,
                Currency = accountCurrency.StartRecord.Currency,
                BankAccountNumber = payment.SenderRecord?.AccountNumber,
                Kid = kid,
                Properties = properties,
                DebtorReference = payment.Reference != kid ? payment.Reference : null,
                Text = string.Join(Environment.NewLine, unstructuredReferences.Concat(payment.MessageRecords.Select(r => r.Message1 + " " + r.Message2))),
                SynchronizationReference = $"melvilio-TOTALIN-{fileHash}-p{lineNumber}"
            };
        }

        /// <summary>
        /// The JSON is produced before the entry is added, so the stored CreditorPaymentJson does
        /// not contain itself. The same instance is returned after being changed.
        /// </summary>
        private static CreditorPayment SerializeCreditorPaymentJson(CreditorPayment creditorPayment)
        {
            var serialized = JsonConvert.SerializeObject(creditorPayment);
            creditorPayment.AddToProperties("CreditorPaymentJson", serialized);
            return creditorPayment;
        }

        /// <summary>
        /// Builds the file tree with three cursors: the file, the open account/currency group and
        /// the pending payment. A payment is committed to its group only when the next 20/25 record
        /// or the group's 90 record arrives, and a group is committed to the file only at its 90
        /// record.
        /// </summary>
        private TotalInFile Read(IEnumerable<string> lines)
        {
            TotalInFile totalInFile = null;
            TotalInAccountCurrency accountCurrency = null;
            TotalInPaymentRecordBase payment = null;

            // Numbers are 1-based over the lines passed in. Because the caller already dropped
            // blank lines, they count record lines rather than physical file lines.
            foreach (var line in lines
                .Select((l, i) => new Line(i + 1, l))
                .Where(l => l.IsNullOrEmpty() == false))
            {
                var lineNumber = line.Number;

                try
                {
                    var lineText = line.Text;

                    // Padding keeps Substring from throwing on a one-character line; that line
                    // then yields a code ending in a space and falls to the default case.
                    var transactionCode = lineText.PadRight(2).Substring(0, 2);

                    switch (transactionCode)
                    {
                        case "00":
                            // A second start record is rejected, so one stream holds exactly one
                            // file.
                            if (totalInFile != null) throw new Exception("Unexpected start record after beginning of file");
                            totalInFile = new TotalInFile(new TotalInStartRecord(lineText, lineNumber), null);
                            break;

                        case "10":
                            // A new group may open only after the previous one was closed by its
                            // 90 record.
                            if (accountCurrency != null) throw new Exception("Unexpected start record for account and currency");
                            accountCurrency = new TotalInAccountCurrency(new TotalInAccountCurrencyStartRecord(lineText, lineNumber), null);
                            break;

                        // Payment (20) and deduction (25) records both start a new payment and
                        // commit the pending one to the open group first.
                        case "20":
                            if (accountCurrency == null) throw new Exception("Unexpected payment record when there is no current account/currency");
                            if (payment != null)
                            {
                                accountCurrency.PaymentRecords.Add(payment);
                            }
                            payment = new TotalInPaymentRecord(lineText, lineNumber);
                            break;

                        case "25":
                            if (accountCurrency == null) throw new Exception("Unexpected deduction record when there is no current account/currency");
                            if (payment != null)
                            {
                                accountCurrency.PaymentRecords.Add(payment);
                            }
                            payment = new TotalInDeductionRecord(lineText, lineNumber);
                            break;

                        // Extra reference and message records accumulate in a list on the current
                        // payment. The single-valued records 50–70 are assigned, so a repeated one
                        // overwrites the earlier one.
                        case "30":
                            if (payment == null) throw new Exception("Unexpected extra reference number record when there is no current payment");
                            payment.ExtraReferenceNumberRecords.Add(new TotalInExtraReferenceNumberRecord(lineText, lineNumber));
                            break;

                        case "40":
                            if (payment == null) throw new Exception("Unexpected message record when there is no current payment");
                            payment.MessageRecords.Add(new TotalInMessageRecord(lineText, lineNumber));
                            break;

                        case "50":
                            if (payment == null) throw new Exception("Unexpected name record when there is no current payment");
                            payment.NameRecord = new TotalInNameRecord(lineText, lineNumber);
                            break;

                        case "51":
                            if (payment == null) throw new Exception("Unexpected address record when there is no current payment");
                            payment.AddressRecord = new TotalInAddressRecord(lineText, lineNumber);
                            break;

                        case "52":
                            if (payment == null) throw new Exception("Unexpected zip/city/country record when there is no current payment");
                            payment.ZipCityCountryRecord = new TotalInZipCityCountryRecord(lineText, lineNumber);
                            break;

                        case "60":
                            if (payment == null) throw new Exception("Unexpected sender record when there is no current payment");
                            payment.SenderRecord = new TotalInSenderRecord(lineText, lineNumber);
                            break;

                        case "61":
                            if (payment == null) throw new Exception("Unexpected sender name record when there is no current payment");
                            payment.SenderNameRecord = new TotalInSenderNameRecord(lineText, lineNumber);
                            break;

                        case "62":
                            if (payment == null) throw new Exception("Unexpected sender address record when there is no current payment");
                            payment.SenderAddressRecord = new TotalInSenderAddressRecord(lineText, lineNumber);
                            break;

                        case "63":
                            if (payment == null) throw new Exception("Unexpected sender zip/city/country record when there is no current payment");
                            payment.SenderZipCityCountryRecord = new TotalInSenderZipCityCountryRecord(lineText, lineNumber);
                            break;

                        case "70":
                            if (payment == null) throw new Exception("Unexpected international payment record when there is no current payment");
                            payment.InternationalPaymentRecord = new TotalInInternationalPaymentRecord(lineText, lineNumber);
                            break;

                        // Closing a group commits the pending payment and clears it, so a later
                        // group cannot receive it. The group's end record is attached before the
                        // group is added to the file.
                        case "90":
                            if (totalInFile == null) throw new Exception("Unexpected account/currency end record when there is no current file");
                            if (accountCurrency == null) throw new Exception("Unexpected account/currency end record when there is no current account/currency");
                            if (payment != null)
                            {
                                accountCurrency.PaymentRecords.Add(payment);
                                payment = null;
                            }
                            var accountCurrencyEndRecord = new TotalInAccountCurrencyEndRecord(lineText, lineNumber);
                            accountCurrency.EndRecord = accountCurrencyEndRecord;
                            totalInFile.AccountCurrencies.Add(accountCurrency);
                            accountCurrency = null;
                            break;

                        // The end record finishes parsing at once, and any lines after it are not
                        // examined here.
                        case "99":
                            if (totalInFile == null) throw new Exception("Unexpected end record when there is no current file");
                            totalInFile.EndRecord = new TotalInEndRecord(lineText, lineNumber);
                            return totalInFile;

                        // Any transaction code not listed above stops the whole read rather than
                        // being skipped.
                        default:
                            throw new NotImplementedException($"Transaction code {transactionCode} is not yet implemented");
                    }
                }
                catch (Exception exception)
                {
                    // Every failure, including the guard exceptions above, is wrapped with the
                    // line's number and text, and the original exception is kept as the inner
                    // exception.
                    throw new Exception($"Failed to read line {lineNumber}{Environment.NewLine}{line.Text}", exception);
                }
            }

            // Reached only when the lines run out without a 99 end record.
            throw new Exception("Failed to read file (no end record?)");
        }
    }
}
