/*
 * Keeps a voucher's address only when IsNullOrEmpty holds for the result of parsing its first
 * address line as an email address.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    public class SapBusinessOneFilterEmailAddressesExtender : ISapBusinessOneAddressFilterExtender
    {
        public bool UseAddress(IVoucher voucher)
        {
            return (EmailAddress.TryParse(voucher?.Debtor?.Address.Address1)).IsNullOrEmpty();
        }
    }
}
