/*
 * Maps VAT categories to Xledger's numeric codes over the inherited Mamut provider; None yields
 * null, meaning no code.
 */
using Galsarix.Ics.FileFormats.Mamut;

namespace Galsarix.Ics.FileFormats.Xledger
{
	public class XledgerVatCodeProvider : MamutVatCodeProvider
	{
		public override int? None => null;

		public override int NoVat => 20;
		public override int HighVat => 2;
		public override int MediumVat => 21;
		public override int OutsideVatArea => 29;
		public override int LowVat => 22;
	}
}
