using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    /// <summary>
    /// Mapping class to map an external system's vouchertype to a VoucherType enum value.
    /// </summary>
    public interface IVoucherTypeMapping {

        /// <summary>
        /// Default coupled Ics VoucherType
        /// </summary>
        VoucherType VoucherType { get; }

        /// <summary>
        /// Coupled external VoucherType code
        /// </summary>
        string VoucherTypeCode { get; }
    }
}
