/*
 * Declares an obsolete subclass of VismaBusinessFileReader that adds no behaviour; both
 * constructors only forward to the base, the second with the given encoding.
 */
using System;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete]
    public class VismaBusinessFileReader2 : VismaBusinessFileReader
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public VismaBusinessFileReader2()
        {
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public VismaBusinessFileReader2(Encoding encoding) : base(encoding)
        {
        }
    }
}
