/*
 * Wraps one line of a settlement file and exposes its fourteen positional columns as typed
 * properties. The constructor hands the ";" separator and the '"' quote character to the CsvLine
 * base. Each property reads its column only when it is called, so a malformed value fails only
 * when that property is read.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo.Settlement
{
	public class SyteVoSettlementRecord : CsvLine
	{
		public SyteVoSettlementRecord(int number, string line)
			: base(number, line, ";", ';', "\"")
		{
		}

		protected override string DateFormat
		{
			get { return "ddMMyy"; }
		}

		public string RecordType
		{
			get { return this[0]; }
		}

		public DateTime Date
		{
			// The compact day-month-two-digit-year form is tried first; the general ParseDate runs
			// only when that fails.
			get { return this[1].TryParseDateExact(DateFormat) ?? this[1].ParseDate(); }
		}

		public string CreditorNumber
		{
			get { return this[2]; }
		}

		public string CreditorName
		{
			get { return this[3]; }
		}

		public string InvoiceNumber
		{
			get { return this[4]; }
		}

		public string AccountNumber
		{
			get { return this[5]; }
		}

		public string Text
		{
			get { return this[6]; }
		}

		public string DebtorNumber
		{
			get { return this[7]; }
		}

		public decimal Amount
		{
			// Invariant culture means the column must use a period as the decimal separator, such
			// as "1234.50".
			get { return this[8].ToDecimal(CultureInfo.InvariantCulture); }
		}

		public string Id
		{
			get { return this[9]; }
		}

		public string BankAccountNumber
		{
			get { return this[10]; }
		}

		public string Kid
		{
			get { return this[11]; }
		}

		public string CaseReference
		{
			get { return this[12]; }
		}

		public string CaseNumber
		{
			get { return this[13]; }
		}
	}
}
