using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Wraps another invoice reader and turns each voucher into a balanced pair of ledger
	/// transactions against GeneralLedgerAccount.
	/// </summary>
	public class OpenEntriesInvoiceReader<TReader> : IInvoiceFileReader where TReader : class, IInvoiceFileReader
	{
		private readonly TReader _reader;

		public OpenEntriesInvoiceReader(TReader reader)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			_reader = reader;
		}

		public string GeneralLedgerAccount { get; set; }

		/// <summary>
		/// If set to true, will create VoucherTypes relative to the organisation instead of to the customer. 
		/// 1) payments of invoices and refunds of credit invoices become customer payments in the regskap 
		/// 2) payments of credit invoices and refunds of invoices become supplier payments in the regskap 
		/// 3) credit invoices become supplier invoices in the regskap 
		/// 4) credit notes become general ledger transactions in the regskap with transactions money from regskap to customer account and debit to general ledger account 
		/// 5) invoices become general ledger transactions in the regskap with transactions money from regskap to customer account and debit to general ledger account 
		/// 6) unspecified general ledger transactions become credit GL with debit KL and debit GL with credit KL in the regskap 
		/// </summary>
		public bool SupplierEntries { get; set; }

		private VoucherType CorrectVoucherType(IVoucher voucher)
		{
			var type = voucher.VoucherType;
			if (SupplierEntries)
			{
				switch (type)
				{
					case VoucherType.Invoice:
						return VoucherType.SupplierInvoice;
					case VoucherType.Credit:
						return VoucherType.SupplierCredit;
					case VoucherType.Unspecified:
						// With SupplierEntries, a zero amount counts as a supplier invoice.
						return voucher.Amount >= 0 ? VoucherType.SupplierInvoice : VoucherType.SupplierCredit;
					default:
						throw new NotSupportedException("VoucherType " + type + " not supported");
				}
			}

			if (type == VoucherType.Unspecified)
				return voucher.Amount < 0 ? VoucherType.Credit : VoucherType.Invoice;
			return type;
		}

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// Checked on the first enumeration, because Read is an iterator and does not run until
			// then.
			if (string.IsNullOrEmpty(GeneralLedgerAccount))
				throw new Exception("GeneralLedgerAccount must be specified");

			foreach (var voucher in _reader.Read(stream))
			{
				if (!voucher.VoucherType.IsInvoiceOrUnspecified())
					throw new NotSupportedException(voucher.VoucherType + " is not supported");

				var v = voucher.AsVoucher(false, false, true, true, true);
				var type = CorrectVoucherType(voucher);
				v.VoucherType = type;
				// The two lines mirror each other so debit equals credit, for example amount 100
				// gives debtor debit 100 and general ledger credit 100; zero gives two zero lines.
				v.LedgerTransactions = new[]
				{
					new LedgerTransaction
					{
						AccountNumber = voucher.Debtor.Number,
						LedgerType = SupplierEntries ? LedgerType.SupplierLedger : LedgerType.CustomerLedger,
						Credit = voucher.Amount < 0 ? -voucher.Amount : 0,
						Debit = voucher.Amount > 0 ? voucher.Amount : 0,
						Kid = voucher.Kid,
						VoucherNumber = voucher.NumberFormatted,
						InvoiceNumber = voucher.InvoiceNumber,
						Currency = voucher.Currency,
						Date = voucher.Date,
						DateDue = voucher.DateDue,
						VoucherType = type,
						VoucherTypeCode = voucher.VoucherTypeCode,
						DepartmentCode = voucher.DepartmentCode,
						ProjectCode = voucher.ProjectCode,
					},
					new LedgerTransaction
					{
						AccountNumber = GeneralLedgerAccount,
						LedgerType = LedgerType.GeneralLedger,
						Credit = voucher.Amount > 0 ? voucher.Amount : 0,
						Debit = voucher.Amount < 0 ? -voucher.Amount : 0,
						Kid = voucher.Kid,
						VoucherNumber = voucher.NumberFormatted,
						InvoiceNumber = voucher.InvoiceNumber,
						Currency = voucher.Currency,
						Date = voucher.Date,
						DateDue = voucher.DateDue,
						VoucherType = type,
						VoucherTypeCode = voucher.VoucherTypeCode,
						DepartmentCode = voucher.DepartmentCode,
						ProjectCode = voucher.ProjectCode,
					}
				};
				yield return v;
			}
		}
	}
}
