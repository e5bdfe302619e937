using System;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Marks a reader or writer setting whose value spans several lines, so it is edited in a
    /// multi-line text box.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
    }
}
