/*
 * Gives a yes or no answer for an IVoucher through UseAddress.
 */
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Client.Sql
{
    public interface ISapBusinessOneAddressFilterExtender
    {
        bool UseAddress(IVoucher voucher);
    }
}
