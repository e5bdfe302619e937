using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Writes a #KONTO record that pairs an account number with its name.
    /// </summary>
    public class SieAccountItem : SieValuesItem
    {
        public SieAccountItem(string number, string name)
        {
            Number = number;
            Name = name;
        }

        /// <summary>
        /// This label comes from the SIE format and must match the record name exactly.
        /// </summary>
        public override string Label
        {
            get
            {
                return "KONTO";
            }
        }

        /// <summary>
        /// Gets or sets the account number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the name of the account.
        /// </summary>
        public string Name { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return Number;
                yield return Name;
            }
        }
    }
}
