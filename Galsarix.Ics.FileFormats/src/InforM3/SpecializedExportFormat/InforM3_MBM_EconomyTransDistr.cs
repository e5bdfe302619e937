/*
 * Maps one EconomyTransDistr record to and from XML with XmlSerializer, where each property
 * becomes a four-letter element in the same namespace. Dates and some amounts are held as public
 * raw strings that the serializer reads and writes. XmlIgnore-marked typed properties parse and
 * format those same strings, so the string is the only stored state. Set the typed property before
 * serializing; after deserializing, read it back through the typed property.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

#nullable enable

namespace Galsarix.Ics.FileFormats.InforM3.SpecializedExportFormat
{
    /// <summary>
    /// This format is CSharp-ified from the XSD schema defined in "Alt i eit interface - linjebeskrivelse til økono-filane".
    /// For in-code documentation we take the descriptions from the schema's annotation/documentation elements where available.
    /// </summary>
    [XmlRoot("EconomyTransDistr", Namespace = "http://www.intentia.com/MBM")]
    public class InforM3_MBM_EconomyTransDistr
    {
        // Required:
        [XmlElement("CONO", Namespace = "http://www.intentia.com/MBM")]
        public short CompanyNumber { get; set; }

        /// <summary>
        /// The pattern allows zero to three uppercase letters or digits, so "A1" and an empty
        /// string pass but "abc" fails; XmlSerializer does not check it, so this only matters when
        /// a DataAnnotations validator is run on the object.
        /// </summary>
        [XmlElement("DIVI", Namespace = "http://www.intentia.com/MBM")]
        [Description("Alpha 3")]
        [RegularExpression(@"^[A-Z0-9]{0,3}$")]
        public string? Division { get; set; }

        [XmlElement("YEA4", Namespace = "http://www.intentia.com/MBM")]
        [Description("Year YYYY")]
        public string? Year { get; set; }

        [XmlElement("JRNO", Namespace = "http://www.intentia.com/MBM")]
        public string? JournalNumber { get; set; }

        [XmlElement("JSNO", Namespace = "http://www.intentia.com/MBM")]
        public string? JournalEntryNumber { get; set; }

        /// <summary>
        /// Kept as a string so the code is written exactly as assigned; the Description attribute
        /// lists the expected values 10, 20, 40 and 50, but nothing here restricts them.
        /// </summary>
        [XmlElement("TRCD", Namespace = "http://www.intentia.com/MBM")]
        [Description("10: Reskontro kundefaktura; 20: Innbetalinger kundefaktura; 40: Reskontro lev.faktura; 50: Utbetalinger lev.faktura")]
        public string? TransactionCode { get; set; }

        [XmlElement("VONO", Namespace = "http://www.intentia.com/MBM")]
        public string? VoucherNumber { get; set; }

        /// <summary>
        /// Public only so XmlSerializer writes it as ACDT; code should normally go through Date,
        /// which reads and writes this string.
        /// </summary>
        [XmlElement("ACDT", Namespace = "http://www.intentia.com/MBM")]
        [Description("YYYYMMDD")]
        public string? _date { get; set; }

        [XmlIgnore]
        public DateTime Date
        {
            // Unlike the nullable date properties, this one calls ParseDateExact rather than
            // TryParseDateExact and returns a non-nullable DateTime.
            get => _date.IfNotNullOrWhiteSpace().ParseDateExact("yyyyMMdd");
            // A date of 2021-03-15 is stored as "20210315"; any time of day is dropped on write.
            set => _date = value.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Holds the accounting period as six digits, year then month, and is the value serialized
        /// as ACYP.
        /// </summary>
        [XmlElement("ACYP", Namespace = "http://www.intentia.com/MBM")]
        [Description("YYYYMM")]
        public string? _period { get; set; }

        [XmlIgnore]
        public DateTime? Period
        {
            // Uses TryParseDateExact with the six-digit pattern and returns a nullable value.
            get => _period.IfNotNullOrWhiteSpace().TryParseDateExact("yyyyMM");
            // Null clears the string, and XmlSerializer then omits ACYP. Otherwise 2021-03-15
            // becomes "202103", so the day and time do not survive a round trip.
            set => _period = value == null ? (string?)null : value.Value.ToString("yyyyMM", CultureInfo.InvariantCulture);
        }

        [XmlElement("AIT1", Namespace = "http://www.intentia.com/MBM")]
        public string? Dimension1_Account { get; set; }

        [XmlElement("AIT2", Namespace = "http://www.intentia.com/MBM")]
        public string? Dimension2_Department { get; set; }

        [XmlElement("AIT3", Namespace = "http://www.intentia.com/MBM")]
        public string? Dimension3_ArticleGroup { get; set; }

        [XmlElement("AIT4", Namespace = "http://www.intentia.com/MBM")]
        public string? Dimension4_Project { get; set; }

        [XmlElement("VTXT", Namespace = "http://www.intentia.com/MBM")]
        public string? VoucherText { get; set; }

        /// <summary>
        /// Non-nullable, so ACAM is always written, as 0 when never set.
        /// </summary>
        [XmlElement("ACAM", Namespace = "http://www.intentia.com/MBM")]
        public decimal Amount { get; set; }

        [XmlElement("CUAM", Namespace = "http://www.intentia.com/MBM")]
        public decimal? AmountInCurrency { get; set; }

        [XmlElement("CUCD", Namespace = "http://www.intentia.com/MBM")]
        public string? CurrencyCode { get; set; }

        /// <summary>
        /// Also non-nullable, so ARAT is written as 0 when no rate was assigned, even for records
        /// without a foreign currency.
        /// </summary>
        [XmlElement("ARAT", Namespace = "http://www.intentia.com/MBM")]
        public decimal CurrencyRate { get; set; }

        [XmlElement("VTCD", Namespace = "http://www.intentia.com/MBM")]
        [Description("Length: 2")]
        public string? VatCode { get; set; }

        [XmlElement("AT04", Namespace = "http://www.intentia.com/MBM")]
        [Description("Length: 1")]
        public string? VatAccountType { get; set; }

        /// <summary>
        /// Written on every record, like VatRate below, even when VatCode is empty.
        /// </summary>
        [XmlElement("CVT1", Namespace = "http://www.intentia.com/MBM")]
        public decimal VatAmount { get; set; }

        [XmlElement("VTP1", Namespace = "http://www.intentia.com/MBM")]
        public decimal VatRate { get; set; }


        // Optional
        [XmlElement("BSCD", Namespace = "http://www.intentia.com/MBM")]
        public string? CountryCodeOrigin { get; set; }

        [XmlElement("FTCO", Namespace = "http://www.intentia.com/MBM")]
        public string? FromOrToCountryCode { get; set; }

        /// <summary>
        /// Supplier number for creditors, or payer number for debitors
        /// </summary>
        [XmlElement("PYNO", Namespace = "http://www.intentia.com/MBM")]
        public string? PayerNumber { get; set; }

        /// <summary>
        /// The CUNO customer number is a separate element from PayerNumber, which holds the payer
        /// or supplier.
        /// </summary>
        [XmlElement("CUNO", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerNumber { get; set; }

        [XmlElement("CINO", Namespace = "http://www.intentia.com/MBM")]
        public string? InvoiceNumber { get; set; }

        /// <summary>
        /// Kept as a string, with no year parsing unlike the date fields.
        /// </summary>
        [XmlElement("INYR", Namespace = "http://www.intentia.com/MBM")]
        public string? InvoiceYear { get; set; }

        [XmlElement("IVDT", Namespace = "http://www.intentia.com/MBM")]
        public string? _invoiceDate { get; set; }

        [XmlIgnore]
        public DateTime? InvoiceDate
        {
            // Same string-backed pattern as Period, but with the full eight-digit date read by
            // TryParseDateExact.
            get => _invoiceDate.IfNotNullOrWhiteSpace().TryParseDateExact("yyyyMMdd");
            // Null clears IVDT; otherwise the date is formatted with the invariant culture, for
            // example 2021-03-15 becomes "20210315".
            set => _invoiceDate = value == null ? (string?)null : value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlElement("DUDT", Namespace = "http://www.intentia.com/MBM")]
        public string? _invoiceDueDate { get; set; }

        [XmlIgnore]
        public DateTime? InvoiceDueDate
        {
            // The due date follows the same parse and format pair as InvoiceDate, stored in DUDT.
            get => _invoiceDueDate.IfNotNullOrWhiteSpace().TryParseDateExact("yyyyMMdd");
            set => _invoiceDueDate = value == null ? (string?)null : value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlElement("TEPY", Namespace = "http://www.intentia.com/MBM")]
        public string? PaymentTerms { get; set; }

        [XmlElement("TECD", Namespace = "http://www.intentia.com/MBM")]
        public string? CashDiscountTerms { get; set; }

        [XmlElement("PYCD", Namespace = "http://www.intentia.com/MBM")]
        public string? PaymentMethod { get; set; }

        [XmlElement("CUCL", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerGroup { get; set; }

        [XmlElement("DTP5", Namespace = "http://www.intentia.com/MBM")]
        public string? _paymentDate { get; set; }

        [XmlIgnore]
        public DateTime? PaymentDate
        {
            // The payment date follows the same parse and format pair, stored in DTP5.
            get => _paymentDate.IfNotNullOrWhiteSpace().TryParseDateExact("yyyyMMdd");
            set => _paymentDate = value == null ? (string?)null : value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlElement("CUEX", Namespace = "http://www.intentia.com/MBM")]
        public string? ExternalCustomerNumber { get; set; }

        [XmlElement("SEXI", Namespace = "http://www.intentia.com/MBM")]
        public string? Kid { get; set; }

        [XmlElement("CUNM", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerName { get; set; }

        [XmlElement("CUA1", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerAddress1 { get; set; }

        [XmlElement("CUA2", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerAddress2 { get; set; }

        [XmlElement("CUA3", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerAddress3 { get; set; }

        [XmlElement("CUA4", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerAddress4 { get; set; }

        [XmlElement("PONO", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerAddressZipCode { get; set; }

        [XmlElement("PHNO", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerPhone { get; set; }

        [XmlElement("PHN2", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerPhone2 { get; set; }

        [XmlElement("CORG", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerOrganisationNumber { get; set; }

        [XmlElement("TFNO", Namespace = "http://www.intentia.com/MBM")]
        public string? CustomerFax { get; set; }

        [XmlElement("YREF", Namespace = "http://www.intentia.com/MBM")]
        public string? YourReference { get; set; }

        /// <summary>
        /// IsNullable = true makes XmlSerializer write a null value as an element marked
        /// xsi:nil="true" instead of leaving CFC2 out.
        /// </summary>
        [XmlElement("CFC2", Namespace = "http://www.intentia.com/MBM", IsNullable = true)]
        public string? _creditLimit { get; set; }

        [XmlIgnore]
        public decimal? CreditLimit
        {
            // Reads the stored text back through ToDecimalNullable after passing it through
            // IfNotNullOrWhiteSpace.
            get => _creditLimit.IfNotNullOrWhiteSpace().ToDecimalNullable();
            // The invariant "0.00" format always gives two decimals with a dot, so 1500 becomes
            // "1500.00" and 12.345 becomes "12.35".
            set => _creditLimit = value == null ? (string?)null : value.Value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// G: Merge into one invoice
        /// </summary>
        [XmlElement("IVGP", Namespace = "http://www.intentia.com/MBM")]
        public string? InvoiceGroup { get; set; }

        /// <summary>
        /// Y - when amount from invoice=Y every order/invoice will create its own invoice
        /// </summary>
        [XmlElement("ADBO", Namespace = "http://www.intentia.com/MBM")]
        public string? SeparateInvoices { get; set; }

        /// <summary>
        /// The AICD value is passed through as a raw string with no mapping.
        /// </summary>
        [XmlElement("AICD", Namespace = "http://www.intentia.com/MBM")]
        public string? CollectionInvoice { get; set; }

        /// <summary>
        /// Economy vouchers - field "Booked amount gross"
        /// </summary>
        [XmlElement("CUVA", Namespace = "http://www.intentia.com/MBM", IsNullable = true)]
        public string? _bookedAmountGross { get; set; }

        /// <summary>
        /// Typed view over _bookedAmountGross (CUVA), built the same way as CreditLimit.
        /// </summary>
        [XmlIgnore]
        public decimal? BookedAmountGross
        {
            // Reads the value back with ToDecimalNullable, exactly as CreditLimit does.
            get => _bookedAmountGross.IfNotNullOrWhiteSpace().ToDecimalNullable();
            // Null writes a nil CUVA element because of IsNullable; otherwise -7.5 becomes
            // "-7.50".
            set => _bookedAmountGross = value == null ? (string?)null : value.Value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
