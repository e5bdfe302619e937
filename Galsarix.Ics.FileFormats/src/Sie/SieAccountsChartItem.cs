/*
 * Emits the accounts-chart record, a single value under the KPTYP label. Sie4IFileWriter adds it
 * after the fiscal-year records, using "EUBAS97" when no chart is configured.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieAccountsChartItem : SieValuesItem
    {
        public SieAccountsChartItem(string accountsChart)
        {
            AccountsChart = accountsChart;
        }

        public override string Label
        {
            get
            {
                return "KPTYP";
            }
        }

        public string AccountsChart { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return AccountsChart;
            }
        }
    }
}
