/*
 * Reads a Norwegian SAF-T financial XML stream and turns its general ledger lines into vouchers.
 * Read deserializes the whole document and converts every master customer to a debtor with
 * ToDebtor. For each journal, it then flattens all transactions into LedgerTransaction objects
 * through the two ToLedgerTransactions overloads. Those lines are grouped by voucher number and
 * currency. Each group becomes one Voucher, whose debtor, dates, amount and type come from its
 * single debtor line when there is one. The header's country and currency codes are read once and
 * passed through every conversion, and ReadAllTransactions decides which vouchers are returned.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    /// <summary>
    /// Both attributes are class metadata: a display label and the XML input format. Nothing in
    /// Read consults them.
    /// </summary>
    [DisplayName("SAF-T Norwegian Financial File Reader")]
    [FileFormatType(FileFormatType.Xml)]
    public class StandardAuditFileTaxationNorwegianFinancialFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// ToDebtor passes this to IfNotNullOrDefault for each contact person's first and last
        /// name.
        /// </summary>
        public const string DefaultValueContactPerson = "NotAvailable";

        /// <summary>
        /// Being a bool, this is false unless set. In that case only vouchers whose type passes
        /// IsInvoice are returned.
        /// </summary>
        [Description("When not activated, only invoices and credit notes will be read")]
        public bool ReadAllTransactions { get; set; }

        /// <summary>
        /// Works eagerly: the whole stream is deserialized before any voucher is built, and the
        /// finished list is returned. A failure anywhere therefore ends the read with no partial
        /// result.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Element names and namespaces come from the XmlElement attributes on the model
            // classes. An element in another namespace is not bound, and its property keeps its
            // null or default value.
            var serializer = new XmlSerializer(typeof(StandardAuditFileTaxationNorwegianFinancialAuditNorwegianFinancialFile));
            var result = (StandardAuditFileTaxationNorwegianFinancialAuditNorwegianFinancialFile) serializer.Deserialize(stream);

            // Checked first because the header supplies the currency and country codes that every
            // later conversion needs.
            if (result?.Header == null)
            {
                throw new NullReferenceException("Header must be set");
            }

            var defaultCurrency = result.Header.DefaultCurrencyCode;
            // ToDebtor rejects a null code and ToLedgerTransactions repeats the two-letter check.
            // A header country that fails IfLengthEquals therefore stops the read once customers
            // or lines are converted.
            var creditorCountryCode = result.Header.AuditFileCountry.IfLengthEquals(length: 2);

            // Debtors are built once, up front, and reused for every line lookup. A missing
            // MasterFiles or Customers element makes this member chain throw a
            // NullReferenceException.
            IReadOnlyList<IDebtor> debtors = result.MasterFiles
                                                  .Customers.Customer
                                                  .Select(c => ToDebtor(c, creditorCountryCode))
                                                  .ToReadOnlyList();

            var vouchers = new List<IVoucher>();

            // Vouchers are formed per journal, so lines that share a reference number in two
            // different journals end up in two separate vouchers.
            foreach (var journal in result.GeneralLedgerEntries.Journals)
            {
                // Lines are grouped across the journal's transactions by reference number
                // and currency. Currency is always the header default, so in practice the key is
                // the reference number alone.
                var voucherGroups = ToLedgerTransactions(journal.Transaction, debtors, creditorCountryCode, defaultCurrency)
                                           .GroupBy(l => new {l.VoucherNumber, l.Currency});
                // Enumerating the groups is what runs the lazy ToLedgerTransactions iterator, so
                // its argument checks and line conversions happen here, not at the call above. A
                // journal with an empty transaction list yields no groups and never runs those
                // checks.
                foreach (var voucherGroup in voucherGroups)
                {
                    // Materialized once because it is counted and then read again below.
                    var debitorTransactions = voucherGroup.DebtorTransactions().ToReadOnlyCollection();

                    // A group with two or more debtor lines fails the whole read instead of being
                    // skipped.
                    if (debitorTransactions.Count() > 1)
                    {
                        throw new NotSupportedException("More than one debtor transaction per journal is currently not supported");
                    }

                    // This is null when the group has no debtor line, and every ?. and ?? below
                    // then falls back to group-wide values.
                    var debitorTransaction = debitorTransactions.SingleOrDefault();
                    // Example: a group with debit lines of 100 and 25 and no debtor line gets
                    // Amount 125, the earliest line date, no due date and type Miscellaneous. With
                    // a debtor line, Amount is that line's GetAmount; a positive amount gives
                    // Invoice, and zero or negative gives CreditNote. All lines of the group, the
                    // debtor line included, go into LedgerTransactions.
                    var v = new Voucher
                            {
                                NumberFormatted = voucherGroup.Key.VoucherNumber,
                                Debtor = debitorTransaction?.Debtor.AsDebtor(),
                                Date = debitorTransaction?.Date ?? voucherGroup.Min(l => l.Date),
                                DateDue = debitorTransaction?.DateDue,
                                Amount = debitorTransaction?.GetAmount() ?? voucherGroup.Sum(l => l.Debit),
                                Currency = voucherGroup.Key.Currency,
                                Kid = debitorTransaction?.Kid,
                                Text = debitorTransaction?.Text,
                                VoucherType = debitorTransaction == null
                                                  ? VoucherType.Miscellaneous
                                                  : debitorTransaction.GetAmount() > 0M
                                                      ? VoucherType.Invoice
                                                      : VoucherType.CreditNote,
                                LedgerTransactions = voucherGroup.ToArray()
                            };

                    // The voucher is fully built before this test, which only decides whether it
                    // is kept.
                    if (ReadAllTransactions || v.VoucherType.IsInvoice())
                    {
                        vouchers.Add(v);
                    }
                }
            }

            return vouchers;
        }

        /// <summary>
        /// Flattens every transaction of a journal into one lazy sequence of lines in file order. A
        /// null transaction list makes SelectMany throw an ArgumentNullException at once.
        /// </summary>
        private static IEnumerable<LedgerTransaction> ToLedgerTransactions(IEnumerable<StandardAuditFileTaxationNorwegianFinancialTransaction> transactions,
                                                                           IReadOnlyList<IDebtor> debtors,
                                                                           string creditorCountryCode,
                                                                           string defaultCurrency) =>
            transactions.SelectMany(transaction => ToLedgerTransactions(transaction, debtors, creditorCountryCode, defaultCurrency));

        /// <summary>
        /// This is an iterator, so nothing in it, the guard clauses included, runs until the caller
        /// enumerates. The checks are repeated for every transaction.
        /// </summary>
        private static IEnumerable<LedgerTransaction> ToLedgerTransactions(StandardAuditFileTaxationNorwegianFinancialTransaction transaction,
                                                                           IReadOnlyList<IDebtor> debtors,
                                                                           string creditorCountryCode,
                                                                           string defaultCurrency)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // Throws ArgumentNullException whenever IfLengthEquals with length 3 gives null. A
            // header currency that fails that check ends the read at the first transaction.
            if (defaultCurrency.IfLengthEquals(length: 3) == null)
            {
                throw new ArgumentNullException(nameof(defaultCurrency));
            }

            if (creditorCountryCode.IfLengthEquals(length: 2) == null)
            {
                throw new ArgumentNullException(nameof(creditorCountryCode));
            }

            // Each line yields exactly one LedgerTransaction, so the line count is preserved. A
            // transaction whose Line list is null throws a NullReferenceException here.
            foreach (var line in transaction.Line)
            {
                // A non-empty CustomerID marks a customer line. Such a line takes CustomerID as
                // its account number and is matched to a debtor, while other lines use AccountID.
                var isDebtorLine = line.CustomerID.IsNotNullOrEmpty();
                // The lookup compares debtor Number, which ToDebtor fills from the customer's
                // CustomerID.
                var debtor = isDebtorLine
                                 ? debtors.TrySingle(d => d.Number == line.CustomerID)?.AsDebtor()
                                 : null;

                // Missing amount elements count as 0. The tax percentage becomes a fraction before
                // the rate lookup: 25 becomes 0.25, and a line without TaxInformation uses 0.
                // SystemEntryDate serves as both line date and rate date. DueDate is copied even
                // when its element was absent, which leaves DateTime.MinValue.
                yield return new LedgerTransaction
                             {
                                 LedgerType = isDebtorLine ? LedgerType.Debtor : LedgerType.GeneralLedger,
                                 AccountNumber = isDebtorLine ? line.CustomerID : line.AccountID,
                                 Debtor = debtor,
                                 Text = line.Description,
                                 Credit = line.CreditAmount?.Amount ?? 0M,
                                 Debit = line.DebitAmount?.Amount ?? 0M,
                                 TaxCode = line.TaxInformation?.TaxCode,
                                 VatClass = VatRateMapping.GetVatRate((line.TaxInformation?.TaxPercentage ?? 0M) / 100M,
                                                                      transaction.SystemEntryDate,
                                                                      creditorCountryCode)
                                                          .ToVatClass(),
                                 Currency = defaultCurrency,
                                 VoucherNumber = line.ReferenceNumber,
                                 Kid = line.Cid,
                                 DateDue = line.DueDate,
                                 Date = transaction.SystemEntryDate
                             };
            }
        }

        /// <summary>
        /// Maps one master customer to a Debtor. The country code is the header country after its
        /// two-letter check and is used only as the address fallback.
        /// </summary>
        private static IDebtor ToDebtor(StandardAuditFileTaxationNorwegianFinancialCustomer customer, string defaultCountryCode)
        {
            if (customer == null)
            {
                throw new ArgumentNullException(nameof(customer));
            }

            if (defaultCountryCode == null)
            {
                throw new ArgumentNullException(nameof(defaultCountryCode));
            }

            var debtor = new Debtor
                         {
                             Number = customer.CustomerID,
                             OrganisationNumber = customer.RegistrationNumber,
                             Name = customer.Name
                         };

            // An Address is created even when the customer has no Address element. Its country
            // falls back to the header country when the customer gives none.
            debtor.Address = new Address
                             {
                                 Address1 = customer.Address?.StreetName,
                                 Address2 = customer.Address?.AdditionalAddressDetail,
                                 ZipCode = customer.Address?.PostalCode,
                                 City = customer.Address?.City,
                                 CountryCode = customer.Address?.Country ?? defaultCountryCode.IfLengthEquals(length: 2)
                             };
            // The ?. chain ends at null when Contact or ContactPerson is absent.
            // IfNotNullOrDefault is then never called, and the name stays null rather than
            // DefaultValueContactPerson.
            debtor.FirstName = customer.Contact?.ContactPerson?.FirstName.IfNotNullOrDefault(DefaultValueContactPerson);
            debtor.LastName = customer.Contact?.ContactPerson?.LastName.IfNotNullOrDefault(DefaultValueContactPerson);
            debtor.Email = customer.Contact?.Email;
            debtor.Phone = customer.Contact?.Telephone;

            return debtor;
        }
    }
}
