using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.FileFormats.PrinectBusinessManager
{
    // Designed for Prinect Business Manager 21. Also works for Business Manager 20.
    //
    // Does not include headers or footers. Assumes that each file contains only one voucher (INVOICETRANS only contains one row).
    // Designed for voucher imports. Might work for order imports, but this has not been tested.
    //
    // Documentation for Prinect Business Manager import format: https://partners.heidelberg.com/service/download/bdle0966/Prinect%20Business%20Manager/21.2/65_BestellUebergabe_CSV.zip
    //
    // CSV field index (starting with 0):
    //
    // 0:  Business Manager - Order number                   8c                              (not nullable)
    // 1:  Invoice date                                      dd.mm.yyyy
    // 2:  Due date                                          dd.mm.yyyy
    // 3:  Customer's purchase order number                  8c
    // 4:  Customer's purchase order date                    dd.mm.yyyy
    // 5:  Customer number                                   20c
    // 6:  Company name                                      90c
    // 7:  Organization number                               20c
    // 8:  Email                                             100c
    // 9:  Phone number                                      40c
    // 10: Invoice address - address to street               35c
    // 11: Invoice address - address to street 2             35c
    // 12: Invoice address - postal code                     9c
    // 13: Invoice address - city                            35c
    // 14: Invoice address - country code                    2c (ISO 3166-1-alpha-2)
    // 15: Contact person's first name                       35c
    // 16: Contact person's last name                        35c
    // 17: Customer's reference number                       35c
    // 18: Department number                                 12c
    // 19: Site                                              100c
    // 20: Project number                                    15c
    // 21: Project name                                      35c
    // 22: Comments of job                                   No limit specified
    // 23: Currency code                                     3c
    // 24: Delivery date                                     Number of days since 1900-01-01 (serial number format)
    // 25: Delivery address - address to street              35c
    // 26: Delivery address - address to street 2            35c
    // 27: Delivery address - postal code                    9c
    // 28: Delivery address - city                           35c
    // 29: Product ID                                        25c
    // 30: Item text                                         40c
    // 31: Product description                               No limit specified
    // 32: Unit price                                        Specify using a minimum of 2 decimals
    // 33: Job quantity                                      Specify using a minimum of 2 decimals
    // 34: Discount (%)                                      Specify using a minimum of 0 and up to 2 decimals
    // 35: Amount Excluding Tax                              Specify using a minimum of 0 decimals and a maximum of 2 decimals. The sum must match the total of the list price for this amount minus discount.
    // 36: Amount of tax                                     Specify using a minimum of 0 decimals and a maximum of 2 decimals.
    // 37: Rounding                                          Specify using a minimum of 0 decimals and a maximum of 2 decimals.
    // 38: VAT code                                          Must correspond to a code in PBM's VAT code register. Blank allowed. If no value is specified, PBM uses the registered default.
    // 39: Account number                                    Format: NNN-NN, where N can be a number from 0 to 9. If this is left blank, PBM's default approach is used. This field can only contain up to 6 characters
    // 40: Bank account thru pay slip (remittance form) 2    1n                              map to 2 in import package                                                          remittance form. 4n
    // 41: Invoice, Credit note                              35c                             map to "Credit note" in import package
    // 42: Product or Job                                    1c                              map to "P"/"J" in import package
    // 43: Invoice credited                                                                  the invoice a credit note credits

    public class PrinectBusinessManagerRecord : CsvLine, IVoucher, INumberedFormattedAndDated, IInvoiceLine
    {
        /// <summary>
        /// The separator is passed both as a string and as a char, because the base class takes
        /// each form for this constructor.
        /// </summary>
        public PrinectBusinessManagerRecord(int number, string line) : base(number, line, ";", ';')
        {
        }
        /// <summary>
        /// This creates an empty record with 44 fields, one more than the highest index (43) that
        /// this class reads or writes.
        /// </summary>
        public PrinectBusinessManagerRecord(int number) : base(number, 44, ';')
        {
        }
        public PrinectBusinessManagerRecord(int number, IEnumerable<string> csv) : base(number, csv, ';')
        {
        }

        /// <summary>
        /// Amounts use a comma as the decimal separator. Format "N" writes two decimals, so 12.5 is
        /// written as "12,50".
        /// </summary>
        public static NumberFormatInfo NumberFormat { get; } = new NumberFormatInfo() { NumberDecimalDigits = 2, NumberDecimalSeparator = ",", NumberGroupSeparator = "", NegativeSign = "-" };

        /// <summary>
        /// Dates in fields 1, 2 and 4 are written in day.month.year form, for example 31.01.2024.
        /// </summary>
        protected override string DateFormat => "dd.MM.yyyy";

        public string VoucherNumber
        {
            // VoucherNumber is parsed as an integer in IIntegerNumbered.Number. A value that is
            // not numeric fails there, not here.
            get => this[0].IfNotNullOrZero();
            set => this[0] = value;
        }
        public DateTime InvoiceDate
        {
            get => GetDate(1);
            set => SetDate(1, value);
        }
        public DateTime? DueDate
        {
            get => GetDateNullable(2);
            set => SetDate(2, value);
        }
        public string OrderNumber
        {
            get => this[3].IfNotNullOrZero();
            set => this[3] = value;
        }
        public DateTime? OrderDate
        {
            get
            {
                // An order date that cannot be parsed is treated as absent, so a malformed field 4
                // does not stop the record from being read. Due date and invoice date have no such
                // fallback.
                try
                {
                    return GetDateNullable(4);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            set => SetDate(4, value);
        }
        public string InvoiceCustomerNumber
        {
            get => this[5].IfNotNullOrZero();
            set => this[5] = value;
        }
        public string InvoiceCustomerName
        {
            get => this[6].IfNotNullOrZero();
            set => this[6] = value;
        }
        public string InvoiceCustomerOrganisationNumber
        {
            get => this[7].IfNotNullOrZero();
            set => this[7] = value;
        }
        public string InvoiceCustomerEmail
        {
            get => this[8].IfNotNullOrZero();
            set => this[8] = value;
        }
        public string InvoiceCustomerPhone
        {
            get => this[9].IfNotNullOrZero();
            set => this[9] = value;
        }
        public string InvoiceCustomerAddressLine1
        {
            get => this[10].IfNotNullOrZero();
            set => this[10] = value;
        }
        public string InvoiceCustomerAddressLine2
        {
            get => this[11].IfNotNullOrZero();
            set => this[11] = value;
        }
        public string InvoiceCustomerPostalCode
        {
            get => this[12].IfNotNullOrZero();
            set => this[12] = value;
        }
        public string InvoiceCustomerCity
        {
            get => this[13].IfNotNullOrZero();
            set => this[13] = value;
        }
        public string InvoiceCustomerCountryCode
        {
            get => this[14].IfNotNullOrZero();
            set => this[14] = value;
        }
        public string InvoiceContactPersonFirstName
        {
            get => this[15].IfNotNullOrZero();
            set => this[15] = value;
        }
        public string InvoiceContactPersonLastName
        {
            get => this[16].IfNotNullOrZero();
            set => this[16] = value;
        }
        public string CustomerOrderNumber_ReferenceNumber
        {
            get => this[17].IfNotNullOrZero();
            set => this[17] = value;
        }
        public string DepartmentNumber
        {
            get => this[18].IfNotNullOrZero();
            set => this[18] = value;
        }
        public string Site
        {
            get => this[19].IfNotNullOrZero();
            set => this[19] = value;
        }
        public string ProjectNumber
        {
            get => this[20].IfNotNullOrZero();
            set => this[20] = value;
        }
        public string ProjectName
        {
            get => this[21].IfNotNullOrZero();
            set => this[21] = value;
        }
        public string OrderComments
        {
            get => this[22].IfNotNullOrZero();
            set => this[22] = value;
        }
        public string CurrencyCode
        {
            get => this[23].IfNotNullOrZero();
            set => this[23] = value;
        }
        public DateTime? DeliveryDate
        {
            get
            {
                // The delivery date is a day count from 1900-01-01. An unparsable, empty, zero or
                // negative count gives no date, so a written 0 reads back as null.
                var days = this[24].ToInt32NullableSafe();
                if (days is null or <= 0) return null;
                var serialDateCorrectionConstant = new DateTime(1900, 1, 1);
                // The count is added to 1900-01-01 as it stands, so 45000 gives 1900-01-01 plus
                // 45000 days.
                return serialDateCorrectionConstant.AddDays(days.Value);
            }
            // TotalDays can carry a fraction if the value has a time of day, for example 45000.5.
            // The getter then parses it back as an integer. A null date is written as "0", which
            // reads back as null.
            set => this[24] = (value?.Subtract(new DateTime(1900, 1, 1)).TotalDays.ToString(CultureInfo.InvariantCulture)) ?? (0.ToString());
        }
        public string DeliveryAddressLine1
        {
            get => this[25].IfNotNullOrZero();
            set => this[25] = value;
        }
        public string DeliveryAddressLine2
        {
            get => this[26].IfNotNullOrZero();
            set => this[26] = value;
        }
        public string DeliveryPostalCode
        {
            get => this[27].IfNotNullOrZero();
            set => this[27] = value;
        }
        public string DeliveryCity
        {
            get => this[28].IfNotNullOrZero();
            set => this[28] = value;
        }
        public string OrderLineProductId
        {
            get => this[29].IfNotNullOrZero();
            set => this[29] = value;
        }
        public string OrderLineProductName
        {
            get => this[30].IfNotNullOrZero();
            set => this[30] = value;
        }
        public string OrderLineDescription
        {
            get => this[31].IfNotNullOrZero();
            set => this[31] = value;
        }
        public decimal? OrderLineUnitPrice
        {
            get => this[32].ToDecimalNullable(NumberFormat);
            set => this[32] = value?.ToString("N", NumberFormat);
        }
        public decimal? OrderLineQuantity
        {
            get => this[33].ToDecimalNullable(NumberFormat);
            set => this[33] = value?.ToString("N", NumberFormat);
        }
        public decimal? OrderLineDiscount
        {
            get => this[34].ToDecimalNullable(NumberFormat);
            set => this[34] = value?.ToString("N", NumberFormat);
        }
        /// <summary>
        /// Credit notes negate the net, VAT and rounding amounts through AmountFactor, so a credit
        /// of "100,00" reads as -100. These three are read-only, so the sign is never written back.
        /// </summary>
        public decimal? OrderLineNetAmount => this[35].ToDecimalNullable(NumberFormat) * AmountFactor;
        public decimal? OrderLineVatAmount => this[36].ToDecimalNullable(NumberFormat) * AmountFactor;
        public decimal? OrderLineRounding => this[37].ToDecimalNullable(NumberFormat) * AmountFactor;
        public string OrderLineVatCode
        {
            get => this[38].IfNotNullOrZero();
            set => this[38] = value;
        }
        public string OrderLineSalesAccount
        {
            get => this[39].IfNotNullOrZero();
            set => this[39] = value;
        }
        public string BankAccountNumber
        {
            get => this[40].IfNotNullOrZero();
            set => this[40] = value;
        }
        public VoucherType VoucherType
        {
            // Only the exact text "Invoice" counts as a debit. Any other value, including an empty
            // field, reads as a credit.
            get => this[41].EqualText("Invoice") ? VoucherType.Debit : VoucherType.Credit;
            // The setter writes "Credit Note", which is not "Invoice", so it reads back as a
            // credit.
            set => this[41] = (value == VoucherType.Credit) ? "Credit Note" : "Invoice";
        }
        private decimal AmountFactor => VoucherType == VoucherType.Credit ? -1 : 1;
        public string InvoiceCredited
        {
            get => this[43].IfNotNullOrZero();
            set => this[43] = value;
        }
        public string ProductOrJob
        {
            get => this[42].IfNotNullOrZero();
            // A null value throws here, because ToUpperInvariant is called without a null check.
            set => this[42] = value.ToUpperInvariant();
        }
        // IVoucher implementation.
        string IVoucher.SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        /// <summary>
        /// The contact person's first and last names are joined to form the debtor reference.
        /// </summary>
        string IVoucher.DebtorReference => InvoiceContactPersonFirstName.AppendWord(InvoiceContactPersonLastName);
        decimal? IVoucher.VatAmount => null;
        decimal? IVoucher.NetAmount => null;
        string IVoucher.CreditorBankAccountNumber => null;
        /// <summary>
        /// A credit note's own number is reported as the credit invoice number. For a debit the
        /// value is null.
        /// </summary>
        string IVoucher.CreditInvoiceNumber => VoucherType == VoucherType.Credit ? VoucherNumber : null;
        bool? IVoucher.CashInvoice => null;
        bool? IVoucher.NoMonitoring => null;
        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        /// <summary>
        /// The voucher itself reports no lines. The line data is exposed through this same object's
        /// IInvoiceLine members.
        /// </summary>
        IEnumerable<IInvoiceLine> IVoucher.Lines => Array.Empty<IInvoiceLine>();
        IEnumerable<ITotalLine> IVoucher.Totals => null;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;
        string IVoucher.VoucherTypeCode => null;
        string IVoucher.Text => OrderComments;
        string IVoucher.SalesPerson => null;
        string IVoucher.Department => null;
        string IVoucher.DepartmentCode => DepartmentNumber;
        string IVoucher.ProjectCode => ProjectNumber;
        string IVoucher.LanguageCode => null;
        decimal? IVoucher.Rounding => null;
        /// <summary>
        /// The voucher amount is always 0. Amounts are carried only on the invoice line.
        /// </summary>
        decimal IVoucher.Amount => 0M;
        decimal? IVoucher.Remainder => null;
        string IVoucher.Kid => null;
        string IVoucher.OrderNumber => OrderNumber;
        string IVoucher.BankAccountNumber => null;
        VoucherType IVoucher.VoucherType => VoucherType;
        public IEnumerable<ICashPayment> CashPayments => null;

        IAttachment IVoucher.PrintedInvoice => null;
        /// <summary>
        /// A new dictionary is built on every call. The order date is written in sortable "s" form.
        /// </summary>
        IReadOnlyDictionary<string, string> IVoucher.Properties => new Dictionary<string, string>
        { 
            { "ReferenceNumber", CustomerOrderNumber_ReferenceNumber },
            { "SourceSystem", "PrinectBusinessManager"},
            { "OrderDate", OrderDate.ToInvariantCultureString("s") }
        };
        IEnumerable<IAttachment> IVoucher.Attachments => null;
        IDebtor IVoucher.Debtor => new Debtor
        {
            Number = InvoiceCustomerNumber,
            Name = InvoiceCustomerName,
            Address = new Address
            {
                Address1 = InvoiceCustomerAddressLine1,
                Address2 = InvoiceCustomerAddressLine2,
                ZipCode = InvoiceCustomerPostalCode,
                City = InvoiceCustomerCity,
                CountryCode = InvoiceCustomerCountryCode
            },
            Email = InvoiceCustomerEmail,
            Phone = InvoiceCustomerPhone,
            OrganisationNumber = InvoiceCustomerOrganisationNumber
        };

        /// <summary>
        /// For a credit note, the invoice number is taken from field 43 rather than the voucher
        /// number.
        /// </summary>
        string IVoucher.InvoiceNumber => VoucherType != VoucherType.Credit ? VoucherNumber : InvoiceCredited;

		IAddress IVoucher.DeliveryAddress => new Address
        {
            Address1 = DeliveryAddressLine1,
            Address2 = DeliveryAddressLine2,
            ZipCode = DeliveryPostalCode,
            City = DeliveryCity
        };
        string IVoucher.Currency => CurrencyCode;
        DateTime? IVoucher.DateDue => DueDate;
        DateTime? IVoucher.DeliveryDate => DeliveryDate;
        
        /// <summary>
        /// The quantity is derived from net amount divided by unit price, not read from field 33.
        /// For example, net 250 at price 12,50 gives 20. If either value is null or zero, the
        /// quantity falls back to 1. For credits the net amount is negative, so the quantity comes
        /// out negative.
        /// </summary>
        decimal? IInvoiceLine.Quantity => OrderLineNetAmount.IsNotNullOrZero() && OrderLineUnitPrice.IsNotNullOrZero() ? OrderLineNetAmount / OrderLineUnitPrice : 1;
        DateTime? IInvoiceLine.Date => null;
        DateTime? IInvoiceLine.EndDate => null;
        long Galsarix.Ics.Contracts.IIntegerNumbered.Number => VoucherNumber.ToInt32();
        string Galsarix.Ics.Contracts.INumberedFormatted.NumberFormatted => VoucherNumber;
        string IInvoiceLine.SalesAccount => OrderLineSalesAccount;
        string IInvoiceLine.SalesAccountName => null;
        InvoiceLineType IInvoiceLine.InvoiceLineType => InvoiceLineType.Products;
        string IInvoiceLine.SourceEntryId => null;
        decimal? IInvoiceLine.DefaultUnitPrice => null;
        decimal? IInvoiceLine.NetUnitPrice => OrderLineUnitPrice;
        decimal? IInvoiceLine.DiscountPercentage => OrderLineDiscount;
        decimal? IInvoiceLine.VatAmount => OrderLineVatAmount;
        decimal? IInvoiceLine.VatPercentage => null;
        /// <summary>
        /// If either VAT or net is null, the total is null.
        /// </summary>
        decimal? IInvoiceLine.Amount => OrderLineVatAmount + OrderLineNetAmount;
        decimal? IInvoiceLine.TotalCostPrice => null;
        decimal? IInvoiceLine.NetAmount => OrderLineNetAmount;
        string IInvoiceLine.Text => OrderLineDescription;
        string IInvoiceLine.ProductNumber => OrderLineProductId;
        string IInvoiceLine.ProductCategoryNumber => null;
        string IInvoiceLine.ProductCategoryName => null;
        string IInvoiceLine.SupplierProductNumber => null;
        string IInvoiceLine.UnitCode => null;
        string IInvoiceLine.Department => Site;
        IReadOnlyDictionary<string, string> IInvoiceLine.Properties => new Dictionary<string, string>
        {
            {"OrderNumber", OrderNumber },
            {"Line.ProductName", OrderLineProductName }
        };
        string IInvoiceLine.DepartmentCode => DepartmentNumber;
        string IInvoiceLine.Project => ProjectName;
        string IInvoiceLine.ProjectCode => ProjectNumber;
        string IInvoiceLine.TaxCode => null;
        DateTime Galsarix.Ics.Contracts.IDated.Date => InvoiceDate;
    }
}
