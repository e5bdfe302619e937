/*
 * Writes a #PROSA line carrying one free-text comment.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Contains a free-text comment.
    /// </summary>
    public class SieProsaItem : SieValuesItem
    {
        public SieProsaItem(string comment)
        {
            Comment = comment;
        }

        public override string Label
        {
            get
            {
                return "PROSA";
            }
        }

        public string Comment { get; set; }
        public string Signature { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Only Comment is emitted. A comment containing spaces is quoted, and a null
                // comment becomes "".
                yield return Comment;
            }
        }
    }
}
