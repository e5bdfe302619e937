using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Lock flag for the accounting system and the file. Only the flags 0 and 1 are allowed to occur in this version. 
    /// If the flag is set, neither the programme nor the file can be changed.
    /// </summary>
    public class SieFlaggaItem : SieValuesItem
    {
        public SieFlaggaItem(bool flag)
        {
            Flag = flag;
        }

        public override string Label => "FLAGGA";

        public bool Flag { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Written as "1" or "0", the only values this item may hold.
                yield return Flag ? "1" : "0";
            }
        }
    }
}
