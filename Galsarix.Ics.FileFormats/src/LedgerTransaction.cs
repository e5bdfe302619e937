using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
	/// <inheritdoc />
	public class LedgerTransaction : ILedgerTransaction
	{
		/// <inheritdoc />
		public string VoucherNumber { get; set; }

		/// <inheritdoc />
		public string AccountNumber { get; set; }

		/// <inheritdoc />
		public string AccountName { get; set; }

		/// <inheritdoc />
		public string InvoiceNumber { get; set; }

		/// <inheritdoc />
		public string CreditInvoiceNumber { get; set; }

		/// <inheritdoc />
		public Debtor Debtor { get; set; }
		/// <summary>
		/// The interface exposes the concrete Debtor through IDebtor.
		/// </summary>
		IDebtor ILedgerTransaction.Debtor => Debtor;

		/// <inheritdoc />
		public string Kid { get; set; }

		/// <inheritdoc />
		public string Text { get; set; }

		/// <inheritdoc />
		public decimal Credit { get; set; }

		/// <inheritdoc />
		public decimal Debit { get; set; }

		/// <inheritdoc />
		public string Currency { get; set; }

		/// <inheritdoc />
		public LedgerType LedgerType { get; set; }

		/// <inheritdoc />
		public AmountClass AmountClass { get; set; }

		/// <inheritdoc />
		public DateTime Date { get; set; }

		/// <inheritdoc />
		public DateTime? FromDate { get; set; }

		/// <inheritdoc />
		public DateTime? EndDate { get; set; }

		/// <inheritdoc />
		public DateTime? DateDue { get; set; }

		/// <inheritdoc />
		public DateTime? DeliveryDate { get; set; }

		/// <inheritdoc />
		public VatClass VatClass { get; set; }

		/// <inheritdoc />
		public string TaxCode { get; set; }

		/// <inheritdoc />
		public VoucherType VoucherType { get; set; }

		/// <inheritdoc />
		public string VoucherTypeCode { get; set; }

		/// <inheritdoc />
		public string DepartmentCode { get; set; }

		/// <inheritdoc />
		public string ProjectCode { get; set; }

		/// <inheritdoc />
		public string ProjectName { get; set; }

		/// <inheritdoc />
		public string CostsBearer { get; set; }

		/// <inheritdoc />
		public Dictionary<string, string> Properties { get; set; }
		/// <summary>
		/// The interface gets a read-only view of the same dictionary, so later changes to
		/// Properties show through it.
		/// </summary>
		IReadOnlyDictionary<string, string> ILedgerTransaction.Properties => Properties;

		/// <inheritdoc />
		public override string ToString()
		{
			// A positive Credit shows the credit side; otherwise the debit is shown, even when
			// both are zero.
			return (Credit > 0 ? Translations.Credit + " " + Credit : Translations.Debit + " " + Debit) + " " + LedgerType.Translate()
				+ " " + AccountNumber + (InvoiceNumber != null ? ", " + Translations.InvoiceX.FormatString(InvoiceNumber) : null) + ", " + Date.ToShortDateString()
				+ ((ProjectCode.IsNotNullOrEmpty() || ProjectName.IsNotNullOrEmpty()) ? ", " + Translations.Project + " " + ProjectCode.Append(ProjectName, " ", true) : null);
		}

		/// <summary>Sets Debit or Credit, depending on whether the value argument is greater than zero or not</summary>
		public LedgerTransaction SetAmount(decimal value)
		{
			// Only one side stays nonzero; for example -50 gives Credit 50 and Debit 0. Zero
			// becomes a zero debit.
			if (value < 0)
			{
				Credit = -value;
				Debit = 0;
			}
			else
			{
				Credit = 0;
				Debit = value;
			}

			return this;
		}

		/// <summary>Sets Debit or Credit, depending on whether the value argument is greater than zero or not</summary>
		public LedgerTransaction SetContraAmount(decimal value)
		{
			// This mirrors SetAmount with the sides swapped: -50 gives Debit 50 and 50 gives
			// Credit 50.
			if (value < 0)
			{
				Debit = -value;
				Credit = 0;
			}
			else
			{
				Debit = 0;
				Credit = value;
			}

			return this;
		}
	}
}
