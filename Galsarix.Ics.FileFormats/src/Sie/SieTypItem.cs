using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Sie file operation
    /// The operations are the following: trial balance (1), end result and balance sheet (2), reported period(total balance for a 
    /// period) (3), object balance or closing balance (4) object reported period (object balance for a period) (5), internal 
    /// rotation (journal) (6) and full accounting file (7)
    /// </summary>
    public class SieTypItem : SieValuesItem
    {
        public SieTypItem(string sieType)
        {
            if (string.IsNullOrEmpty(sieType))
            {
                throw new ArgumentNullException(nameof(sieType));
            }

            SieType = sieType;
        }

        public override string Label
        {
            get
            {
                return "SIETYP";
            }
        }

        public string SieType { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return SieType;
            }
        }
    }
}
