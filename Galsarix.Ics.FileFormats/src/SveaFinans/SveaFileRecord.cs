/*
 * Defines the shared base for fixed-width records: each record passes its total length to
 * RecordBase, writes its record type at positions 1–2 and the creditor number at 3–9, and gives
 * subclasses helpers to read and write dates and signed amounts. Positions are inclusive, so an
 * eight-character yyyyMMdd date runs from start to start + 7.
 */
using System;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
	public abstract class SveaFileRecord : RecordBase
	{
		protected const string DateFormat = "yyyyMMdd";
		
		protected SveaFileRecord(int length, string recordType, int creditorNumber)
			: base(length)
		{
			RecordType		= recordType;
			CreditorNumber	= creditorNumber;
		}
		
		public string RecordType
		{
			get { return GetField(1, 2); }
			private set { SetField(1, 2, value); }
		}
		
		public int CreditorNumber
		{
			get { return GetInt32(3, 9); }
			private set { SetInt32(3, 9, value); }
		}
		
		/// <summary>
		/// These shorthand overloads always pass true for both trailing flags of the matching
		/// RecordBase overloads.
		/// </summary>
		protected void SetInt32(int start, int end, int value) { SetInt32(start, end, value, true, true); }
		protected void SetInt32(int start, int end, int? value) { SetInt32(start, end, value, true, true); }
		protected void SetInt64(int start, int end, long? value) { SetInt64(start, end, value, true, true); }
		
		protected DateTime? GetDateNullable(int start)
		{
			DateTime value;
			if (TryGetDate(start, out value))
				return value;
			
			return null;
		}
		
		/// <summary>
		/// A blank date field returns false with DateTime.MinValue instead of trying to parse it.
		/// GetDateNullable turns that false into null, while GetDate throws.
		/// </summary>
		private bool TryGetDate(int start, out DateTime value)
		{
			if (string.IsNullOrEmpty(GetField(start, start + DateFormat.Length - 1)))
			{
				value = DateTime.MinValue;
				return false;
			}
			
			return DateTime.TryParseExact(GetField(start, start + DateFormat.Length - 1), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
		}
		
		protected DateTime GetDate(int start)
		{
			DateTime value;
			if (TryGetDate(start, out value))
				return value;
			
			throw new Exception("Failed to get date in position " + start);
		}
		
		protected void SetDate(int start, DateTime? value)
		{
			// A null date passes null text to SetField, so how the field is blanked depends on
			// RecordBase.
			string text = value != null ? value.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : null;
			SetField(start, start + DateFormat.Length - 1, text);
		}
		
		/// <summary>
		/// Amounts are stored as whole hundredths, with the last position holding the sign unless
		/// absolute is set. For example, -12.5 in positions 1–8 puts '-' at 8 and "0001250" in 1–7.
		/// Values too long for the field use FieldSizeExceededBehavior.Fail.
		/// </summary>
		protected void SetDecimal(int start, int end, decimal value, bool absolute = false)
		{
			if (!absolute)
			{
				if (value < 0)
					SetChar(end, '-');
				else
					SetChar(end, '+');
			}
			
			SetField(start, end - (absolute ? 0 : 1), (Math.Abs(value) * 100).ToString("0", CultureInfo.InvariantCulture), true, FieldSizeExceededBehavior.Fail, '0');
		}
		
		protected decimal GetDecimal(int start, int end, bool absolute = false)
		{
			// This reverses SetDecimal: "0001250-" reads as 1250 / 100 = 12.50, and the trailing
			// '-' then negates it.
			decimal value = Convert.ToDecimal(GetField(start, end - (absolute ? 0 : 1)), CultureInfo.InvariantCulture) / 100;
			if (!absolute)
			{
				if (GetChar(end) == '-')
					return -value;
			}
			
			return value;
		}
		
		protected decimal? GetDecimalNullable(int start, int end)
		{
			// A field that is empty or all zeros reads as null, so a stored zero cannot be told
			// apart from a missing value. Non-empty fields are read in the signed form.
			if (!string.IsNullOrEmpty(GetField(start, end).TrimStart('0')))
				return GetDecimal(start, end);
			
			return null;
		}
	}
}
