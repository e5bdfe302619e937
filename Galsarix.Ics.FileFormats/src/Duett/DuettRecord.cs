/*
 * Base for fixed-width Duett record lines, adding date and amount field helpers on top of
 * RecordBase's GetField and SetField.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JetBrains.Annotations;

namespace Galsarix.Ics.FileFormats.Duett
{
	public abstract class DuettRecord : RecordBase
	{
		/// <summary>
		/// Parses an existing line, padding it with spaces to minimumLength so a short line still
		/// exposes every field; a null line becomes all spaces.
		/// </summary>
		protected DuettRecord(string record, [NonNegativeValue] int minimumLength, [NonNegativeValue] int lineNumber)
			: base((record ?? "").PadRight(minimumLength))
		{
		}

		protected DuettRecord([NonNegativeValue] int length) : base(length)
		{
		}

		/// <summary>
		/// Dates take eight characters, from start to start+7, as dd.MM.yy.
		/// </summary>
		protected DateTime GetDateTime(int start) => DateTime.ParseExact(GetField(start, start + 7), "dd.MM.yy", CultureInfo.InvariantCulture);
		protected void SetDateTime(int start, DateTime value) => SetField(start, start + 7, value.ToString("dd.MM.yy"));
		protected void SetDateTime(int start, DateTime? value)
		{
			if (value == null)
			{
				SetField(start, start + 7, null);
			}
			else
			{
				SetDateTime(start, value.Value);
			}
		}

		protected void SetAmount(int start, [NonNegativeValue] int end, decimal value)
		{
			var length = end - start + 1;
			// Three characters are reserved for the separator and two decimals. The 12-character
			// field 34–45 allows 10^9-1 = 999999999, and a negative value gives up one more unit
			// for its sign (999999998).
			var maxAmount = Math.Pow(10, length - 3) - 1;
			if (value < 0m) maxAmount--;
			if (Math.Abs((double)value) > maxAmount)
			{
				throw new ArgumentOutOfRangeException($"Value {value} is above max value {maxAmount}, field length is {length}");
			}

			// nb-NO formatting writes a comma as decimal separator, so 1234.5 becomes 1234,50;
			// GetAmount parses with the same culture.
			SetField(start, end, value.ToString("0.00", _norwegian), true);
		}

		protected decimal GetAmount(int start, int end) => decimal.Parse(GetField(start, end), _norwegian);

		private readonly CultureInfo _norwegian = new CultureInfo("nb-NO");
	}
}
