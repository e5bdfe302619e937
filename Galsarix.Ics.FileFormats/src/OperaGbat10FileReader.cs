/*
 * Gbat10 reader that defaults to UTF-8 and builds its records with the Opera column layout.
 */
using System.Text;
using Unity;

namespace Galsarix.Ics.FileFormats
{
	public class OperaGbat10FileReader : Gbat10FileReader
	{
		public OperaGbat10FileReader()
			: base(Encoding.UTF8)
		{
		}

		[InjectionConstructor]
		public OperaGbat10FileReader(Encoding encoding)
			: base(encoding)
		{
		}

		protected override Galsarix.Ics.FileFormats.Mamut.Gbat10FileRecord CreateGbat10FileRecord(string fileIdentification, Line line, string[] cols)
		{
			// Passes false so Posting1 and Posting2 are not used as department and project codes.
			return new OperaGbat10FileRecord(fileIdentification, line.Number, cols, AlwaysUseFileVoucherNumber, CustomerLedgerAccountNumber, false);
		}
	}
}
