/*
 * Represents a salary slip as a voucher. It keeps a numeric slip number and its formatted text in
 * step. It implements IVoucher explicitly, exposing the employee as the debtor, the salary lines
 * as the voucher lines and the printed document as the printed invoice. Invoice-only members
 * answer null, or zero for the amount.
 */
using System;
using System.Collections.Generic;

using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	public record SalarySlip : IVoucher, INumberedFormattedAndDated
	{
		/// <summary>
		/// Both number fields are rewritten by either setter, so whichever was set last decides
		/// both values.
		/// </summary>
		private long _number;
		private string _numberFormatted;

		public string NumberFormatted
		{
			get => _numberFormatted;
			// The property setter always requires a valid number; call SetNumberFormatted directly
			// to pass false.
			set => SetNumberFormatted( value, true );
		} 

		public void SetNumberFormatted( string value, bool requireValidNumber )
		{
			_numberFormatted = value;
			// The formatted text is stored exactly as given, and the number is derived from it.
			_number = _numberFormatted.GetNumber( requireValidNumber );
		}

		public long Number
		{
			get => _number;
			set
			{
				_number = value;
				// The "0" format writes plain integer digits, so 42 becomes "42".
				_numberFormatted = value.ToString( "0" );
			}
		} 

		public override string ToString()
		{
			return this.GetName();
		}

		public DateTime Date { get; set; }
		public Employee Employee { get; set; }
		IDebtor IVoucher.Debtor => Employee;

		VoucherType IVoucher.VoucherType => VoucherType.SalarySlips;
		public string VoucherTypeCode { get; set; }
		string IVoucher.InvoiceNumber => null;
		public string SourceEntryId { get; set; }
		public string SynchronizationReference { get; set; }
		string IVoucher.OrderNumber => null;
		IAddress IVoucher.DeliveryAddress => null;

		public string Currency { get; set; }

		DateTime? IVoucher.DateDue => null;
		DateTime? IVoucher.DeliveryDate => null;
		string IVoucher.DebtorReference => null;
		decimal? IVoucher.VatAmount => null;
		decimal? IVoucher.NetAmount => null;
		decimal? IVoucher.Rounding => null;
		/// <summary>
		/// Amount is non-nullable, so it reports 0 rather than null.
		/// </summary>
		decimal IVoucher.Amount => 0;
		decimal? IVoucher.Remainder => null;
		string IVoucher.Kid => null;
		public string Text { get; set; }
		string IVoucher.SalesPerson => null;
		public string Department { get; set; }
		public string DepartmentCode { get; set; }
		public string ProjectName { get; set; }
		public string ProjectCode { get; set; }
		public string LanguageCode { get; set; }
		public string BankAccountNumber { get; set; }
		public string CreditorBankAccountNumber { get; set; }
		string IVoucher.CreditInvoiceNumber => null;
		bool? IVoucher.CashInvoice => null;
		public bool? NoMonitoring { get; set; }
		public string PaymentMethodCode { get; set; }
		public string PaymentMethod { get; set; }

		public List<SalaryLine> SalaryLines { get; set; } = new List<SalaryLine>();
		IEnumerable<IInvoiceLine> IVoucher.Lines => SalaryLines;

		IEnumerable<ITotalLine> IVoucher.Totals => null;
		IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;
		public IAttachment PrintedDocument { get; set; }
		IAttachment IVoucher.PrintedInvoice => PrintedDocument;
		public IEnumerable<IAttachment> Attachments { get; set; }
		IEnumerable<ICashPayment> IVoucher.CashPayments => null;

		public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
		/// <summary>
		/// Properties always holds a Dictionary, which implements IReadOnlyDictionary, so this cast
		/// does not yield null.
		/// </summary>
		IReadOnlyDictionary<string, string> IVoucher.Properties => Properties as IReadOnlyDictionary<string, string>;
	}
}
