/*
 * Base for fixed-width text records, where fields are addressed by one-based, inclusive character
 * positions. A record is built either from an existing line, for reading, or as a blank line of
 * spaces of a given length, for writing. Getters cut and trim substrings and convert them. Setters
 * clean, pad and splice a value into the record, and throw, cut or skip a value that is too long.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;

namespace Galsarix.Ics.FileFormats
{
	public abstract class RecordBase : IFixedFieldLengthLine
	{
		public enum FieldSizeExceededBehavior
		{
			Fail = 0,
			Trim = 1,
			Skip = 2
		}

		/// <summary>
		/// Record is taken as given; Record.Length later bounds every field, and a null record
		/// makes any field access throw.
		/// </summary>
		protected RecordBase(string record)
		{
			this.Record = record;
		}

		protected RecordBase(string record, int lineNumber) : this(record)
		{
			this.LineNumber = lineNumber;
		}

		protected RecordBase([NotNull] Line line) : this(line.Text)
		{
			if (line == null)
			{
				throw new ArgumentNullException(nameof(line));
			}

			this.LineNumber = line.Number;
		}

		/// <summary>
		/// Starts a record of the given length in spaces, so SetField can write any field inside
		/// it.
		/// </summary>
		protected RecordBase(int length)
		{
			this.Record = new string(' ', length);
		}

		public string Record { get; private set; }

		public int LineNumber { get; private set; }

		/// <summary>
		/// Positions are one-based and inclusive: (5, 8) gives the four characters at indexes 4 to
		/// 7. A start past the end gives null, and an end beyond the record is clipped to its
		/// length.
		/// </summary>
		protected string GetField(int start, int end, bool trim = true)
		{
			var begin = start - 1;
			if (begin >= this.Record.Length)
			{
				return null;
			}

			if (end > this.Record.Length)
			{
				end = this.Record.Length;
			}

			var result = this.Record.Substring(begin, end - begin);
			if (trim)
			{
				result = result.Trim();
			}
			return result;
		}

		/// <summary>
		/// A blank or absent character reads as null.
		/// </summary>
		protected char? GetChar(int position)
		{
			var s = this.GetField(position, position);
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}
			var value = s[0];
			return value == ' ' ? null : (char?)value;
		}

		/// <summary>
		/// A null value becomes an empty string in SetField, so the position is written as padding.
		/// </summary>
		protected void SetChar(int position, char? value)
		{
			this.SetField(position, position, value.HasValue ? value.ToString() : null);
		}

		protected int GetInt32(int start, int end)
		{
			var s = this.GetField(start, end);
			return s.ToInt32();
		}

		protected int? GetInt32Nullable(int position)
		{
			return this.GetInt32Nullable(position, position);
		}

		protected int? GetInt32Nullable(int start, int end)
		{
			var s = this.GetField(start, end);
			return string.IsNullOrEmpty(s) ? null : (int?)s.ToInt32();
		}

		protected long GetInt64(int start, int end)
		{
			var s = this.GetField(start, end);
			return s.ToInt64();
		}

		protected virtual decimal GetDecimal(int start, int end)
		{
			var s = this.GetField(start, end);
			return s.ToDecimal();
		}

		protected virtual decimal? GetDecimalNullable(int start, int end)
		{
			var s = this.GetField(start, end);
			return s.ToDecimalNullable();
		}

		protected long? GetInt64Nullable(int start, int end)
		{
			var s = this.GetField(start, end);
			return string.IsNullOrEmpty(s) ? null : (long?)s.ToInt64();
		}

		protected virtual void SetField(int start, int end, string value, FieldSizeExceededBehavior fieldSizeExceeded)
		{
			this.SetField(start, end, value, rightAlign: false, fieldSizeExceeded: fieldSizeExceeded);
		}

		/// <summary>
		/// Checks the range, flattens tabs and line breaks to spaces and trims the value, handles
		/// overflow, pads it to the exact field width and replaces that slice. With a record of
		/// length 10, (3, 5, "ab", rightAlign: true) writes " ab" at indexes 2 to 4. Any failure,
		/// including range errors, is rethrown with the value and positions.
		/// </summary>
		protected virtual void SetField(int start, int end, string value, bool rightAlign = false, FieldSizeExceededBehavior fieldSizeExceeded = FieldSizeExceededBehavior.Fail, char? paddingCharacter = null, bool trimLeft = false)
		{
			try
			{
				var expectedSize = end - start + 1;
				var begin = start - 1;
				if (start > end)
				{
					throw new InvalidOperationException("End must be greater than or equal to start");
				}
				if (start < 1)
				{
					throw new InvalidOperationException("First position is 1, could not use " + start);
				}
				if (end > this.Record.Length)
				{
					throw new InvalidOperationException($"End {end} is greater than record length {this.Record.Length}");
				}
				// "\r\n" is replaced before a lone "\r", so a Windows line break becomes one space
				// and not two.
				value = (value ?? "")
					.Replace('\t', ' ')
					.Replace("\r\n", " ")
					.Replace("\r", "")
					.Replace('\n', ' ')
					.Trim();
				if (value.Length > expectedSize)
				{
					if (fieldSizeExceeded == FieldSizeExceededBehavior.Trim)
					{
						value = value.MaxLength(expectedSize, trimLeft || rightAlign); // Chop off trailing or leading chars
					}
					else if (fieldSizeExceeded == FieldSizeExceededBehavior.Fail)
					{
						throw new InvalidOperationException("The following is longer than field size " + expectedSize + Environment.NewLine + value);
					}
					else if (fieldSizeExceeded == FieldSizeExceededBehavior.Skip)
					{
						// Skip leaves the record exactly as it was.
						return;
					}
				}
				var paddingChar = paddingCharacter ?? ' ';
				// Padding keeps the value's length equal to the field's, so the StringBuilder
				// splice below never changes the record's length.
				value = rightAlign ? value.PadLeft(expectedSize, paddingChar) : value.PadRight(expectedSize, paddingChar);
				var s = new StringBuilder(this.Record);
				s.Remove(begin, expectedSize);
				s.Insert(begin, value);
				this.Record = s.ToString();
			}
			catch (Exception ex)
			{
				throw new Exception(
					$"Failed to write value '{value}' in position {start}-{end}. RecordLength={this.Record.Length}, RightAlign={rightAlign}, FieldSizeExceededBehavior={fieldSizeExceeded}", ex);
			}
		}

		public void SetInt64(int start, int end, long value, bool rightAlign = true)
		{
			this.SetField(start, end, value.ToString(), rightAlign);
		}

		public void SetInt64(int start, int end, long? value, bool rightAlign = true, bool padWithZeros = false)
		{
			// A null value with zero padding writes all zeros, e.g. positions 1 to 5 become
			// "00000".
			this.SetField(start, end, value.HasValue ? value.Value.ToString() : null, rightAlign, paddingCharacter: padWithZeros ? '0' : ' ');
		}

		public void SetInt32(int start, int end, int value, bool rightAlign = true, bool padWithZeros = false)
		{
			// With padWithZeros, 42 in positions 1 to 5 is written as "00042".
			this.SetField(start, end, value.ToString(), rightAlign, paddingCharacter: padWithZeros ? '0' : ' ');
		}

		public void SetInt32(int start, int end, int? value, bool rightAlign = true, bool padWithZeros = false)
		{
			this.SetField(start, end, value.HasValue ? value.Value.ToString() : null, rightAlign, paddingCharacter: padWithZeros ? '0' : ' ');
		}

		public override string ToString()
		{
			return this.Record;
		}

		#region Implementation of IFixedFieldLengthLine
		string IFixedFieldLengthLine.Raw
		{
			get { return this.Record; }
		}
		#endregion Implementation of IFixedFieldLengthLine
	}
}
