/*
 * Writes vouchers as a Predator collection file. Cash invoices and unmonitored vouchers or debtors
 * are dropped first. The rest are grouped by creditor number, then by debtor, and each group is
 * sorted with one comparer. Each debtor gets one "A" record followed by one "S" record per
 * voucher. All records are built in memory before anything is written. An exception during
 * building therefore leaves the stream untouched. The Default and mapping properties supply values
 * when voucher or debtor fields are empty.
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
    public class PredatorCollectionFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// The same comparer orders creditor keys, debtor numbers and voucher numbers.
        /// </summary>
        private readonly IComparer<string> _comparer = new NumberSortComparer();

        public string CreditorNumber { get; set; }
        public string DefaultCurrency { get; set; }
        public string DefaultCountryCode { get; set; }
        public string DefaultProfile { get; set; }
        public string DefaultText { get; set; }
        /// <summary>
        /// When null, GetProduct falls back to PredatorCollectionProduct.Collection.
        /// </summary>
        public PredatorCollectionProduct? DefaultProduct { get; set; }
        /// <summary>
        /// Zero means no mapping. Only DepartmentCode is supported, and any other value throws in
        /// GetProfile.
        /// </summary>
        public PredatorProfileFieldMapping ProfileField { get; set; }
        /// <summary>
        /// Zero means no mapping. Only Kid and Text are supported, and any other value throws in
        /// GetReference2.
        /// </summary>
        public PredatorDebtorReference2FieldMapping Reference2Field { get; set; }
        /// <summary>
        /// See GetRemainder for how this caps the written remainder.
        /// </summary>
        public bool UseInvoiceAmountIfRemainderIsGreater { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var records = new List<PredatorCollectionFileRecord>();
            
            // The creditor number comes from the voucher's "CreditorNumber" property, falling back
            // to the CreditorNumber setting. If both are blank, the exception is thrown while
            // grouping. ToCollection materializes the groups so the filter and key selector run
            // only once.
            var creditorGroups = vouchers
                .Where(v => !v.CashInvoice.GetValueOrDefault() &&
                            !v.NoMonitoring.GetValueOrDefault() &&
                            !v.Debtor.NoMonitoring.GetValueOrDefault())
                .GroupBy(v => v.Properties.TryGet("CreditorNumber").GetValueOrDefault(CreditorNumber).ThrowIfNullOrWhiteSpace("CreditorNumber must be specified"))
                .OrderBy(g => g.Key, _comparer)
                .ToCollection();

            if (creditorGroups.Count > 1 && creditorGroups.Any(g => g.Key.IsNullOrWhiteSpace()))
                throw new Exception("CreditorNumber must be specified either on all or none of the records");

            foreach (var creditorGroup in creditorGroups)
            {
                // Debtors are grouped by DebtorEqualityComparer and ordered by debtor Number.
                foreach (var debtorGroup in creditorGroup.GroupBy(v => v.Debtor, new DebtorEqualityComparer())
                    .OrderBy(v => v.Key.Number, _comparer))
                {
                    var creditorNumber = creditorGroup.Key;
                    var debtor = debtorGroup.Key;
                    var debtorAddress = debtor.Address;
                    // One debtor without an address aborts the whole write.
                    if (debtorAddress == null)
                        throw new Exception("Address must be specified on debtor");

                    string name1, name2;
                    // The first/last name split is used only when both names are present and there
                    // is no organisation number. Name1 joins Title and FirstName with a space
                    // separator via Append.
                    if (!debtor.FirstName.IsNullOrWhiteSpace() && !debtor.LastName.IsNullOrWhiteSpace() && debtor.OrganisationNumber.IsNullOrEmpty())
                    {
                        name1 = debtor.Title.Append(debtor.FirstName, " ");
                        name2 = debtor.LastName;
                    }
                    else
                    {
                        // A blank Name1 makes the reader put Name2 into Debtor.Name.
                        name1 = null;
                        name2 = debtor.Name;
                    }

                    var (zip, city) = GetZipAndCity(debtorAddress);

                    // An explicit IsPrivatePerson value wins. Otherwise an organisation number
                    // gives 'N', and a person number or "Debtor.BirthDate" property gives 'P'.
                    // With none of these the category is left null.
                    char? category = debtor.IsPrivatePerson() == true ? 'P' :
                        debtor.IsPrivatePerson() == false ? 'N' :
                        debtor.OrganisationNumber.IsNullOrEmpty() ? (debtor.PersonNumber.IsNullOrEmpty() && !debtor.Properties.TryGet("Debtor.BirthDate").IsNotNullOrEmpty() ? (char?)null : 'P') : 'N';

                    // The phone falls back from private to cell to general phone. The country code
                    // falls back to DefaultCountryCode, and the profile falls back to
                    // DefaultProfile.
                    records.Add(new PredatorCollectionDebtorRecord
                    {
                        CreditorNumber = creditorNumber,
                        ReferenceNumber = debtor.Number,
                        Name1 = name1,
                        Name2 = name2,
                        Address1 = debtorAddress.Address1,
                        Address2 = debtorAddress.Address2,
                        ZipCode = zip,
                        ReferenceNumber2 = GetReference2(debtorGroup),
                        IdentityNumber = GetIdentityNumber(debtor),
                        PrivatePhone = debtor.PrivatePhone.GetValueOrDefault(debtor.CellPhone.GetValueOrDefault(debtor.Phone)),
                        StartDate = null,
                        Category = category,
                        City = city,
                        Product = GetProduct(debtorGroup),
                        CountryCode = debtorAddress.CountryCode.GetValueOrDefault(DefaultCountryCode),
                        Email = EmailAddress.TryParse(debtor.Email),
                        CollectionNoticeSent = null,
                        OriginalCreditorName = null,
                        ClaimCode = null,
                        DebtorBankAccountNumber = null,
                        ClaimCode2 = null,
                        LegalBasis = null,
                        CleanAddresses = true,
                        Obsolescence = null,
                        Profile = GetProfile(debtorGroup).GetValueOrDefault(DefaultProfile)
                    });

                    foreach (var voucher in debtorGroup.OrderBy(v => v.NumberFormatted, _comparer))
                    {
                        // The description falls back from Text, to non-empty line texts joined
                        // with ", ", to DefaultText. PaymentDueDays counts whole days between the
                        // dates and ignores time of day; a due date 30 days after the invoice date
                        // gives 30. The record keeps only values from 1 to 99 and writes 0
                        // otherwise.
                        records.Add(new PredatorCollectionInvoiceRecord
                        {
                            InvoiceDescription = voucher.Text.GetValueOrDefault(() => voucher.Lines == null ? null : string.Join(", ", voucher.Lines.Select(l => l.Text).Where(text => !text.IsNullOrEmpty()))).GetValueOrDefault(DefaultText),
                            InvoiceNumber = (voucher.VoucherType.IsInvoiceOrUnspecified() ? voucher.GetDisplayNumber() : voucher.InvoiceNumber),
                            InvoiceDate = voucher.Date,
                            PaymentDueDays = (int)(voucher.DateDue.GetValueOrDefault(voucher.Date).Date - voucher.Date.Date).TotalDays,
                            InterestType = null,
                            InterestRate = null,
                            InterestCalculationStopDate = null,
                            Amount = voucher.Amount,
                            Remainder = GetRemainder(voucher),
                            InterestAmount = null,
                            InterestStartDate = voucher.DateDue.GetValueOrDefault(voucher.Date),
                            ProjectOrDepartmentNumber = voucher.ProjectCode.GetValueOrDefault(voucher.DepartmentCode),
                            VatAmount = null,
                            Currency = voucher.Currency.GetValueOrDefault(DefaultCurrency),
                            Kid = voucher.Kid
                        });
                    }
                }
            }

            // WriteLine(object) writes each record's ToString text. Disposing the writer also
            // closes the caller's stream.
            using (var writer = new StreamWriter(stream, Predator.Encoding))
            {
                foreach (var record in records)
                {
                    writer.WriteLine(record);
                }
            }
        }

        /// <summary>
        /// The priority is organisation number, then person number, then the birth-date property. A
        /// birth date of 2 January 1990 yields "02019000000". Its five trailing zeros are what the
        /// reader checks to recover the date.
        /// </summary>
        private static string GetIdentityNumber(IDebtor debtor)
        {
            if (debtor.OrganisationNumber.IsNotNullOrEmpty())
                return debtor.OrganisationNumber;

            if (debtor.PersonNumber.IsNotNullOrEmpty())
                return debtor.PersonNumber;

            var birthDate = debtor.Properties.TryGet("Debtor.BirthDate").ParseDateNullable(CultureInfo.InvariantCulture);
            if (birthDate.HasValue)
                return birthDate.Value.ToString("ddMMyy") + "00000";

            return null;
        }

        /// <summary>
        /// The product code MostFrequent picks from the vouchers' "Predator.CollectionProductCode"
        /// properties overrides DefaultProduct. Empty codes are ignored.
        /// </summary>
        private PredatorCollectionProduct GetProduct(IEnumerable<IVoucher> debtorGroup)
        {
            var product = DefaultProduct ?? PredatorCollectionProduct.Collection;
            var productCodes = debtorGroup.Select(v => v.Properties.TryGet("Predator.CollectionProductCode")).Where(c => !c.IsNullOrEmpty()).ToReadOnlyCollection();
            if (productCodes.Any())
            {
                product = PredatorCollectionProductCodes.ToEnumValue(productCodes.MostFrequent());
            }

            return product;
        }

        /// <summary>
        /// A zip longer than 7 characters loses its spaces first. If it is still too long, it is
        /// moved in front of the city and replaced by "0000". For example, zip "1234-5678" with
        /// city "Town" becomes zip "0000" and city "1234-5678 Town". A null zip stays null.
        /// </summary>
        private static (string Zip, string City) GetZipAndCity(IAddress address)
        {
            var zip = address.ZipCode.RemoveControlCharacters();
            var city = address.City;
            if (zip?.Length > 7)
                zip = zip.Replace(" ", "");
            if (zip?.Length > 7)
            {
                city = zip + " " + city;
                zip = "0000";
            }

            return (Zip: zip, City: city);
        }

        /// <summary>
        /// With the flag on, Amount 100 and remainder 120 gives 100. A non-positive Amount always
        /// keeps the voucher's own remainder.
        /// </summary>
        public decimal GetRemainder(IVoucher voucher)
            => UseInvoiceAmountIfRemainderIsGreater && voucher.GetRemainder() > voucher.Amount && voucher.Amount > 0 ? voucher.Amount : voucher.GetRemainder();

        /// <summary>
        /// The first non-empty "Predator.Profile" property in the group wins. Otherwise the value
        /// comes from ProfileField.
        /// </summary>
        public string GetProfile(IGrouping<IDebtor, IVoucher> debtorgroup)
        {
            var debtorProfile = debtorgroup.Select(d => d.Properties.TryGet("Predator.Profile")).FirstOrDefault(p => p.IsNotNullOrEmpty());
            if (debtorProfile.IsNotNullOrEmpty())
                return debtorProfile;
            
            if (ProfileField == 0)
                return null;

            // TrySingleNotNullOrWhiteSpace is applied to the group's department codes.
            if (ProfileField == PredatorProfileFieldMapping.DepartmentCode)
                return debtorgroup.TrySingleNotNullOrWhiteSpace(v => v.DepartmentCode);

            throw new Exception(ProfileField + " is not supported");
        }

        /// <summary>
        /// If any voucher has a "Predator.Reference2" property, the first non-null value among them
        /// is returned.
        /// </summary>
        public string GetReference2(IGrouping<IDebtor, IVoucher> debtorgroup)
        {
            if (debtorgroup.Any(d => d.Properties.ContainsKey("Predator.Reference2")))
                return debtorgroup.Select(d => d.Properties.TryGet("Predator.Reference2")).First(p => p != null);

            if (Reference2Field == 0)
                return null;

            // Uses the Kid of the latest-dated voucher that has a Kid.
            if (Reference2Field == PredatorDebtorReference2FieldMapping.Kid)
                return debtorgroup.Where(v => !v.Kid.IsNullOrEmpty()).OrderBy(v => v.Date).LastOrDefault()?.Kid;

            // Joins the distinct non-blank texts, compared case-insensitively, with ", ". The
            // result is then passed to MaxLength with a limit of 14.
            if (Reference2Field == PredatorDebtorReference2FieldMapping.Text)
                return string.Join(", ", debtorgroup.Select(v => v.Text).Distinct(StringComparer.InvariantCultureIgnoreCase).Where(t => !t.IsNullOrWhiteSpace())).MaxLength(14, false, "");

            throw new Exception(Reference2Field + " is not supported");
        }
    }
}
