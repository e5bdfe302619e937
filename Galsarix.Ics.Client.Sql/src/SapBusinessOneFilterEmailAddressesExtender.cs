/*
 * Address filter for vouchers: it accepts a voucher when parsing its debtor's first address line
 * as an e-mail address yields nothing.
 */
namespace Galsarix.Ics.Client.Sql
{
	using System.ComponentModel;
	using Galsarix.Ics.FileFormats;
	using Galsarix.Ics.Library;

	[Description("If there are more than one billing address, use the first that is not an e-mail address")]
	public class SapBusinessOneFilterEmailAddressesExtender : ISapBusinessOneAddressFilterExtender
	{
		public bool UseAddress(IVoucher voucher)
		{
			return EmailAddress.TryParse(voucher?.Debtor?.Address.Address1).IsNullOrEmpty();
		}
	}
}
