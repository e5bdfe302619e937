/*
 * Gbat10 record whose overrides move the fields the base record reads to Opera's column positions,
 * 15 through 28, leaving columns 19 and 20 unmapped here. The constructor passes all its arguments
 * unchanged to the base record, so parsing and validation stay in the base class.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats.Mamut;

namespace Galsarix.Ics.FileFormats
{
	public class OperaGbat10FileRecord : Galsarix.Ics.FileFormats.Mamut.Gbat10FileRecord
	{
		public OperaGbat10FileRecord(string fileIdentification, int number, IList<string> csv, bool alwaysUseFileVoucherNumber, string customerLedgerAccountNumber, bool usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
			: base(fileIdentification, number, csv, alwaysUseFileVoucherNumber, customerLedgerAccountNumber, usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
		{
		}

		protected override string CustomerPhone
		{
			// The phone is read directly from column 15 through the indexer rather than through an
			// index property.
			get { return this[15]; }
		}
		
		protected override int InvoiceNumberIndex
		{
			get { return 16; }
		}
		
		protected override int KidIndex
		{
			get { return 17; }
		}
		
		protected override int DateDueIndex
		{
			get { return 18; }
		}
		
		protected override int GeneralLedgerDescriptionIndex
		{
			get { return 21; }
		}
		
		protected override int CustomerLedgerDescriptionIndex
		{
			get { return 22; }
		}
		
		protected override int InterestModeIndex
		{
			get { return 23; }
		}

		protected override int Posting1Index
		{
			get { return 24; }
		}

		protected override int Posting2Index
		{
			get { return 25; }
		}

		protected override int PaymentTermsCodeIndex
		{
			get { return 26; }
		}

		protected override int GrossModeIndex
		{
			get { return 27; }
		}

		protected override int GrossAmountIndex
		{
			get { return 28; }
		}
	}
}
