using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Base class for items in Account packages. All items are rows starting with a # followd by an item type in capital 
    /// latters and optionally a list of values.
    /// </summary>
    public abstract class SieValuesItem : SieItem
    {
        protected abstract IEnumerable<object> Values { get; }
        public override string Content
        {
            get
            {
                return WriteValues(Values);
            }
        }
    }
}
