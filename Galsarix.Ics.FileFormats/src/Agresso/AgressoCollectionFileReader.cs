/*
 * Turns an Agresso collection file into vouchers. It decodes the whole stream, splits it into
 * non-blank lines numbered from 1, and reads each line's type through the shared record base. The
 * first and last lines are parsed as the start and end records, and the A03, A04 and A05 lines are
 * parsed into typed records. Each A04 invoice becomes a Voucher with a fresh Debtor built from the
 * nearest A03 above it. Its A05 comments, in order, supply a KID, a debtor e-mail or free text. A
 * failure on any invoice aborts the whole read with a wrapped exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    [DisplayName("Agresso: Filer til inkassobyrå (A01-A09)")]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class AgressoCollectionFileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding;

        [Description("Used as a prefix to transfer CID/KID in comment records (A05)")]
        public string KidCommentPrefix { get; set; }

        [Description("Used as a prefix to transfer e-mail in comment records (A05)")]
        public string EmailCommentPrefix { get; set; }

        /// <summary>
        /// When false, an invoice number becomes the voucher number only if every character is a
        /// digit. When true, a single digit anywhere is enough.
        /// </summary>
        public bool AllowAlphaNumericInvoiceNumbers { get; set; }

        public AgressoCollectionFileReader(Encoding encoding)
        {   
            _encoding = encoding;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Splitting on '\n' and trimming '\r' handles both line-end styles. Blank lines are
            // dropped before numbering, so LineNumber counts non-blank lines from 1, not physical
            // lines.
            var allRecords = new StreamReader(stream, _encoding)
                                .ReadToEnd()
                                .Split('\n')
                                .Select(l => l.Trim('\r'))
                                .WhereNotNullOrWhiteSpace()
                                .Select((l, i) => new AgressoCollectionFileRecordBase(l, i + 1))
                                .ToReadOnlyList();

            // Fewer than three lines cannot hold a start record, an end record and anything
            // between them.
            if (allRecords.Count < 3)
                throw new NotSupportedException($"The file that was read had less than 3 lines. This is not supported.");

            var fileStartRecord = new AgressoA01FileStartRecord(allRecords[0].GetRecordAsString(), 1);
            // The A09 constructor throws unless the last line starts with A09, so a file without
            // its trailer is rejected before any invoice is built.
            var fileEndRecord = new AgressoA09FileEndRecord(allRecords.Last().GetRecordAsString(), allRecords.Count);

            // The descending sort lets the first debtor with a smaller line number be the nearest
            // one above an invoice; GetClosestPreviousDebtorRecordForInvoiceRecord relies on this
            // order.
            var debtorRecords = allRecords
                                .Where(l => l.RecordType == "A03")
                                .Select(l => new AgressoA03DebtorInformationRecord(l.GetRecordAsString(), l.LineNumber))
                                .OrderByDescending(r => r.LineNumber)
                                .ToReadOnlyCollection();

            var invoiceInformationRecords = allRecords
                                .Where(l => l.RecordType == "A04")
                                .Select(l => new AgressoA04InvoiceInformationRecord(l.GetRecordAsString(), l.LineNumber))
                                .ToReadOnlyCollection();

            var invoiceCommentRecords = allRecords
                                .Where(l => l.RecordType == "A05")
                                .Select(l => new AgressoA05InvoiceCommentRecord(l.GetRecordAsString(), l.LineNumber))
                                .ToReadOnlyCollection();

            var invoices = new List<IVoucher>();
            foreach (var invoice in invoiceInformationRecords)
            {
                try
                {
                    // This check sits inside the try, so an unsupported type, like any later
                    // failure, is rethrown together with the invoice's text and raw line.
                    if (invoice.InvoiceType != AgressoInvoiceType.RegularInvoice)
                        throw new NotSupportedException("InvoiceType must be " + AgressoInvoiceType.RegularInvoice + " at the moment. No other types are supported.");

                    // A new Debtor object is built for each invoice, so an e-mail taken from one
                    // invoice's comments is not applied to another invoice's debtor.
                    var lastDebtorBeforeInvoice = GetClosestPreviousDebtorRecordForInvoiceRecord(invoice, debtorRecords);
                    var debtor = ToDebtor(lastDebtorBeforeInvoice);

                    // If Invoice Number is a text or a number. Split and use entire string
                    string invoiceReference = null;
                    string voucherNumberFormatted;

                    // With the default (false), "10045" is used directly and "INV-7" falls back.
                    // With alphanumerics allowed, "INV-7" is used because it contains a digit. A
                    // null InvoiceNumber always takes the fallback.
                    if (invoice.InvoiceNumber != null && (AllowAlphaNumericInvoiceNumbers ? invoice.InvoiceNumber.Any(char.IsNumber) : invoice.InvoiceNumber.All(char.IsNumber)))
                    {
                        voucherNumberFormatted = invoice.InvoiceNumber;
                    }
                    else
                    {
                        // The fallback takes the second dash-separated part of InvoiceIdNumber,
                        // e.g. "100-2345-1" gives "2345", and keeps the rejected InvoiceNumber as
                        // text for the voucher. An id without a dash fails at the index, and the
                        // catch below wraps that failure.
                        voucherNumberFormatted = invoice.InvoiceIdNumber.Split("-")[1];
                        invoiceReference = invoice.InvoiceNumber;
                    }

                    // The invoice date is required, and a missing one throws. The stored positive
                    // amount is negated for credit notes, so a credit of 125.40 becomes -125.40.
                    var newInvoice = new Voucher
                                        {
                                            Debtor = debtor,
                                            NumberFormatted = voucherNumberFormatted,
                                            Date = invoice.InvoiceDate ?? throw new NullReferenceException("InvoiceDate"),
                                            DateDue = invoice.DueDate,
                                            Amount = invoice.AmountInCurrency * (invoice.IsCreditNote ? -1 : 1),
                                            Currency = invoice.Currency,
                                            SourceEntryId = invoice.InvoiceIdNumber,
                                            CreditorBankAccountNumber = invoice.InvoiceBankAccount,
                                        };

                    var commentsForInvoice = new List<string>();
                    // Comments match on the exact InvoiceIdNumber text and are taken in
                    // CommentLineNumber order.
                    foreach (var commentForInvoice in invoiceCommentRecords
                                        .Where(icr => icr.InvoiceIdNumber == invoice.InvoiceIdNumber)
                                        .OrderBy(icr => icr.CommentLineNumber))
                    {
                        string commentText = (commentForInvoice.Text ?? string.Empty).Trim();
                        // A prefix is checked only when it is configured, and it matches
                        // regardless of case. A matching line is not added to the text; its
                        // remainder after the prefix becomes the KID or the debtor e-mail, and a
                        // later matching line overwrites an earlier one.
                        if (KidCommentPrefix.IsNotNullOrWhiteSpace() && commentText.StartsWith(KidCommentPrefix, StringComparison.InvariantCultureIgnoreCase))
                        {
                            newInvoice.Kid = commentText.ReplaceFirst(KidCommentPrefix, "", StringComparison.InvariantCultureIgnoreCase);
                        }
                        else if (EmailCommentPrefix.IsNotNullOrWhiteSpace() && commentText.StartsWith(EmailCommentPrefix, StringComparison.InvariantCultureIgnoreCase))
                        {
                            newInvoice.Debtor.Email = commentText.ReplaceFirst(EmailCommentPrefix, "", StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            commentsForInvoice.Add(commentText);
                        }
                    }

                    // The voucher text combines the fallback reference, if any, with the remaining
                    // comments joined by newlines.
                    newInvoice.Text = invoiceReference.Append(commentsForInvoice.Implode(Environment.NewLine));
                    invoices.Add(newInvoice);
                }
                catch (Exception ex)
                {
                    // The wrapper adds the invoice summary and the raw line, and keeps the
                    // original exception as its inner exception.
                    throw new Exception($"Failed to process {invoice}.{Environment.NewLine}Line contents: " + invoice.GetRecordAsString(), ex);
                }
            }
            return invoices;
        }

        private Debtor ToDebtor(AgressoA03DebtorInformationRecord debtor)
        {
            if (debtor == null)
                throw new ArgumentNullException(nameof(debtor));

            // An empty code gives null, a two-letter code is kept as given, and anything else is
            // converted from three letters, e.g. "NOR" is passed to ThreeLettersToTwoLetters.
            var countryCodeIso2 = debtor.DebtorAddressCountryCodeIso3.IsNullOrEmpty()
                ? null
                : debtor.DebtorAddressCountryCodeIso3.Length == 2
                    ? debtor.DebtorAddressCountryCodeIso3
                    : CountryCodes.ThreeLettersToTwoLetters(debtor.DebtorAddressCountryCodeIso3);

            // Without a country code, the phone numbers are classified as Norwegian ("NO").
            var phoneTypes = PhoneNumberHelper.TryDeterminePhoneTypes(
                countryCodeIso2 ?? "NO", 
                debtor.DebtorPhoneNumber1,
                debtor.DebtorPhoneNumber2,
                debtor.DebtorPhoneNumber3);

            return new Debtor
                    {
                        Number = debtor.DebtorId.ToInvariantCultureString(),
                        Name = debtor.DebtorName,
                        Address = new Address
                        {
                            Address1 = debtor.DebtorAddress.Address1,
                            Address2 = debtor.DebtorAddress.Address2.Append(debtor.DebtorAddress.Address3, " ").Append(debtor.DebtorAddress.Address4, " "),
                            City = debtor.DebtorAddressCity,
                            ZipCode = debtor.DebtorAddressZipCode,
                            CountryCode = countryCodeIso2
                        },
                        Phone = phoneTypes.phone,
                        CellPhone = phoneTypes.cellPhone,
                        PrivatePhone = phoneTypes.privatePhone,
                        OrganisationNumber = debtor.DebtorType == AgressoDebtorType.Company? debtor.DebtorCompanyOrgNoOrPersonNumber : null,
                        PersonNumber = debtor.DebtorType == AgressoDebtorType.Private? debtor.DebtorCompanyOrgNoOrPersonNumber : null,
                    }.AddToProperties("Debtor.IsPrivatePerson", debtor.DebtorType == AgressoDebtorType.Private);
        }

        private static AgressoA03DebtorInformationRecord GetClosestPreviousDebtorRecordForInvoiceRecord(AgressoA04InvoiceInformationRecord invoiceInformationRecord,
                                                                                                IReadOnlyCollection<AgressoA03DebtorInformationRecord> debtorRecords)
        {
            if (invoiceInformationRecord == null)
                throw new ArgumentNullException(nameof(invoiceInformationRecord));

            // Zero is the constructors' default line number, and such a record cannot be placed
            // relative to any debtor.
            if (invoiceInformationRecord.LineNumber == 0)
                throw new NotSupportedException($"Line Number must be set. It was not set on {invoiceInformationRecord}");

            var lastDebtorBeforeInvoice = debtorRecords.FirstOrDefault(dr => dr.LineNumber < invoiceInformationRecord.LineNumber);

            if (lastDebtorBeforeInvoice == null)
                throw new Exception($"Could not find any debtor records for {invoiceInformationRecord}");

            return lastDebtorBeforeInvoice;
        }
    }
}
