/*
 * Writes each ledger transaction of the vouchers as one fixed-width Windows-1252 text line for
 * Visma Contracting. PadTextSafe or PadNumberSafe forces every field to its exact width. The
 * voucher type code is computed first because it also decides whether a voucher number is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
namespace Galsarix.Ics.FileFormats
{
	public class VismaContractingTransactionsFileWriter : IVoucherFileWriter
	{
		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				// Any voucher whose LedgerTransactions is null makes SelectMany throw partway
				// through writing.
				foreach (var transaction in vouchers.SelectMany(v => v.LedgerTransactions))
				{
					var voucherType = GetVoucherType(transaction);
					writer.Write(PadTextSafe(voucherType, 1));
					writer.Write(PadNumberSafe(GetInvoiceNumber(transaction), 7));
					writer.Write(PadNumberSafe(GetVoucherNumber(transaction, voucherType), 7));
					writer.Write(transaction.Date.ToString("ddMMyyyy"));
					writer.Write(transaction.Date.ToString("yyyy"));
					writer.Write(transaction.Date.ToString("MM"));
					// A missing due date becomes eight spaces.
					writer.Write(PadTextSafe(transaction.DateDue?.ToString("ddMMyyyy"), 8));
					writer.Write(PadTextSafe(transaction.AccountNumber, 5, true));
					writer.Write(PadTextSafe(transaction.DepartmentCode, 3));
					writer.Write(transaction.AmountClass == AmountClass.Credit ? "1" : "0");
					writer.Write(GetLedgerType(transaction));
					var amount = transaction.GetAmount();
					// Amounts are written in hundredths without a sign, and the sign follows as
					// its own character. For example, 12.345 becomes 1234.5, rounds to even as
					// 1234, and is written as 00000001234 followed by +. Values longer than eleven
					// digits become eleven nines.
					writer.Write(PadNumberSafe(FormatDecimal(amount), 11, true));
					writer.Write(amount < 0 ? "-" : "+");
					writer.Write(PadTextSafe(transaction.Text, 30));
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// For the customer ledger, sales invoices give 0, sales credit notes give 1 and purchase
		/// vouchers give 2. Every general-ledger transaction gives 3, and any other combination
		/// throws.
		/// </summary>
		private string GetVoucherType(ILedgerTransaction transaction)
		{
			if (transaction.LedgerType == LedgerType.Customer)
			{
				if (transaction.VoucherType == VoucherType.SalesInvoice)
					return "0";
				if (transaction.VoucherType == VoucherType.SalesCreditnote)
					return "1";
				if (transaction.VoucherType == VoucherType.PurchaseInvoice || transaction.VoucherType == VoucherType.PurchaseCreditnote)
					return "2";
			}
			if (transaction.LedgerType == LedgerType.GeneralLedger)
				return "3";
			throw new NotSupportedException("Unsupported voucher type " + transaction.VoucherType + " and ledger type " + transaction.LedgerType);
		}

		private static string GetInvoiceNumber(ILedgerTransaction transaction)
		{
			if (transaction.LedgerType != LedgerType.Customer) return null;
			// Purchase credit notes get no invoice number, so that field is zero-filled.
			if (transaction.VoucherType == VoucherType.SalesCreditnote || transaction.VoucherType == VoucherType.SalesInvoice || transaction.VoucherType == VoucherType.PurchaseInvoice) return transaction.InvoiceNumber;
			return null;
		}

		private static string GetVoucherNumber(ILedgerTransaction transaction, string voucherType)
		{
			if (voucherType == "1" || voucherType == "2")
				return transaction.VoucherNumber;
			return null;
		}

		private static string GetLedgerType(ILedgerTransaction transaction)
		{
			if (transaction.LedgerType == LedgerType.Customer)
				return "0";
			if (transaction.LedgerType == LedgerType.GeneralLedger)
				return "1";
			if (transaction.LedgerType == LedgerType.Supplier)
				return "2";
			throw new NotSupportedException("Unsupported ledger type " + transaction.LedgerType);
		}

		private static string FormatDecimal(decimal number)
		{
			return Math.Abs(Math.Round(number * 100, 0)).ToString("0");
		}

		/// <summary>
		/// The result is always exactly length characters long. Tabs become spaces, the value is
		/// trimmed, and then it is cut at the right end or padded on the side chosen by rightAlign.
		/// </summary>
		private static string PadTextSafe(string value, int length, bool rightAlign = false)
		{
			if (value == null)
				value = string.Empty;
			value = value.Replace('\t', ' ').Trim();
			if (value.Length > length)
				return value.Substring(0, length);
			else if (!rightAlign)
				return value.PadRight(length);
			return value.PadLeft(length);
		}

		private static string PadNumberSafe(string value, int length, bool fillWith9InsteadOfCropping = false)
		{
			if (value == null)
				value = string.Empty;
			if (value.Length > length)
				return fillWith9InsteadOfCropping ? new string('9', length) : value.Substring(value.Length - length);
			return value.PadLeft(length, '0');
		}
	}
}
