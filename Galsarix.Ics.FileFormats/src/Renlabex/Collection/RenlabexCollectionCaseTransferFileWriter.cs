/*
 * Turns a set of vouchers into a fixed-field collection case-transfer file. Write groups the
 * vouchers by debtor number and currency. For each group it emits six debtor header records from
 * GetDebtorFromCaseTransferBatch, one invoice record per voucher from InvoicesToCaseTransfers, and
 * an end record with the group's currency, total and count. A single batch end record closes the
 * file, and each record's text is written as one line in the configured encoding. The
 * configuration properties are read during Write, so set them before calling it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class RenlabexCollectionCaseTransferFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Encoding used for every output line; the parameterless constructor passes code page
        /// 1252.
        /// </summary>
        private readonly Encoding _encoding;

        public RenlabexCollectionCaseTransferFileWriter(Encoding encoding)
        {
            _encoding = encoding;
        }

        public RenlabexCollectionCaseTransferFileWriter() : this(Encoding.GetEncoding(1252)) // CodePage 1252 = Windows / ANSI
        {
        }

        /// <summary>
        ///     Overrides the setting of collection assignment type.
        /// </summary>
        public RenlabexCollectionAssignmentType AssignmentType { get; set; }

        /// <summary>
        /// This value is used if the debtor's address has no country code.
        /// </summary>
        [RegularExpression("^[A-Z]{2}$")]
        public string DefaultCountryCode { get; set; }

        /// <summary>
        ///     Default value for currency of the invoices.
        /// </summary>
        [RegularExpression("^[A-Z]{3}$")]
        public string DefaultCurrency { get; set; }

        /// <summary>
        ///     Must not be longer than 30 character due to agencys database design.
        /// </summary>
        public string CreditorContactPerson { get; set; }

        /// <summary>
        ///     The client's client number at the collection agency is used as a reference, this is usually supplied by the
        ///     collection agency.
        /// </summary>
        [RegularExpression("^K[A-Z0-9]{1,}$"), Description("Clients customer number at the collection agency. Starts with K")]
        public string ClientNumber { get; set; }

        /// <summary>
        ///     Used to divide customers, usually basing this on Trust/Pay/Risk Score information.
        /// </summary>
        [RegularExpression("^[A-Z0-9\\s]{1,2}$"), Description("Customer segment: A, B or C customer. Used as a fallback if Debtor.CustomerGroup is null or longer than two characters.")]
        public string DefaultCustomerSegment { get; set; }


        /// <summary>
        /// Maps each voucher to one invoice record, in input order, and throws on a null voucher.
        /// DefaultCurrency is passed as the currency fallback, and InterestDate is always left
        /// empty. The interest rate and the customer case number come from the voucher's
        /// InterestPercentage and CollectionCaseNumber properties, and the rate is parsed with the
        /// invariant culture.
        /// </summary>
        private List<RenlabexCollectionInvoiceRecord> InvoicesToCaseTransfers([NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            var invoices = new List<RenlabexCollectionInvoiceRecord>();
            foreach (var voucher in vouchers)
            {
                if (voucher == null)
                    throw new Exception("voucher was null");
                var r = new RenlabexCollectionInvoiceRecord
                {
                    InvoiceNumber = voucher.NumberFormatted,
                    InvoiceDate = voucher.Date,
                    DueDate = voucher.DateDue,
                    CurrencyCode = voucher.Currency.GetValueOrDefault(DefaultCurrency),
                    InvoiceKid = voucher.Kid,
                    InvoiceTypeCode = RenlabexCollectionInvoiceRecord.GetInvoiceTypeCode(voucher),
                    InvoiceAmount = voucher.Amount,
                    InterestDate = null,
                    InterestRatePercentage = voucher.Properties.TryGet("InterestPercentage").ToDecimalNullable(CultureInfo.InvariantCulture),
                    CustomersCaseNumber = voucher.Properties.TryGet("CollectionCaseNumber")
                };
                invoices.Add(r);
            }
            return invoices;
        }


        /// <summary>
        /// Builds the header records for one debtor in the order they are written: start, debtor
        /// information, name, address 1, e-mail and address 2. Throws if the debtor or its address
        /// is null. The activation KID chosen by Write goes into the debtor information record.
        /// </summary>
        [return: NotNull]
        private RenlabexCollectionRecord[] GetDebtorFromCaseTransferBatch([NotNull] IDebtor debtor, string activationKid)
        {
            if (debtor == null)
                throw new ArgumentNullException(nameof(debtor));
            if (debtor.Address == null)
                throw new NullReferenceException("Address");

            var address = debtor.Address;
            // A blank address country code is replaced by DefaultCountryCode before the
            // Scandinavia check, and the same fallback fills the country field of the address 2
            // record.
            var isScandinavian = CountryCodes.WithinScandinavia(debtor.Address.CountryCode.IfNotNullOrWhiteSpace() ?? DefaultCountryCode);

            string firstName;
            string lastName;
            // First and last name are sent separately only when both are present; otherwise the
            // first name stays empty and the debtor's full Name goes into the last-name field.
            if (debtor.FirstName.IsNotNullOrEmpty() && debtor.LastName.IsNotNullOrEmpty())
            {
                firstName = debtor.FirstName;
                lastName = debtor.LastName;
            }
            else
            {
                firstName = null;
                lastName = debtor.Name;
            }


            // For Scandinavian addresses, zip code and city go into their own fields of the
            // address 2 record; otherwise they are joined as "zip city" into Address3 and those
            // fields stay empty. With Phone null, CellPhone "A" and PrivatePhone "B", Phone1 is A,
            // Phone2 is B and Phone3 is empty; PrivatePhone reaches Phone3 only when both Phone
            // and CellPhone are set. A debtor whose IsPrivatePerson() is false or null is sent
            // with its organisation number.
            var records = new RenlabexCollectionRecord[]
            {
                new RenlabexCollectionStartRecord
                {
                    // The segment comes from the debtor's customer group when that is non-blank
                    // and no longer than two characters; otherwise DefaultCustomerSegment is used.
                    ContactPerson = CreditorContactPerson,
                    CustomerNumber = ClientNumber,
                    CustomerSegment = debtor.CustomerGroup.IfNotNullOrWhiteSpace()?.IfNoLongerThan(2) ?? DefaultCustomerSegment, // customer segment is 2 characters
                    AssignmentType = AssignmentType
                },
                new RenlabexCollectionDebtorInformationRecord
                {
                    DebtorNumber = debtor.Number,
                    PersonNumberOrOrganisationNumber = debtor.IsPrivatePerson() == true ? debtor.PersonNumber : debtor.OrganisationNumber,
                    Kid = activationKid
                },
                new RenlabexCollectionDebtorNameInformationRecord
                {
                    IsPrivatePerson = debtor.IsPrivatePerson() == true,
                    FirstName = firstName,
                    LastNameOrFullName = lastName
                },
                new RenlabexCollectionDebtorAddressInformation1Record
                {
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    Address3 = isScandinavian ? null : address.ZipCode.Append(address.City, " ")
                },
                new RenlabexCollectionDebtorEmailAddressInformationRecord
                {
                    EmailAddress = debtor.Email // NOTE: do not use InvoiceEmail here, email is used by collection agency for communication, and that could result in them contacting invoice suppliers.
                },
                new RenlabexCollectionDebtorAddressInformation2Record
                {
                    ZipCode = isScandinavian ? address.ZipCode : null,
                    City = isScandinavian ? address.City : null,
                    CountryCode = address.CountryCode.IfNotNullOrWhiteSpace() ?? DefaultCountryCode,
                    Phone1 = (debtor.Phone.GetValueOrDefault(debtor.CellPhone)),
                    Phone2 = debtor.Phone.IsNotNullOrEmpty() ? debtor.CellPhone.GetValueOrDefault(debtor.PrivatePhone) : debtor.PrivatePhone,
                    Phone3 = debtor.Phone.IsNotNullOrEmpty() && debtor.CellPhone.IsNotNullOrEmpty() ? debtor.PrivatePhone : null
                }
            };
            return records;
        }


        /* ------------------------ implementation of IVoucherFileWriter ------------------------- */

        public void Write([NotNull] Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Both arguments are checked before anything is read. The vouchers are materialized
            // once because they are enumerated again for grouping and for the batch total.
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));
            var vouchersReadOnlyCollection = vouchers.ToReadOnlyCollection();

            var records = new List<RenlabexCollectionRecord>();

            // Vouchers without a debtor and vouchers whose debtor has no number share the null
            // key. Groups come out in order of first appearance in the input.
            var grp = vouchersReadOnlyCollection.GroupBy(v => (DebtorNumber: v.Debtor?.Number, v.Currency));

            foreach (var vg in grp)
            {
                // The debtor details come only from the first voucher of the group; if that
                // voucher has no debtor, Write throws before anything is written.
                var debitor = vg.First().Debtor;
                // The first non-empty KID in the group becomes the activation KID, or null when no
                // voucher in the group has one.
                var activationKid = vg.FirstOrDefault(v => v.Kid.IsNotNullOrEmpty())?.Kid;

                var debtorRecords = GetDebtorFromCaseTransferBatch(debitor ?? throw new Exception("Debtor can not be null"), activationKid);
                records.AddRange(debtorRecords); // add debtor header records
                records.AddRange(InvoicesToCaseTransfers(vg)); // add invoice lines

                // Closes the debtor group. Its sum and count cover exactly the invoice records
                // just added, and DefaultCurrency is the fallback for the group's currency.
                records.Add(new RenlabexCollectionEndRecord

                {
                    CurrencyCode = vg.Key.Currency.GetValueOrDefault(DefaultCurrency),
                    SumAmount = vg.Sum(v => v.Amount),
                    NumberOfInvoices = vg.Count()
                });
            }

            // records.Count is read before this record is added, so the count excludes the batch
            // end line itself: one debtor with two invoices gives 6 + 2 + 1 = 9, while the file
            // has 10 lines. The sum covers the vouchers of all groups.
            records.Add(new RenlabexCollectionBatchEndRecord()
            {
                NumberOfLines = records.Count,
                SumAmountsInBatch = vouchersReadOnlyCollection.Sum(v => v.Amount)
            });

            // Nothing reaches the stream until every record is built, so an exception above leaves
            // the stream untouched. Disposing this StreamWriter flushes it and also closes the
            // caller's stream.
            using var sw = new StreamWriter(stream, _encoding);

            records.ForEach(r => sw.WriteLine(r.ToString()));
        }
    }
}
