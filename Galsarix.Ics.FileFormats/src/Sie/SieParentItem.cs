using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Base class for sections. Contains information about Accounting system(Bookkeeping), Transactions and Budget for one year.
    /// </summary>
    public abstract class SieParentItem : SieItem
    {
        protected abstract IEnumerable<SieItem> SubEntries { get; }
        protected abstract IEnumerable<string> ParentValues { get; }

        public override string Content
        {
            get
            {
                // Null ParentValues means the item has no content; the line is then just "#LABEL "
                // with nothing after it.
                if (ParentValues == null)
                {
                    return null;
                }

                // Layout: parent values on the label line, then "{", one child line each, then
                // "}", all ending in CRLF. Each child supplies its own line ending.
                var sb = new StringBuilder();

                // Parent values
                sb.Append(WriteValues(ParentValues) + "\r\n");

                // Start of children
                sb.Append("{\r\n");

                // Child accounts
                if (SubEntries != null)
                {
                    foreach (var amt in SubEntries)
                    {
                        sb.Append(amt);
                    }
                }

                // End of parent
                sb.Append("}\r\n");

                return sb.ToString();
            }
        }
    }
}
