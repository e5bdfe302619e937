/*
 * Reads and writes one fixed-width InfoEasy transaction record, exposing each column as a typed
 * property over the base record's character positions. One constructor wraps an existing line and
 * checks its record type. The other creates a new transaction record of size 995, which is the
 * highest position used, by CurrencyRate, and fills in the batch and period. Getters strip leading
 * zeros or map single-character codes to enums. Setters validate values and write them back
 * through the base helpers, several of which take a second position range.
 */
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
	public class ItemRecord : InfoEasyFileRecord
	{
		/// <summary>
		/// The base constructor takes the string first. The record's first character must then
		/// equal RecordTypeTransaction, or construction fails.
		/// </summary>
		public ItemRecord(string record) : base(record)
		{
			if(record[0] != RecordTypeTransaction)
			{
				throw new Exception(string.Format("Invalid exception type '{0}'", record[0]));
			}
		}

		/// <summary>
		/// The period goes through the validating setters, so batchNumber must be 0 or five
		/// characters. Only the year and month of month are kept; a date in the third month writes
		/// 03.
		/// </summary>
		public ItemRecord(string batchNumber, DateTime month) : base(995, RecordTypeTransaction)
		{
			BatchNumber = batchNumber;
			PeriodYear = month.Year;
			PeriodMonth = month.Month;
		}

		public string BatchNumber
		{
			get
			{
				return GetField(2, 6);
			}
			// Positions 2–6 hold five characters, so only a five-character number or 0 is
			// accepted. Null or empty throws ArgumentNullException.
			private set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				else if (value != "0" && value.Length != 5)
				{
					throw new ArgumentOutOfRangeException("Either a 5 digit batch number or 0 must be used (invalid: " + value + ")");
				}

				SetField(2, 6, value);
			}
		}

		public int PeriodYear
		{
			get
			{
				return GetInt32(7, 10);
			}
			private set
			{
				SetInt32(7, 10, value);
			}
		}

		public int PeriodMonth
		{
			get
			{
				return GetInt32(11, 12);
			}
			// The month is written as two digits, so 3 becomes 03. Values outside 1–12 throw.
			private set
			{
				if (value > 12 || value < 1)
				{
					throw new ArgumentOutOfRangeException(nameof(value), "Only months 1-12 are valid");
				}

				SetField(11, 12, value.ToString("00"));
			}
		}

		/// <summary>
		/// Leading zeros are stripped on read, so 000001234 reads as 1234.
		/// </summary>
		public string VoucherNumber
		{
			get
			{
				return GetField(13, 21).TrimStart('0');
			}
			set
			{
				SetField(13, 21, value);
			}
		}

		public string EntryNumber
		{
			get
			{
				return GetField(22, 30);
			}
			set
			{
				SetField(22, 30, value);
			}
		}

		/// <summary>
		/// When GetDate gives null, this reads as DateTime.MinValue, while DueDate stays null.
		/// </summary>
		public DateTime Date
		{
			get
			{
				return GetDate(31) ?? DateTime.MinValue;
			}
			set
			{
				SetDate(31, value);
			}
		}

		public DateTime? DueDate
		{
			get
			{
				return GetDate(39);
			}
			set
			{
				SetDate(39, value);
			}
		}

		/// <summary>
		/// Codes are checked in order: 3, then 4, then 13 or 51, then 6 or an inventory ledger.
		/// Because of the short-circuit, LedgerType, which can throw, is read only when the code is
		/// none of 3, 4, 13, 51 or 6. The setter writes 13 for asset registration, so 51 is
		/// accepted on read but never written.
		/// </summary>
		public VoucherType VoucherType
		{
			get
			{
				if (VoucherTypeCode == "3")
				{
					return VoucherType.SalesInvoice;
				}
				else if (VoucherTypeCode == "4")
				{
					return VoucherType.IncomingInvoice;
				}
				else if (VoucherTypeCode == "13" || VoucherTypeCode == "51")
				{
					return VoucherType.AssetRegistration;
				}
				else if (VoucherTypeCode == "6" || LedgerType == LedgerType.Inventory)
				{
					return VoucherType.Account;
				}
				return VoucherType.NotDefined;
			}
			set
			{
				if (value == VoucherType.SalesInvoice)
				{
					VoucherTypeCode = "3";
				}
				else if (value == VoucherType.IncomingInvoice)
				{
					VoucherTypeCode = "4";
				}
				else if (value == VoucherType.AssetRegistration)
				{
					VoucherTypeCode = "13";
				}
				else if (value == VoucherType.Account)
				{
					VoucherTypeCode = "6";
				}
				else
				{
					throw new Exception("Unsupported voucher type " + value);
				}
			}
		}

		/// <summary>
		/// Leading zeros are removed on read, so 06 gives 6. On write the code goes into two
		/// positions with '0' as fill and FieldSizeExceededBehavior.Fail.
		/// </summary>
		public string VoucherTypeCode
		{
			get
			{
				return GetField(47, 48).TrimStart('0');
			}
			set
			{
				SetField(47, 48, value, true, FieldSizeExceededBehavior.Fail, '0', false);
			}
		}

		public string TaxCode
		{
			get
			{
				return GetField(49, 49, 759, 761);
			}
			set
			{
				SetField(49, 49, 759, 761, value);
			}
		}

		/// <summary>
		/// Throws when position 50 yields no ledger type and when the mapped value equals the
		/// enum's default. A P at that position throws NotSupportedException from GetLedgerType.
		/// </summary>
		public LedgerType LedgerType
		{
			get
			{
				var value = GetLedgerType(50);
				if (value == null)
				{
					throw new Exception("LedgerType was null");
				}
				if (value == default(LedgerType))
				{
					throw new Exception("Failed to determine ledger type");
				}
				return value.Value;
			}
			set
			{
				SetLedgerType(50, value);
			}
		}

		public string AccountNumber
		{
			get
			{
				return GetField(51, 56, 841, 849).TrimStart('0');
			}
			set
			{
				SetField(51, 56, 841, 849, value);
			}
		}

		/// <summary>
		/// Null when the account number is empty or not a number. AccountNumber has already trimmed
		/// the leading zeros.
		/// </summary>
		public int? AccountNumberInt
		{
			get
			{
				int result;
				if (!int.TryParse(AccountNumber, out result))
				{
					return null;
				}

				return result;
			}
		}

		/// <summary>
		/// Accounts below 3000 count as balance accounts: 1920 gives true, 3000 gives false, and a
		/// non-numeric account gives false.
		/// </summary>
		public bool ForBalanceAccount
		{
			get
			{
				if(AccountNumberInt.HasValue == false)
				{
					return false;
				}

				return AccountNumberInt < 3000;
			}
		}

		public string DimensionA
		{
			get
			{
				return GetField(57, 59, 850, 858);
			}
			set
			{
				SetField(57, 59, 850, 858, value);
			}
		}

		public string DimensionB
		{
			get
			{
				return GetField(60, 65, 859, 867);
			}
			set
			{
				SetField(60, 65, 859, 867, value);
			}
		}

		public string DimensionC
		{
			get
			{
				return GetField(66, 71, 868, 876);
			}
			set
			{
				SetField(66, 71, 868, 876, value);
			}
		}

		public string DimensionD
		{
			get
			{
				return GetField(72, 77, 877, 885);
			}
			set
			{
				SetField(72, 77, 877, 885, value);
			}
		}

		public string IdNumber
		{
			get
			{
				return GetField(78, 91, 765, 784);
			}
			set
			{
				SetField(78, 91, 765, 784, value);
			}
		}

		public string RevisionArea
		{
			get
			{
				return GetField(92, 93);
			}
			set
			{
				SetField(92, 93, value);
			}
		}

		public LedgerType? ContraLedgerType
		{
			get
			{
				return GetLedgerType(94);
			}
			set
			{
				SetLedgerType(94, value);
			}
		}

		public string ContraAccountNumber
		{
			get
			{
				return GetField(95, 100);
			}
			set
			{
				SetField(95, 100, value);
			}
		}

		public decimal AmountNok {
			get
			{
				return GetDecimal(101, 114);
			}
			set
			{
				SetDecimal(101, 114, null, null, value);
			}
		}

		/// <summary>
		/// EURO in the record is reported as EUR. The setter writes its value unchanged.
		/// </summary>
		public string Currency
		{
			get
			{
				var value = GetField(115, 119);
                return value == "EURO" ? "EUR" : value;
			}
			set
			{
				SetField(115, 119, value);
			}
		}

		public decimal CurrencyRate
		{
			get
			{
				return GetDecimal(120, 127, 987, 995);
			}
			set
			{
				SetDecimal(120, 127, 987, 995, value);
			}
		}

		public decimal Amount {
			get
			{
				return GetDecimal(128, 141);
			}
			set
			{
				SetDecimal(128, 141, null, null, value);
			}
		}

		public string Text {
			get
			{
				return GetField(142, 153, 709, 758);
			}
			// Passes Trim as the overflow behaviour, unlike the other setters in this class.
			set
			{
				SetField(142, 153, 709, 758, value, FieldSizeExceededBehavior.Trim);
			}
		}

		public int MainProjectNumber {
			get
			{
				return GetInt32(154, 159, 805, 813);
			}
			set
			{
				SetInt32(154, 159, 805, 813, value);
			}
		}

		public int ProjectNumber
		{
			get
			{
				return GetInt32(160, 165, 814, 822);
			}
			set
			{
				SetInt32(160, 165, 814, 822, value);
			}
		}

		public int TurnoverOrCostType {
			get
			{
				return GetInt32(166, 174);
			}
			set
			{
				SetInt32(166, 174, value);
			}
		}

		public string ReferenceInboundInvoice
		{
			get
			{
				return GetField(202, 215, 955, 974);
			}
			set
			{
				SetField(202, 215, 955, 974, value);
			}
		}

		public string Kid
		{
			get
			{
				return GetField(216, 247);
			}
			set
			{
				SetField(216, 247, value);
			}
		}

		/// <summary>
		/// Maps the ledger character: R to Inventory and H to Account. P throws
		/// NotSupportedException, a missing character gives null, and anything else gives None.
		/// </summary>
		private LedgerType? GetLedgerType(int position)
		{
			var typeChar = GetChar(position);
			if (typeChar == null)
			{
				return null;
			}
			else if (typeChar == 'R')
			{
				return LedgerType.Inventory;
			}
			else if (typeChar == 'H')
			{
				return LedgerType.Account;
			}
			else if(typeChar == 'P')
			{
				throw new NotSupportedException("LedgerType 'Prosjektkontering' is not supported");
			}

			return LedgerType.None;
		}

		/// <summary>
		/// Reverse mapping: null writes no character, and any value other than Inventory or
		/// Account, including None, throws.
		/// </summary>
		private void SetLedgerType(int position, LedgerType? value)
		{
			char? typeChar = null;
			if(value != null)
			{
				if(value == LedgerType.Inventory)
				{
					typeChar = 'R';
				}
				else if(value == LedgerType.Account)
				{
					typeChar = 'H';
				}
				else
				{
					throw new Exception(string.Format("Unexpected LedgerType '{0}'", value));
				}
			}

			SetChar(position, typeChar);
		}
	}
}
