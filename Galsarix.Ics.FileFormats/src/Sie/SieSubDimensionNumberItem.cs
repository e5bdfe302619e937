using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Specifies the ID number assigned to a certain sub-dimension and contains a name or description for themindependent sub-dimension.
    /// </summary>
    public class SieSubDimensionNumberItem : SieDimensionNumberItem
    {
        public SieSubDimensionNumberItem(int number, string name, SieDimensionNumberItem parent) : base(number, name)
        {
            Parent = parent;
        }

        public SieDimensionNumberItem Parent { get; set; }

        public override string Label => "UNDERDIM";

        protected override IEnumerable<object> Values
        {
            get
            {
                // Writes number and name first, then the parent's number, giving "#UNDERDIM number
                // name parentnumber".
                foreach (var val in base.Values)
                {
                    yield return val;
                }
                // Parent must not be null here, or this throws when the item is written.
                yield return Parent.Number;
            }
        }
    }
}
