/*
 * Emits the company-name record as a single value. Sie4IFileWriter fills it from CreditorName or,
 * failing that, from the creditor's name.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieCompanyNameItem : SieValuesItem
    {
        public SieCompanyNameItem(string companyName)
        {
            CompanyName = companyName;
        }

        public override string Label
        {
            get
            {
                return "FNAMN";
            }
        }

        public string CompanyName { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return CompanyName;
            }
        }
    }
}
