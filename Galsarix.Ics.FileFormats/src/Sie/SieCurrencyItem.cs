/*
 * Emits the currency record as a single value, expected to be an ISO 4217 code. Sie4IFileWriter
 * adds it only when its Currency property is set.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieCurrencyItem : SieValuesItem
    {
        public SieCurrencyItem(string currency)
        {
            Currency = currency;
        }

        public override string Label
        {
            get
            {
                return "VALUTA";
            }
        }

        public string Currency { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return Currency;
            }
        }
    }
}
