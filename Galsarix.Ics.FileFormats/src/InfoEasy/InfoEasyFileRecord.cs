/*
 * Base class for InfoEasy fixed-position records. It adds record-type constants and typed date,
 * decimal and integer accessors on top of RecordBase's raw field methods. Many numeric fields have
 * both a normal and an extended position: reads prefer the extended one, and writes fill both.
 * Dates are stored as yyyyMMdd.
 */
using System;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
	public abstract class InfoEasyFileRecord : RecordBase
	{
		/// <summary>
		/// These are the first-character codes of each line type; Read tests for '8' and '7'.
		/// </summary>
		public static char RecordTypeReminder = '6';
		public static char RecordTypeStartRecord = '9';
		public static char RecordTypeTransaction = '7';
		public static char RecordTypeCustomer = '8';

		private const string DATE_FORMAT = "yyyyMMdd";

		protected InfoEasyFileRecord(string record)
			: base(record)
		{
		}

		/// <summary>
		/// Builds a new, empty record of the given length with its type already set.
		/// </summary>
		protected InfoEasyFileRecord(int length, char recordType)
			: base(length)
		{
			RecordType = recordType;
		}

		public char? RecordType
		{
			get => GetChar(1);
			private set => SetChar(1, value);
		}

		/// <summary>
		/// The end position is start + 7, matching the eight characters of yyyyMMdd. A blank or
		/// unparseable field gives null instead of throwing.
		/// </summary>
		protected DateTime? GetDate(int start)
		{
			var endDate = start + 7;
			if (DateTime.TryParseExact(GetField(start, endDate, true), DATE_FORMAT, CultureInfo.InvariantCulture,
									   DateTimeStyles.None, out var date))
			{
				return date;
			}
			return null;
		}

		protected void SetDate(int start, DateTime? value)
		{
			var endDate = start + 7;
			if (value != null)
			{
				SetField(start, endDate, value.Value.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
			}
			else
			{
				SetField(start, endDate, (string) null);
			}
		}

		protected override decimal GetDecimal(int start, int end)
		{
			return GetDecimal(start, end, null, null);
		}

		protected decimal GetDecimal(int start, int end, int? extendedStart, int? extendedEnd)
		{
			return GetDecimalNullable(start, end, extendedStart, extendedEnd) ?? 0;
		}

		protected override decimal? GetDecimalNullable(int start, int end)
		{
			return GetDecimalNullable(start, end, null, null);
		}

		/// <summary>
		/// Norwegian culture is used only when the text has exactly one comma and no dot, so
		/// "1234,50" parses as 1234.50. "1.234,50" is parsed with the invariant culture, and
		/// because Float style allows no thousands separators it throws a FormatException that
		/// names the value and the culture.
		/// </summary>
		public decimal? GetDecimalNullable(int start, int end, int? extendedStart, int? extendedEnd)
		{
			var value = GetField(start, end, extendedStart, extendedEnd);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}

			var culture = value.Count(c => c == '.') == 0 && value.Count(c => c == ',') == 1 ? new CultureInfo("nb-NO") : CultureInfo.InvariantCulture;
			try
			{
				return decimal.Parse(value, NumberStyles.Float, culture);
			}
			catch (FormatException e)
			{
				throw new FormatException($"Failed to parse '{value}' as Decimal using culture {culture.DisplayName}", e);
			}
		}

		/// <summary>
		/// Writes the normal field with two decimals and the extended field with four, both
		/// right-aligned: 12.5 becomes "12.50" and "12.5000". A null value clears both fields.
		/// </summary>
		protected void SetDecimal(int start, int end, int? extendedStart, int? extendedEnd, decimal? value)
		{
			if (value != null)
			{
				SetField(start, end, value.Value.ToString("#.00", CultureInfo.InvariantCulture), true);
				if (extendedStart != null && extendedEnd != null)
				{
					SetField(extendedStart.Value, extendedEnd.Value, value.Value.ToString("#.0000", CultureInfo.InvariantCulture), true);
				}
			}
			else
			{
				SetField(start, end, extendedStart, extendedEnd, null, false);
			}
		}

		/// <summary>
		/// Like the decimal getters, this reads the extended field first.
		/// </summary>
		protected int GetInt32(int start, int end, int extendedStart, int extendedEnd)
		{
			return GetField(start, end, extendedStart, extendedEnd).ToInt32();
		}

		protected void SetInt32(int start, int end, int extendedStart, int extendedEnd, int? value, bool rightAlign = true)
		{
			var stringValue = value != null ? value.Value.ToString() : "";
			SetField(start, end, extendedStart, extendedEnd, stringValue, rightAlign);
		}

		/// <summary>
		/// The extended value wins unless it is empty or "0". For example, an extended "0" with a
		/// normal "15" returns "15".
		/// </summary>
		protected string GetField(int start, int end, int? extendedStart, int? extendedEnd)
		{
			if (extendedStart != null && extendedEnd != null)
			{
				var extendedValue = GetField(extendedStart.Value, extendedEnd.Value, true);
				if (!string.IsNullOrEmpty(extendedValue) && extendedValue != "0")
				{
					return extendedValue;
				}
			}

			return GetField(start, end, true);
		}

		/// <summary>
		/// Always left-aligned.
		/// </summary>
		protected void SetField(int start, int end, int extendedStart, int extendedEnd, string value, FieldSizeExceededBehavior fieldSizeExceeded)
		{
			SetField(start, end, extendedStart, extendedEnd, value, false, fieldSizeExceeded);
		}

		protected void SetField(int start, int end, int? extendedStart, int? extendedEnd, string value, bool rightAlign = false, FieldSizeExceededBehavior fieldSizeExceeded = FieldSizeExceededBehavior.Fail)
		{
			// When an extended field exists, the short field uses Skip, so a value too long for it
			// can still be stored in the extended field. rightAlign is passed only with the
			// extended field.
			SetField(start, end, value, (extendedStart != null && extendedEnd != null) ? FieldSizeExceededBehavior.Skip : fieldSizeExceeded);
			if (extendedStart != null && extendedEnd != null)
			{
				SetField(extendedStart.Value, extendedEnd.Value, value, rightAlign, fieldSizeExceeded);
			}
		}
	}
}
