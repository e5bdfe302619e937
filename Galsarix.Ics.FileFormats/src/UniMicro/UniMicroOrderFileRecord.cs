/*
 * Represents one order row of a UniMicro file, a record of 30 fields accessed by index through the
 * base record, and exposes it as a voucher, as its own debtor and as that debtor's address. Typed
 * properties convert each field on read and format or limit it on write, and interface members
 * either map onto those properties or return null. Child order lines are kept in the Lines list,
 * which IVoucher.Lines hands out as invoice lines. The free-text delivery address is turned into
 * an IAddress only when it is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class UniMicroOrderFileRecord : UniMicroFileRecord, IVoucher, IDebtor, IAddress
    {
        private readonly AddressExtractor _addressExtractor;
        private const int FIELDS = 30;

        /// <summary>
        /// Only this constructor sets the address extractor and the Lines list. Records made from a
        /// parsed line leave both null, so IVoucher.DeliveryAddress uses a default extractor and
        /// Lines would be null.
        /// </summary>
        public UniMicroOrderFileRecord(AddressExtractor addressExtractor, int lineNumber) : base(lineNumber, FIELDS, UniMicroAccountingFileRecordType.Order)
        {
            _addressExtractor = addressExtractor;
            Lines = new List<UniMicroOrderLineFileRecord>();
            // Fields 13, 18 and 19 have no property in this class, so a new record sets them to
            // empty text here.
            this[13] = "";
            this[18] = "";
            this[19] = "";
        }
        public UniMicroOrderFileRecord(int lineNumber, string line, char separator) : base(lineNumber, line, separator)
        {
        }

        public int OrderNumber { get => this[1].ToInt32(); set => this[1] = value.ToString(); }
        /// <summary>
        /// Uses the same padding as the invoice line's customer number: "42" is stored as
        /// "0000000042".
        /// </summary>
        public string CustomerNumber { get => this[2]; set => this[2] = value.MaxLength(10, false, "").PadLeft(10, '0'); }
        /// <summary>
        /// Stored as the enum's integer value written as text, and cast back from the parsed
        /// integer on read.
        /// </summary>
        public UniMicroInvoiceStatus Status { get => (UniMicroInvoiceStatus)this[3].ToInt32(); set => this[3] = ((int)value).ToString(); }
        public decimal? Rounding => null;
        public decimal Amount { get => this[4].ToDecimal(); set => Set(4, value); }
        public decimal? Remainder => null;
        public decimal? VatAmount { get => this[5].ToDecimalNullable(); set => Set(5, value); }
        public int? SalesPersonNumber { get => this[6].ToInt32Nullable(); set => Set(6, value); }
        public decimal ContributionMargin { get => this[7].ToDecimal(); set => Set(7, value); }
        /// <summary>
        /// The name, street, zip and city setters each pass the value through MaxLength with the
        /// length allowed for that field: 30, 25, 25, 6 and 25.
        /// </summary>
        public string CustomerName { get => this[8]; set => this[8] = value.MaxLength(30, false, ""); }
        public string Address1 { get => this[9]; set => this[9] = value.MaxLength(25, false, ""); }
        public string Address2 { get => this[10]; set => this[10] = value.MaxLength(25, false, ""); }
        public string ZipCode { get => this[11]; set => this[11] = value.MaxLength(6, false, ""); }
        public string City { get => this[12]; set => this[12] = value.MaxLength(25, false, ""); }

        public DateTime OrderDate { get => GetDate(14); set => Set(14, value); }
        public DateTime? DeliveryDate { get => GetDate(15); set => Set(15, value); }
        public decimal? NetAmount { get => this[16].ToDecimalNullable(); set => Set(16, value); }
        public decimal VatPercentage { get => this[17].ToDecimal(); set => Set(17, value); }
        public string Country { get => this[20]; set => this[20] = value; }
        public string OurReference { get => this[21]; set => this[21] = value; }
        public string YourReference { get => this[22]; set => this[22] = value; }
        public string Text { get => this[23]; set => this[23] = value; }
        /// <summary>
        /// Department and project numbers are parsed with the invariant culture, and IVoucher turns
        /// them back into invariant text for DepartmentCode and ProjectCode.
        /// </summary>
        public int? DepartmentNumber { get => this[24].ToInt32Nullable(CultureInfo.InvariantCulture); set => Set(24, value); }
        public decimal? HighVat { get => this[25].ToDecimalNullable(); set => Set(25, value); }
        public decimal? LowVat { get => this[26].ToDecimalNullable(); set => Set(26, value); }
        public string DeliveryAddress { get => this[27]; set => this[27] = value; }
        public string Requisition { get => this[28]; set => this[28] = value; }
        public int? ProjectNumber { get => this[29].ToInt32Nullable(CultureInfo.InvariantCulture); set => this[29] = value.ToInvariantCultureString(); }

        public List<UniMicroOrderLineFileRecord> Lines { get; set; }
        /// <summary>
        /// As a voucher the record is numbered by OrderNumber, and InvoiceNumber reuses that same
        /// formatted order number.
        /// </summary>
        long IIntegerNumbered.Number => OrderNumber;
        string INumberedFormatted.NumberFormatted => OrderNumber.ToInvariantCultureString();
        DateTime IDated.Date => OrderDate;
        IDebtor IVoucher.Debtor { get => this; }
        string IVoucher.InvoiceNumber => ((INumberedFormatted)this).NumberFormatted;
        public string SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        /// <summary>
        /// The delivery address text in field 27 is parsed anew on every access, so a change to
        /// DeliveryAddress shows up on the next read.
        /// </summary>
        IAddress IVoucher.DeliveryAddress => (_addressExtractor ?? new AddressExtractor()).Extract(DeliveryAddress, false);
        string IVoucher.Currency => null;
        DateTime? IVoucher.DateDue => null;
        DateTime? IVoucher.DeliveryDate => DeliveryDate;
        string IVoucher.DebtorReference => YourReference;
        decimal? IVoucher.VatAmount => VatAmount;
        decimal? IVoucher.NetAmount => NetAmount;
        decimal IVoucher.Amount => Amount;
        string IVoucher.Kid => null;
        string IVoucher.Text => Text;
        string IVoucher.SalesPerson => SalesPersonNumber.ToInvariantCultureString();
        public string Department => null;
        public string ProjectName => null;
        string IVoucher.LanguageCode => null;
        string IVoucher.BankAccountNumber => null;
        string IVoucher.CreditorBankAccountNumber => null;
        string IVoucher.CreditInvoiceNumber => null;
        bool? IVoucher.CashInvoice => null;
        /// <summary>
        /// As debtor the record is its own party: Name is the customer name and IDebtor.Address
        /// returns this record, so street, zip and city come from fields 9 to 12.
        /// </summary>
        public string Name => CustomerName;

        string IDebtor.Title => null;

        string IDebtor.FirstName => null;

        string IDebtor.LastName => null;

        IAddress IDebtor.Address => this;
        string IActor.Email => null;

        string IActor.PrivatePhone => null;

        string IActor.Phone => null;

        string IActor.CellPhone => null;
        string IDebtor.CustomerGroup => null;
        bool? IDebtor.NoMonitoring => null;

        public string DebtorReference => null;

        string IActor.OrganisationNumber => null;

        string IActor.PersonNumber => null;
        bool? IVoucher.NoMonitoring => null;
        /// <summary>
        /// Hands out the same list instance, so lines added to Lines later are seen by anyone
        /// enumerating it afterwards; for a record made from a parsed line this is null.
        /// </summary>
        IEnumerable<IInvoiceLine> IVoucher.Lines => Lines;
        IEnumerable<ITotalLine> IVoucher.Totals => null;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;

        IAttachment IVoucher.PrintedInvoice => null;

        public IEnumerable<IAttachment> Attachments => null;

        public IEnumerable<ICashPayment> CashPayments => null;

        public VoucherType VoucherType => VoucherType.Order;

        public string VoucherTypeCode => null;
        /// <summary>
        /// INumbered.Number is the debtor's number and returns CustomerNumber, unlike
        /// IIntegerNumbered.Number, which gives the order number.
        /// </summary>
        string INumbered.Number => CustomerNumber;
        /// <summary>
        /// The address view reports no country even though the public Country property holds field
        /// 20.
        /// </summary>
        string IAddress.Country => null;
        string IAddress.CountryCode => null;

        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        string IVoucher.OrderNumber => null;
        string IVoucher.DepartmentCode => DepartmentNumber.ToInvariantCultureString();
        string IVoucher.ProjectCode => ProjectNumber.ToInvariantCultureString();
        IReadOnlyDictionary<string, string> IDebtor.Properties => null;
        IReadOnlyDictionary<string, string> IVoucher.Properties => null;
    }
}
