/*
 * Groups the account-register records that describe one account. The 01 record is required and
 * fixed at construction, while the 02, 10, 11, 12, 20, 21 and 22 records are optional and set
 * afterwards.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	/// <summary>
	/// Represents an grouping of Account Records in a Ditek External Transaction File
	/// </summary>
	public class DiAccount
	{
		public DiAccount(DiExternalTransactionAccount01Record record1)
		{
			// A group cannot exist without its 01 record, so a null one is rejected here.
			if (record1 == null)
				throw new ArgumentNullException("record1");

			Record1 = record1;
		}

		public DiExternalTransactionAccount01Record Record1 { get; private set; }

		public DiExternalTransactionAccount02Record Record2 { get; set; }

		public DiExternalTransactionAccount10Record Record10 { get; set; }

		public DiExternalTransactionAccount11Record Record11 { get; set; }

		public DiExternalTransactionAccount12Record Record12 { get; set; }

		public DiExternalTransactionAccount20Record Record20 { get; set; }

		public DiExternalTransactionAccount21Record Record21 { get; set; }

		public DiExternalTransactionAccount22Record Record22 { get; set; }
	}
}
