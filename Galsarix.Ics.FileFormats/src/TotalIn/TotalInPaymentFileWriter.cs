/*
 * Builds a TotalIn file from vouchers and writes it out as text lines. File-level start values
 * come from voucher properties that the vouchers share. Vouchers are grouped into account-currency
 * sections, each with a start record and an end record holding the count and sum. Each voucher
 * becomes a payment or deduction record, with optional sub-records taken either from raw record
 * text stored in properties or built from debtor data. Once an end record carrying the line count
 * is attached, every record the file yields is written to the stream, one per line.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    /// <summary>
    /// TestFile only changes the default file type name used when the vouchers supply none.
    /// </summary>
    public class TotalInPaymentFileWriter : IVoucherFileWriter
    {
        public bool TestFile { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // The vouchers are materialised once because they are enumerated many times below: for
            // the start record, the timestamp and the grouping.
            var vouchersCollection = vouchers.ToCollection();

            // Each start value is the distinct set of that property across all vouchers, reduced
            // by TrySingleNotNullOrWhiteSpace. When that gives nothing, the file type name falls
            // back to TOTALIN-T for a test file or TOTALIN otherwise, and the sending number falls
            // back to 1.
            var startRecord = new TotalInStartRecord
            {
                FileType = "TL1",
                FileTypeName = vouchersCollection.Select(v => v.Properties.TryGet("TotalIn.File.FileTypeName")).Distinct().TrySingleNotNullOrWhiteSpace().GetValueOrDefault(TestFile ? "TOTALIN-T" : "TOTALIN"),
                Identification = vouchersCollection.Select(v => v.Properties.TryGet("TotalIn.File.Identification")).Distinct().TrySingleNotNullOrWhiteSpace(),
                SendingNumber = vouchersCollection.Select(v => v.Properties.TryGet("TotalIn.File.SendingNumber")).Distinct().TrySingleNotNullOrWhiteSpace().ToInt32Nullable().GetValueOrDefault(1),
            };
            // Empty timestamps are dropped before counting, so vouchers that lack the property
            // don't prevent a single shared value.
            var createdTimestamps = vouchersCollection.Select(v => v.Properties.TryGet("TotalIn.File.CreatedTimestamp")).Distinct().Where(timestamp => !timestamp.IsNullOrEmpty()).ToCollection();
            // Exactly one distinct timestamp is copied verbatim. None, or several conflicting
            // ones, give the current local time instead, formatted by the Created setter.
            if (createdTimestamps.Count == 1)
            {
                startRecord.CreatedTimestamp = createdTimestamps.Single();
            }
            else
            {
                startRecord.Created = DateTime.Now;
            }

            // No end record yet; it is set only after all sections are added, so its line count
            // can be taken over the finished file.
            var file = new TotalInFile(startRecord, null);

            // There is one section per distinct combination of date, currency, creditor account
            // and statement reference. Every voucher must implement IDated or the cast throws.
            // Example: three vouchers on the same day and account, two in SEK and one in EUR, give
            // two sections.
            foreach (var accountCurrencyVouchers in vouchersCollection.GroupBy(v => new
            {
                ((IDated)v).Date,
                v.Currency,
                AccountNumber = v.CreditorBankAccountNumber,
                AccountStatementReference = v.Properties.TryGet("TotalIn.AccountCurrency.AccountStatementReference")
            }))
            {
                var startRecordAccountCurrency = new TotalInAccountCurrencyStartRecord
                {
                    Currency = accountCurrencyVouchers.Key.Currency,
                    CreditorAccountNumber = accountCurrencyVouchers.Key.AccountNumber,
                    PostingDate = accountCurrencyVouchers.Key.Date
                };
                // Count and sum are taken over the section's vouchers, using amounts exactly as
                // the vouchers hold them.
                var endRecordAccountCurrency = new TotalInAccountCurrencyEndRecord
                {
                    TransactionCount = accountCurrencyVouchers.Count(),
                    TotalAmount = accountCurrencyVouchers.Sum(v => v.Amount),
                    AccountStatementReference = accountCurrencyVouchers.Key.AccountStatementReference
                };
                var accountCurrency = new TotalInAccountCurrency(startRecordAccountCurrency, endRecordAccountCurrency);

                foreach (var voucher in accountCurrencyVouchers)
                {
                    try
                    {
                        // Sub-records parsed from stored text are numbered from this value (0 when
                        // absent), one higher per sub-record in the order below. With LineNumber
                        // 10, two extra reference lines and a name line get 11, 12 and 13.
                        var lineNumber = voucher.Properties.TryGet("TotalIn.LineNumber")?.ToInt32(CultureInfo.InvariantCulture) ?? 0;
                        TotalInPaymentRecordBase paymentRecord;
                        // Zero or negative voucher amounts become code-20 payment records;
                        // positive ones become deduction records carrying the stored deduction
                        // code. Either kind is added to the section before its fields are filled.
                        if (voucher.Amount <= 0)
                        {
                            paymentRecord = new TotalInPaymentRecord();
                            accountCurrency.PaymentRecords.Add(paymentRecord);
                        }
                        else
                        {
                            paymentRecord = new TotalInDeductionRecord
                            {
                                DeductionCode = voucher.Properties.TryGet("TotalIn.Deduction.Code")
                            };
                            accountCurrency.PaymentRecords.Add(paymentRecord);
                        }
                        // This uses ContainsKey rather than a value check, so a present but empty
                        // reference property still wins over Kid and DebtorReference.
                        paymentRecord.Reference = voucher.Properties.ContainsKey("TotalIn.Payment.Reference") ? voucher.Properties.TryGet("TotalIn.Payment.Reference") : voucher.Kid.GetValueOrDefault(voucher.DebtorReference);
                        paymentRecord.Amount = voucher.Amount;
                        // The serial number comes from the property when it parses as a long,
                        // otherwise from the voucher number.
                        paymentRecord.SerialNumber = voucher.Properties.TryGet("TotalIn.Payment.SerialNumber").ToInt64Nullable().GetValueOrDefault(voucher.Number);
                        paymentRecord.RecipientBankgiroNumber = voucher.Properties.TryGet("TotalIn.Payment.RecipientBankgiroNumber");
                        var extraReferenceNumberRecordsJson = voucher.Properties.TryGet("TotalIn.Payment.ExtraReferenceNumberRecordsJson");
                        if (!string.IsNullOrEmpty(extraReferenceNumberRecordsJson))
                        {
                            // ToList runs the Select at once, so the line-number increments happen
                            // here in list order, before the message records take theirs.
                            paymentRecord.ExtraReferenceNumberRecords = JsonConvert.DeserializeObject<List<string>>(extraReferenceNumberRecordsJson).Select(record => new TotalInExtraReferenceNumberRecord(record, ++lineNumber)).ToList();
                        }
                        var messageRecordsJson = voucher.Properties.TryGet("TotalIn.Payment.MessageRecordsJson");
                        if (!string.IsNullOrEmpty(messageRecordsJson))
                        {
                            paymentRecord.MessageRecords = JsonConvert.DeserializeObject<List<string>>(messageRecordsJson).Select(record => new TotalInMessageRecord(record, ++lineNumber)).ToList();
                        }
                        var nameRecord = voucher.Properties.TryGet("TotalIn.Payment.NameRecord");
                        var senderNameRecord = voucher.Properties.TryGet("TotalIn.Payment.SenderNameRecord");
                        // Stored name lines take precedence. Only when both are empty is a name
                        // record built from the debtor name, and that built record gets no line
                        // number.
                        if (!string.IsNullOrEmpty(nameRecord) || !string.IsNullOrEmpty(senderNameRecord))
                        {
                            if (!string.IsNullOrEmpty(nameRecord))
                            {
                                paymentRecord.NameRecord = new TotalInNameRecord(nameRecord, ++lineNumber);
                            }
                            if (!string.IsNullOrEmpty(senderNameRecord))
                            {
                                paymentRecord.SenderNameRecord = new TotalInSenderNameRecord(senderNameRecord, ++lineNumber);
                            }
                        }
                        else if (!string.IsNullOrEmpty(voucher.Debtor?.Name))
                        {
                            paymentRecord.NameRecord = new TotalInNameRecord
                            {
                                Name1 = voucher.Debtor.Name
                            };
                        }
                        var senderAddressRecord = voucher.Properties.TryGet("TotalIn.Payment.SenderAddressRecord");
                        var senderZipCityCountryRecord = voucher.Properties.TryGet("TotalIn.Payment.SenderZipCityCountryRecord");
                        var addressRecord = voucher.Properties.TryGet("TotalIn.Payment.AddressRecord");
                        var zipCityCountryRecord = voucher.Properties.TryGet("TotalIn.Payment.ZipCityCountryRecord");
                        // Addresses follow the same rule: any of the four stored lines suppresses
                        // the debtor fallback.
                        if (!string.IsNullOrEmpty(senderAddressRecord) || !string.IsNullOrEmpty(senderZipCityCountryRecord) || !string.IsNullOrEmpty(addressRecord) || !string.IsNullOrEmpty(zipCityCountryRecord))
                        {
                            if (!string.IsNullOrEmpty(senderAddressRecord))
                            {
                                paymentRecord.SenderAddressRecord = new TotalInSenderAddressRecord(senderAddressRecord, ++lineNumber);
                            }
                            if (!string.IsNullOrEmpty(senderZipCityCountryRecord))
                            {
                                paymentRecord.SenderZipCityCountryRecord = new TotalInSenderZipCityCountryRecord(senderZipCityCountryRecord, ++lineNumber);
                            }
                            if (!string.IsNullOrEmpty(addressRecord))
                            {
                                paymentRecord.AddressRecord = new TotalInAddressRecord(addressRecord, ++lineNumber);
                            }
                            if (!string.IsNullOrEmpty(zipCityCountryRecord))
                            {
                                paymentRecord.ZipCityCountryRecord = new TotalInZipCityCountryRecord(zipCityCountryRecord, ++lineNumber);
                            }
                        }
                        else if (!voucher.Debtor?.Address?.IsNullOrEmpty(true) ?? false)
                        {
                            paymentRecord.AddressRecord = new TotalInAddressRecord
                            {
                                Address1 = voucher.Debtor.Address.Address1,
                                Address2 = voucher.Debtor.Address.Address2
                            };
                            // The zip/city/country line is added only when at least one of its
                            // three values is present.
                            if (!voucher.Debtor.Address.ZipCode.IsNullOrEmpty() || !voucher.Debtor.Address.City.IsNullOrEmpty() || !voucher.Debtor.Address.CountryCode.IsNullOrEmpty())
                            {
                                paymentRecord.ZipCityCountryRecord = new TotalInZipCityCountryRecord
                                {
                                    ZipCode = voucher.Debtor.Address.ZipCode,
                                    City = voucher.Debtor.Address.City,
                                    CountryCode = voucher.Debtor.Address.CountryCode
                                };
                            }
                        }
                        var originCode = voucher.Properties.TryGet("TotalIn.Payment.OriginCode");
                        // A sender record is written when any of the origin code, the voucher's
                        // bank account or the debtor's organisation number is present. A null
                        // debtor makes the last test false.
                        if (!originCode.IsNullOrEmpty() || !voucher.BankAccountNumber.IsNullOrEmpty() || !voucher.Debtor?.OrganisationNumber.IsNullOrEmpty() == true)
                        {
                            paymentRecord.SenderRecord = new TotalInSenderRecord
                            {
                                AccountNumber = voucher.BankAccountNumber,
                                OrganisationNumber = voucher.Debtor?.OrganisationNumber,
                                OriginCode = originCode
                            };
                        }
                        var internationalPaymentRecord = voucher.Properties.TryGet("TotalIn.Payment.InternationalPaymentRecord");
                        if (!string.IsNullOrEmpty(internationalPaymentRecord))
                        {
                            // The international line comes last, so it takes the highest line
                            // number of this voucher's sub-records.
                            paymentRecord.InternationalPaymentRecord = new TotalInInternationalPaymentRecord(internationalPaymentRecord, ++lineNumber);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure for one voucher aborts the whole write; it is rethrown with
                        // the voucher's text, keeping the original exception as the inner
                        // exception.
                        throw new Exception("Failed to write " + voucher, e);
                    }
                }

                file.AccountCurrencies.Add(accountCurrency);
            }

            // The end record is attached before counting so GetRecords sees the finished file; its
            // LineCount is then set from that count.
            file.EndRecord = new TotalInEndRecord();
            var records = file.GetRecords();
            file.EndRecord.LineCount = records.Count();

            // Lines are encoded with Windows code page 1252. Disposing the StreamWriter also
            // flushes and closes the caller's stream.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // GetRecords is called again for writing, so the written lines reflect the end
                // record with its line count filled in.
                foreach (var record in file.GetRecords())
                {
                    writer.WriteLine(record.Record);
                }
            }
        }
    }
}
