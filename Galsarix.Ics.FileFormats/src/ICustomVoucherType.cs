using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    /// <summary>
    /// Interface for providing voucher number and type
    /// </summary>
    /// <seealso cref="IVouchers"/>
    public interface ICustomVoucherType {

        /// <summary>
        /// Voucher number
        /// </summary>
        string Number { get; set; }

        /// <summary>
        /// Voucher name
        /// </summary>
        /// <remarks>
        /// Only required when <see cref="IVouchers.AutoCreateMissingVouchers"/> is true
        /// </remarks>
        string Name { get; set; }

        /// <summary>
        /// Voucher type
        /// </summary>
        VoucherType? VoucherType { get; set; }
    }
}
