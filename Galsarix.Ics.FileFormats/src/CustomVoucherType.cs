/*
 * Holds a custom voucher type's number, name and optional standard voucher type.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class CustomVoucherType : ICustomVoucherType
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public VoucherType? VoucherType { get; set; }
    }
}
