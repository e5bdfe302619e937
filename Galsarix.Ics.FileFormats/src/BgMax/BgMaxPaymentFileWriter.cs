/*
 * Builds a BgMax payment file from a set of vouchers and writes it to a stream as text lines.
 * Vouchers are sorted by the file sequence and line numbers stored in their properties. They are
 * then grouped into payment sequences by a composite key of date, payee and deposit properties.
 * Each group becomes one BgMaxPaymentSequence with an opening record, its payment, deduction and
 * extra reference records, and an end record whose payment count grows as records are added.
 * Voucher properties, some JSON-encoded, fill each record's fixed fields and attached lines, and
 * the file end record's totals are counted from the built records before everything is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.BgMax {
    public class BgMaxPaymentFileWriter : IVoucherFileWriter {
        /// <summary>
        /// Vouchers without a sequence or line number get a null sort key, and nulls order before
        /// any number, so those vouchers come first. A failure while building a voucher's records
        /// is rethrown with that voucher's text.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers) {
            // Sorted first by file sequence number (file distribution numbers), and then by file line number
            // File sequence and line numbers are assigned when they are imported (if they import from BgMax source)
            var vouchersCollection =
                vouchers.OrderBy(
                        v => v.Properties.TryGet("BgMaxFileSequenceNumber")?.ToInt32(CultureInfo.InvariantCulture))
                    .ThenBy(v => v.Properties.TryGet("BgMaxFileLineNumber")?.ToInt32(CultureInfo.InvariantCulture))
                    .ToCollection();

            var startRecord = new BgMaxStartRecord();

            // Set created date from the import file if set (and if all vouchers come from same file), otherwise set to current date and time
            var fileCreatedTimestamps =
                vouchersCollection.Select(v => v.Properties.TryGet("BgMaxFileCreatedTimestamp"))
                    .Where(timestamp => !timestamp.IsNullOrEmpty()).Distinct().ToCollection();
            // Exactly one distinct non-empty timestamp across all vouchers is copied as is; none,
            // or two differing ones, falls back to the local current time.
            if (fileCreatedTimestamps.Count == 1) {
                startRecord.CreatedTimestamp = fileCreatedTimestamps.Single();
            } else {
                startRecord.Created = DateTime.Now; // Set the created date/time
            }

            var file = new BgMaxFile(startRecord);

            // Anonymous-type keys compare by value, so vouchers that differ in any one of these
            // properties, such as the same payee on two dates, end up in separate sequences.
            // GroupBy keeps the sorted order, both for the groups (by first member) and within
            // each group.
            var groupedSequences =
                vouchersCollection.GroupBy(v => new {
                    FileSequenceNumber = v.Properties.TryGet("BgMaxFileSequenceNumber"),
                    Date = v.Date,
                    PayeeBankgiroNumber = v.Properties.TryGet("BgMaxPayeeBankgiroNumber"),
                    PayeePlusgiroNumber = v.Properties.TryGet("BgMaxPayeePlusgiroNumber"),
                    DepositAmount =
                        v.Properties.TryGet("BgMaxDepositAmount")?.ToDecimalNullable(CultureInfo.InvariantCulture),
                    DepositCurrency = v.Properties.TryGet("BgMaxDepositCurrency"),
                    DepositSerialNumber = v.Properties.TryGet("BgMaxDepositSerialNumber"),
                    DepositType = v.Properties.TryGet("BgMaxDepositType"),
                    // On return for a sequence of debits... PlusgiroNumber is returned in PayeeBankAccount property...
                    PayeeBankAccountWithClearingNumber =
                        v.Properties.TryGet("BgMaxPayeeBankAccountWithClearingNumber")
                            .GetValueOrDefault(v.Properties.TryGet("BgMaxPayeeBankAccountNumber"))
                });

            // Payment sequences
            foreach (var groupedSequence in groupedSequences) {
                // Key
                var openingRecord = new BgMaxSequenceOpeningRecord {
                    PayeeBankgiroNumber = groupedSequence.Key.PayeeBankgiroNumber,
                    // If plusgiro number is not set, the group was grouped by payee bankgiro number and no payee plusgiro
                    PayeePlusgiroNumber = groupedSequence.Key.PayeePlusgiroNumber,
                    Currency = groupedSequence.Key.DepositCurrency
                };

                // This is built outside the voucher try block. A missing currency, or one that is
                // not three characters, makes the Currency setter throw without voucher context. A
                // non-empty deposit type other than K or D does the same in the DepositType
                // setter. Example of the fallback: vouchers of 100 and 50 with no deposit amount
                // property give a deposit amount of 150.
                var endRecord = new BgMaxSequenceEndRecord {
                    PayeeBankAccountWithClearingNumber = groupedSequence.Key.PayeeBankAccountWithClearingNumber,
                    PaymentDate = groupedSequence.Key.Date,
                    // Deposit sum if set, otherwise the sum of the voucher amounts in the sequence
                    DepositSerialNumber = groupedSequence.Key.DepositSerialNumber,
                    DepositAmount = groupedSequence.Key.DepositAmount ?? groupedSequence.Sum(h => h.Amount),
                    Currency = groupedSequence.Key.DepositCurrency,
                    DepositType = groupedSequence.Key.DepositType,
                    // Payment count is set after creating the payment sequence below (number of payment and deduction records)
                    PaymentCount = 0
                };

                var paymentSequence = new BgMaxPaymentSequence(openingRecord, endRecord);

                // Holds the last payment or deduction record built in this group, which is where
                // transaction codes 22 and 23 attach. It is null again at the start of every
                // group, so such a voucher as the first in its sequence fails.
                BgMaxPaymentRecordBase currentPayment = null;

                // Payment and related records based on/parsed from voucher properties
                foreach (var voucher in groupedSequence) {
                    try {
                        var transactionCode = voucher.Properties.TryGet("BgMaxPaymentTransactionCode");
                        var lineNumber =
                            voucher.Properties.TryGet("BgMaxFileLineNumber")?.ToInt32(CultureInfo.InvariantCulture) ??
                            0;

                        BgMaxPaymentRecordBase record;

                        if (transactionCode == "22" || transactionCode == "23") {
                            // Extra reference number record(s)
                            if (currentPayment == null) {
                                throw new Exception(
                                    "Unexpected extra reference number record when there is no current payment");
                            }

                            // The duplicate check compares the record text as built from the code
                            // alone, before the amount and reference are filled in further down.
                            // The list holds the same object, so those later assignments also
                            // change the listed record.
                            var extraReferenceRecord = new BgMaxExtraReferenceNumberRecord(transactionCode);
                            record = extraReferenceRecord;

                            // Might already be added in some cases
                            if (currentPayment.ExtraReferenceNumberRecords.All(r =>
                                r.Record != extraReferenceRecord.Record)) {
                                currentPayment.ExtraReferenceNumberRecords.Add(extraReferenceRecord);
                            }
                        } else if (voucher.Amount <= 0) {
                            // Zero and negative amounts become payment records and positive ones
                            // deduction records. Both raise the end record's payment count; extra
                            // reference records do not.
                            var paymentRecord = new BgMaxPaymentRecord();
                            record = paymentRecord;
                            currentPayment = paymentRecord;

                            paymentSequence.PaymentRecords.Add(record);
                            paymentSequence.EndRecord.PaymentCount++;
                        } else {
                            var deductionRecord = new BgMaxDeductionRecord {
                                DeductionCode = voucher.Properties.TryGet("BgMaxDeductionCode")
                            };

                            record = deductionRecord;
                            currentPayment = deductionRecord;

                            paymentSequence.PaymentRecords.Add(record);
                            paymentSequence.EndRecord.PaymentCount++;
                        }

                        // Uses the stored BgMax amount when that property is present and converts,
                        // otherwise the voucher amount. The setter keeps only the absolute value.
                        record.Amount =
                            voucher.Properties.TryGet("BgMaxPaymentAmount")
                                ?.ToDecimalNullable(CultureInfo.InvariantCulture) ?? voucher.Amount;

                        // OCR on incoming payments
                        if (voucher.Properties.ContainsKey("BgMaxReferenceCode")) {
                            // A stored reference code is written unchanged, right-aligned only
                            // when it already starts with a space.
                            var referenceCodeValue = voucher.Properties["BgMaxReferenceCode"];
                            record.SetReferenceCodeValue(referenceCodeValue,
                                referenceCodeValue.StartsWith(
                                    " ")); // Right aligned already-formatted base-10 number with single-space padding
                        } else if (!string.IsNullOrEmpty(voucher.Kid)) {
                            record.SetReferenceCodeValue(voucher.Kid, true); // Right aligned
                        } else {
                            // With neither a stored code nor a Kid, the debtor reference is used,
                            // left-aligned.
                            record.SetReferenceCodeValue(voucher.DebtorReference,
                                false); // Left aligned freeform reference
                        }

                        // Each of these writes fixed columns of the record line; a missing
                        // property passes null to the setter.
                        record.ReferenceCodeType = voucher.Properties.TryGet("BgMaxReferenceCodeType");
                        record.PayerBankgiroNumber = voucher.Properties.TryGet("BgMaxPayerBankgiroNumber");
                        record.PaymentChannelCode = voucher.Properties.TryGet("BgMaxPaymentChannelCode");
                        record.BankgirotSerialNumber = voucher.Properties.TryGet("BgMaxPaymentSerialNumber");
                        record.ImageMarking = voucher.Properties.TryGet("BgMaxPaymentImageMarking");

                        // Extra records

                        var informationRecordsJson = voucher.Properties.TryGet("BgMaxPaymentInformationRecordsJson");
                        if (!string.IsNullOrEmpty(informationRecordsJson)) {
                            // The JSON must hold a list of strings, and a JSON null throws here.
                            // Each entry becomes an information record numbered in list order,
                            // replacing the whole list.
                            record.PaymentInformationRecords =
                                (JsonConvert.DeserializeObject<List<string>>(informationRecordsJson) ??
                                 throw new Exception("The object was null"))
                                .Select(recordContent => new BgMaxPaymentInformationRecord(recordContent,
                                    ++lineNumber)).ToList();
                        }

                        var nameRecordJson = voucher.Properties.TryGet("BgMaxPaymentNameRecordJson");
                        if (!string.IsNullOrEmpty(nameRecordJson)) {
                            // A null or empty string attaches nothing and uses up no line number;
                            // the same holds for the address and organisation number records
                            // below.
                            var nameRecord = JsonConvert.DeserializeObject<string>(nameRecordJson);
                            if (!string.IsNullOrEmpty(nameRecord)) {
                                record.NameRecord = new BgMaxNameRecord(nameRecord, ++lineNumber);
                            }
                        }

                        var address1RecordJson = voucher.Properties.TryGet("BgMaxPaymentAddress1RecordJson");
                        if (!string.IsNullOrEmpty(address1RecordJson)) {
                            var address1Record = JsonConvert.DeserializeObject<string>(address1RecordJson);
                            if (!string.IsNullOrEmpty(address1Record)) {
                                record.Address1Record = new BgMaxAddressRecord1(address1Record, ++lineNumber);
                            }
                        }

                        var address2RecordJson = voucher.Properties.TryGet("BgMaxPaymentAddress2RecordJson");
                        if (!string.IsNullOrEmpty(address2RecordJson)) {
                            var address2Record = JsonConvert.DeserializeObject<string>(address2RecordJson);
                            if (!string.IsNullOrEmpty(address2Record)) {
                                record.Address2Record = new BgMaxAddressRecord2(address2Record, ++lineNumber);
                            }
                        }

                        var organisationNumberRecordJson =
                            voucher.Properties.TryGet("BgMaxPaymentOrganisationNumberRecordJson");
                        if (!string.IsNullOrEmpty(organisationNumberRecordJson)) {
                            var organisationNumberRecord =
                                JsonConvert.DeserializeObject<string>(organisationNumberRecordJson);
                            if (!string.IsNullOrEmpty(organisationNumberRecord)) {
                                record.OrganisationNumberRecord =
                                    new BgMaxOrganisationNumberRecord(organisationNumberRecord, ++lineNumber);
                            }
                        }

                        var extraReferenceNumberRecordsJson =
                            voucher.Properties.TryGet("BgMaxExtraReferenceNumberRecordsJson");
                        if (!string.IsNullOrEmpty(extraReferenceNumberRecordsJson)) {
                            var extraReferenceNumberRecords =
                                extraReferenceNumberRecordsJson.DeserializeJson<List<string>>();
                            if (extraReferenceNumberRecords != null) {
                                // Keeps the JSON list as the only source of this record's extra
                                // reference records.
                                if (record.ExtraReferenceNumberRecords.IsNotNullOrEmpty()) {
                                    throw new Exception(
                                        "Extra reference number records list should be empty here");
                                }
                                
                                // Select runs lazily inside AddRange, so line numbers continue in
                                // list order after any records attached above.
                                record.ExtraReferenceNumberRecords.AddRange(extraReferenceNumberRecords.Select(r => new BgMaxExtraReferenceNumberRecord(r, ++lineNumber)));
                            }
                        }
                    } catch (Exception e) {
                        // Every failure for this voucher, including the guards above, is rethrown
                        // with the voucher's text and the original exception as inner exception.
                        throw new Exception("Failed to write " + voucher, e);
                    }
                }

                file.PaymentSequences.Add(paymentSequence);
            }

            // Update end record with correct counts
            var records = file.GetRecords().ToList();
            // Counts are taken by record type from the records listed before this new end record
            // is assigned. Deposits are counted as opening records, and one opening record is
            // built per group.
            file.EndRecord = new BgMaxEndRecord {
                NumberOfPaymentRecords = records.OfType<BgMaxPaymentRecord>().Count(),
                NumberOfDeductionRecords = records.OfType<BgMaxDeductionRecord>().Count(),
                NumberOfDepositRecords = records.OfType<BgMaxSequenceOpeningRecord>().Count(),
                NumberOfExtraReferenceRecords = records.OfType<BgMaxExtraReferenceNumberRecord>().Count()
            };

            // Each record's text is written as one line in the Windows-1252 code page. Disposing
            // the writer at the end of the method flushes it and also closes the caller's stream.
            using var sw = new StreamWriter(stream, Encoding.GetEncoding(1252));
            foreach (var record in file.GetRecords()) {
                sw.WriteLine(record.Record);
            }
        }
    }
}
