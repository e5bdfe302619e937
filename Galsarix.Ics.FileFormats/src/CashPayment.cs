/*
 * Mutable concrete ICashPayment used as the writable form of a cash payment; its Properties map
 * holds extra string key/value data.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats
{
    public class CashPayment : ICashPayment
    {
        public string PaymentMethodCode { get; set; }
        public string PaymentMethodName { get; set; }
        public decimal? Amount { get; set; }
        public string AccountNumber { get; set; }
        public LedgerType LedgerType { get; set; }
        public string Text { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
