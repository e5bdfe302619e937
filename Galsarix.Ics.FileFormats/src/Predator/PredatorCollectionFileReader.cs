/*
 * Parses a Predator collection file into vouchers. The whole stream is decoded with the Predator
 * encoding and split into lines numbered from 1. The lines are then walked in file order. An "A"
 * line replaces the current debtor record, and each later "S" line with an invoice number becomes
 * a voucher. That voucher combines the invoice fields with the most recent debtor's fields. Lines
 * with any other first character are ignored. The method is an iterator, so no reading happens
 * until the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Predator
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class PredatorCollectionFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Returns vouchers lazily, one per usable "S" line. An "S" line that appears before any
        /// "A" line throws partway through enumeration, after earlier vouchers have already been
        /// yielded.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // The entire stream is read into memory first. Disposing the StreamReader also closes
            // the caller's stream.
            string text;
            using (var reader = new StreamReader(stream, Predator.Encoding))
                text = reader.ReadToEnd();

            // Holds the latest debtor record. Every following "S" line shares it until the next
            // "A" line replaces it.
            PredatorCollectionDebtorRecord debtorRecord = null;

            // Splitting on '\n' and trimming '\r' handles both LF and CRLF endings. Numbers are
            // assigned before the filter, so they keep their positions in the file.
            foreach (var item in text
                .Split('\n')
                .Select((l, i) => new Line(i + 1, l.TrimEnd('\r')))
                .Where(l => l.IsNotNullOrEmpty()))
            {
                if (item.Text.StartsWith("A"))
                {
                    debtorRecord = new PredatorCollectionDebtorRecord(item);
                }
                else if (item.Text.StartsWith("S"))
                {
                    if (debtorRecord == null)
                        throw new Exception("Found an invoice (S) record with no preceeding debtor (A) record.");

                    // An "S" record with an empty invoice number is skipped without error.
                    var record = new PredatorCollectionInvoiceRecord(item);
                    if (!record.InvoiceNumber.IsNullOrEmpty())
                    {
                        // DateDue is the invoice date plus PaymentDueDays; for example, 30 days
                        // after the invoice date. A blank Amount falls back to Remainder. The
                        // debtor's second reference, profile and collection notice date go into
                        // Properties. The date is formatted with "s" and stays null when none is
                        // set.
                        var voucher = new Voucher
                        {
                            Text = record.InvoiceDescription,
                            NumberFormatted = record.InvoiceNumber,
                            Date = record.InvoiceDate,
                            DateDue = record.InvoiceDate.AddDays(record.PaymentDueDays),
                            Amount = record.Amount ?? record.Remainder,
                            Remainder = record.Remainder,
                            Currency = record.Currency,
                            Kid = record.Kid,
                            Debtor = new Debtor
                            {
                                Number = debtorRecord.ReferenceNumber,
                                Address = new Address
                                {
                                    Address1 = debtorRecord.Address1,
                                    Address2 = debtorRecord.Address2,
                                    ZipCode = debtorRecord.ZipCode,
                                    CountryCode = debtorRecord.CountryCode
                                },
                                PrivatePhone = debtorRecord.PrivatePhone,
                                Email = debtorRecord.Email
                            },
                            BankAccountNumber = debtorRecord.DebtorBankAccountNumber,
                            Properties = new Dictionary<string, string>
                            {
                                { "Predator.Reference2", debtorRecord.ReferenceNumber2 },
                                { "Predator.Profile", debtorRecord.Profile },
                                { "CollectionWarningDate", debtorRecord.CollectionNoticeSent?.ToInvariantCultureString("s") }
                            }
                        };

                        // Identity fields are set only for the Consumer and Business categories.
                        // Any other category leaves them unset, along with the IsPrivatePerson
                        // property.
                        if (debtorRecord.Category == PredatorCollectionDebtorCategory.Consumer)
                        {
                            // An identity number is kept as the person number unless it ends in
                            // five zeros, the form of a bare birth date; then its first six digits
                            // are read as a ddMMyy birth date, e.g. "15038500000" gives 15 March 1985.
                            if (!debtorRecord.IdentityNumber.EndsWith("00000"))
                            {
                                // PersonNumber is really Identity number
                                // https://www.skatteverket.se/privat/folkbokforing/personnummer/tiosiffrigpersonnummer.4.4810c8d31394b218d6e385e.html
                                voucher.Debtor.PersonNumber = debtorRecord.IdentityNumber;
                            }
                            else
                            {
                                // The date is stored as an invariant-culture short date.
                                // GetIdentityNumber in the writer parses this property back with
                                // the invariant culture.
                                voucher.Debtor.AddToProperties("Debtor.BirthDate", debtorRecord.IdentityNumber.Substring(0, 6).ParseDateExact("ddMMyy").ToShortDateString(CultureInfo.InvariantCulture));
                            }

                            voucher.Debtor.AddToProperties("Debtor.IsPrivatePerson", bool.TrueString);
                        }
                        else if (debtorRecord.Category == PredatorCollectionDebtorCategory.Business)
                        {
                            // For a business, the identity number is used as the organisation
                            // number.
                            voucher.Debtor.OrganisationNumber = debtorRecord.IdentityNumber;
                            voucher.Debtor.AddToProperties("Debtor.IsPrivatePerson", bool.FalseString);
                        }

                        // This mirrors the writer, which puts the first name in Name1 and the last
                        // name in Name2. A blank Name1 means Name2 holds the full name.
                        if (debtorRecord.Name1.IsNotNullOrEmpty())
                        {
                            voucher.Debtor.FirstName = debtorRecord.Name1;
                            voucher.Debtor.LastName = debtorRecord.Name2;
                        }
                        else
                        {
                            voucher.Debtor.Name = debtorRecord.Name2;
                        }

                        yield return voucher;
                    }
                }
            }
        }
    }
}
