/*
 * Read-only view of one semicolon-separated Movex export line, presented as a voucher. The raw
 * text is kept for GetText and is also parsed into fields. Every property parses its field on each
 * access, so a bad number or date throws when read, not at construction. The voucher interface
 * returns null for most members. Date, amount, type, reference and debtor are derived from the
 * parsed fields, and the debtor's address comes from the AddressExtractor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Movex
{
    internal class MovexCsvRecord : IVoucher, INumberedFormattedAndDated
    {
        private readonly CsvLine _csv;
        private readonly string _line;
        private readonly AddressExtractor _addressExtractor;

        public MovexCsvRecord(int number, string line, AddressExtractor addressExtractor)
        {
            _line = line;
            _addressExtractor = addressExtractor;
            _csv = new CsvLine(number, line, ";", ';', "\"");
        }

        public int LineNumber => _csv.LineNumber;

        public string GetText()
        {
            return _line;
        }

        public short MovexCompanyNumber => _csv[0].ToInt16();
        public string MovexDivision => _csv[1];
        public short Year => _csv[2].ToInt16();
        public int JournalNumber => _csv[3].ToInt32();
        public long JournalSerialNumber => _csv[4].ToInt64();
        public MovexTransactionType TransactionType => (MovexTransactionType)_csv[5].ToInt16();
        public int VoucherNumber => _csv[6].ToInt32();
        /// <summary>
        /// Expects exactly eight digits in year-month-day order, and any other form throws
        /// FormatException. The period field below takes six digits and always yields day 1.
        /// </summary>
        public DateTime VoucherDate => DateTime.ParseExact(_csv[7], "yyyyMMdd", CultureInfo.InvariantCulture);
        public DateTime VoucherPeriod => DateTime.ParseExact(_csv[8], "yyyyMM", CultureInfo.InvariantCulture);
        public string Account => _csv[9];
        public string Department => _csv[10];
        public string ArticleGroup => _csv[11];
        public string ProjectName => _csv[12];
        public string Campaign => _csv[13];
        public string Dim6 => _csv[14];
        public string Dim7 => _csv[15];
        public string Text => _csv[16];
        /// <summary>
        /// Invariant parsing treats a period as the decimal point and a comma as a thousands
        /// separator, so "1,234.50" reads as 1234.50.
        /// </summary>
        public decimal BookedAmount => decimal.Parse(_csv[17], CultureInfo.InvariantCulture);
        public decimal CurrencyAmount => decimal.Parse(_csv[18], CultureInfo.InvariantCulture);
        public string Currency => _csv[19];
        public decimal CurrencyRate => decimal.Parse(_csv[20], CultureInfo.InvariantCulture);
        public short VatCode => _csv[21].ToInt16();
        public short VatAccountType => _csv[22].ToInt16();
        public decimal VatAmount => decimal.Parse(_csv[23], CultureInfo.InvariantCulture);
        public decimal VatRate => decimal.Parse(_csv[24], CultureInfo.InvariantCulture);
        public string BaseCountryCode => _csv[25];
        public string FromToCountryCode => _csv[26];
        /// <summary>
        /// Leading zeros are dropped, so "000123" becomes "123", and a field of only zeros becomes
        /// an empty string.
        /// </summary>
        public string Payer => _csv[27].TrimStart('0');
        public string Customer => _csv[28].TrimStart('0');
        public string InvoiceNumber => _csv[29].TrimStart('0');
        public short InvoiceYear => _csv[30].ToInt16();
        /// <summary>
        /// A null or empty field yields null instead of throwing; the due date and payment date use
        /// the same rule.
        /// </summary>
        public DateTime? InvoiceDate =>
            _csv[31] is {} v && !string.IsNullOrEmpty(v) ? DateTime.ParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture) : default(DateTime?);

        public DateTime? DateDue =>
            _csv[32] is {} v && !string.IsNullOrEmpty(v) ? DateTime.ParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture) : default(DateTime?);

        public string PaymentTerm => _csv[33];
        public string CashDiscountTerm => _csv[34];
        public string PaymentMethod => _csv[35];
        public string CustomerGroup => _csv[36];

        public DateTime? PaymentDate =>
            _csv[37] is {} v && !string.IsNullOrEmpty(v) ? DateTime.ParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture) : default(DateTime?);

        public string ExternalCustomerNumber => _csv[38];
        public string Kid => _csv[39];

        public string DebtorName => _csv[40];
        /// <summary>
        /// Leading commas and periods are stripped, so ",.abc" becomes "abc".
        /// </summary>
        public string Address1 => _csv[41].TrimStart(',', '.');
        public string Address2 => _csv[42];
        public string Address3 => _csv[43];
        public string Address4 => _csv[44];
        public string PostalCode => _csv[45];
        public string Phone1 => _csv[46];
        public string Phone2 => _csv[47];
        public string OrganisationNumber => _csv[48];
        public string FaxNumber => _csv[49];
        public string YourReference => _csv[50];
        public decimal CreditLimit => decimal.Parse(_csv[51], CultureInfo.InvariantCulture);
        public string InvoiceGroup => _csv[52];
        public string SeparateInvoices => _csv[53];
        public string MergedInvoice => _csv[54];
        public decimal GrossBookedAmount => decimal.Parse(_csv[55], CultureInfo.InvariantCulture);

        // IVoucher
        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        string IVoucher.OrderNumber => null;
        long IIntegerNumbered.Number => InvoiceNumber.GetNumber(true);
        string INumberedFormatted.NumberFormatted => InvoiceNumber;
        /// <summary>
        /// Prefers the invoice date and falls back to the voucher date when the invoice date field
        /// is empty.
        /// </summary>
        DateTime IDated.Date => InvoiceDate.GetValueOrDefault(VoucherDate).GetValueOrDefault(DateTime.Today);
        IDebtor IVoucher.Debtor
        {
            get
            {
                // A new address is built on every read: the four address lines are joined and
                // passed to the extractor. The extractor's result is then overridden by the debtor
                // name, and by the country code and postal code when those fields are non-empty.
                var address = _addressExtractor.Extract(Address1.Append(Address2).Append(Address3).Append(Address4))
                                               .AsAddress();
                address.Name = DebtorName;
                if (!string.IsNullOrEmpty(FromToCountryCode))
                    address.CountryCode = FromToCountryCode;
                if (!string.IsNullOrEmpty(PostalCode))
                    address.ZipCode = PostalCode;
                // The phone comes from the first phone field, or from the second when the first
                // has no value.
                return new Debtor
                {
                  Number = Customer,
                  Name = DebtorName,
                  Address = address,
                  Phone = Phone1.GetValueOrDefault(Phone2),
                  CustomerGroup = CustomerGroup,
                  OrganisationNumber = OrganisationNumber,
                };
            }
        }

        /// <summary>
        /// Only customer-ledger invoice lines become invoices or credit notes, decided by the sign
        /// of the currency amount. Zero counts as an invoice and -250.00 as a credit note, and
        /// every other transaction type is General.
        /// </summary>
        VoucherType IVoucher.VoucherType => TransactionType == MovexTransactionType.CustomerLedgerInvoice ? CurrencyAmount >= 0 ? VoucherType.Invoice : VoucherType.CreditNote : VoucherType.General;
        string IVoucher.VoucherTypeCode => null;
        string IVoucher.SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        IAddress IVoucher.DeliveryAddress => null;
        DateTime? IVoucher.DeliveryDate => null;
        /// <summary>
        /// Field 50 supplies the debtor reference.
        /// </summary>
        string IVoucher.DebtorReference => YourReference;
        decimal? IVoucher.VatAmount => null;
        decimal? IVoucher.NetAmount => null;
        decimal? IVoucher.Rounding => null;
        /// <summary>
        /// The voucher amount is the currency amount (field 18), not the booked amount (field 17).
        /// </summary>
        decimal IVoucher.Amount => CurrencyAmount;

        decimal? IVoucher.Remainder => null;
        string IVoucher.SalesPerson => null;
        string IVoucher.DepartmentCode => null;
        string IVoucher.ProjectCode => null;
        string IVoucher.LanguageCode => null;
        string IVoucher.BankAccountNumber => null;
        string IVoucher.CreditorBankAccountNumber => null;
        string IVoucher.CreditInvoiceNumber => null;
        bool? IVoucher.CashInvoice => null;
        bool? IVoucher.NoMonitoring => null;
        IEnumerable<IInvoiceLine> IVoucher.Lines => null;
        IEnumerable<ITotalLine> IVoucher.Totals => null;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;
        IAttachment IVoucher.PrintedInvoice => null;
        public IEnumerable<IAttachment> Attachments => null;
        public IEnumerable<ICashPayment> CashPayments => null;
        public IReadOnlyDictionary<string, string> Properties => null;
    }
}
