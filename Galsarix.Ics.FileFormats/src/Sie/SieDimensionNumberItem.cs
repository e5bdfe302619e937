using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Specifies the ID number assigned to a certain dimension and contains a name or description for the dimension.
    /// </summary>
    public class SieDimensionNumberItem : SieValuesItem
    {
        public SieDimensionNumberItem(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public override string Label => "DIM";

        public int Number { get; set; }
        public string Name { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Dimension number goes first, then the name, so the line reads "#DIM number
                // name". A name with spaces or an empty name is quoted by WriteValues.
                yield return WriteLong(Number);
                yield return Name;
            }
        }
    }
}
