/*
 * Extends Debtor with a default currency code.
 */
using System.CodeDom.Compiler;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiDebtor : Debtor
	{
		public string DefaultCurrency { get; set; }
	}
}
