/*
 * Carries one receivable invoice as JSON. Newtonsoft.Json maps each JSON property onto an
 * init-only property with the same name, and each backing field is readonly, so values are fixed
 * once the object is built. Money fields use Decimal, so amounts and rates keep their exact
 * decimal digits instead of being rounded as binary floating-point values. Each VAT amount has its
 * own currency id next to the record's CurrencyId.
 */
using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5AccountsReceivable : JsonRecord
    {
        
        private readonly Int64 id;
        
        private readonly Int64 invoiceNumber;
        
        /// <summary>
        /// DateTimeOffset is not nullable, so a JSON object without InvoiceDate or DueDate leaves
        /// these at default(DateTimeOffset) rather than null.
        /// </summary>
        private readonly DateTimeOffset invoiceDate;
        
        private readonly DateTimeOffset dueDate;
        
        /// <summary>
        /// A missing IsCredit reads as false. The record never derives it from the sign of
        /// InvoiceAmount.
        /// </summary>
        private readonly Boolean isCredit;
        
        private readonly Decimal invoiceAmount;
        
        private readonly Decimal vatAmount;
        
        private readonly Int64 vatAmountCurrencyId;
        
        private readonly Decimal vatAmountInCompanyCurrency;
        
        /// <summary>
        /// The doubled "Currency" in the JSON name is kept as it stands. Changing the attribute
        /// string would stop this field from binding to the payload.
        /// </summary>
        private readonly Int64 vatAmountInCompanyCurrencyCurrencyId;
        
        private readonly Int64 currencyId;
        
        /// <summary>
        /// Stored exactly as received, and nothing here applies it to the amounts. For example, an
        /// InvoiceAmount of 100.00 with an ExchangeRate of 10.5 keeps both values unchanged.
        /// </summary>
        private readonly Decimal exchangeRate;
        
        [JsonProperty("Id")]
        public Int64 Id
        {
            get { return id; }
            init { id = value; }
        }
        
        [JsonProperty("InvoiceNumber")]
        public Int64 InvoiceNumber
        {
            get { return invoiceNumber; }
            init { invoiceNumber = value; }
        }
        
        [JsonProperty("InvoiceDate")]
        public DateTimeOffset InvoiceDate
        {
            get { return invoiceDate; }
            init { invoiceDate = value; }
        }

        [JsonProperty("DueDate")]
        public DateTimeOffset DueDate
        {
            get { return dueDate; }
            init { dueDate = value; }
        }

        [JsonProperty("IsCredit")]
        public Boolean IsCredit
        {
            get { return isCredit; }
            init { isCredit = value; }
        }

        [JsonProperty("InvoiceAmount")]
        public Decimal InvoiceAmount
        {
            get { return invoiceAmount; }
            init { invoiceAmount = value; }
        }

        [JsonProperty("VatAmount")]
        public Decimal VatAmount
        {
            get { return vatAmount; }
            init { vatAmount = value; }
        }
        
        [JsonProperty("VatAmountCurrencyId")]
        public Int64 VatAmountCurrencyId
        {
            get { return vatAmountCurrencyId; }
            init { vatAmountCurrencyId = value; }
        }

        [JsonProperty("VatAmountInCompanyCurrency")]
        public Decimal VatAmountInCompanyCurrency
        {
            get { return vatAmountInCompanyCurrency; }
            init { vatAmountInCompanyCurrency = value; }
        }
        
        [JsonProperty("VatAmountInCompanyCurrencyCurrencyId")]
        public Int64 VatAmountInCompanyCurrencyCurrencyId
        {
            get { return vatAmountInCompanyCurrencyCurrencyId; }
            init { vatAmountInCompanyCurrencyCurrencyId = value; }
        }
        
        [JsonProperty("CurrencyId")]
        public Int64 CurrencyId
        {
            get { return currencyId; }
            init { currencyId = value; }
        }

        [JsonProperty("ExchangeRate")]
        public Decimal ExchangeRate
        {
            get { return exchangeRate; }
            init { exchangeRate = value; }
        }
    }
}
