/*
 * Contract with one method that answers yes or no for a voucher.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface ISapBusinessOneAddressFilterExtender
    {
        bool UseAddress(IVoucher voucher);
    }
}
