/*
 * Holds one product record of twenty fields: a required product number, plus a name and unit code
 * each cut to 40 characters.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro
{
	public class UniMicroProductFileRecord : UniMicroFileRecord
	{
		private const int FIELDS = 20;

		public UniMicroProductFileRecord(int lineNumber)
			: base(lineNumber, FIELDS, UniMicroAccountingFileRecordType.Product)
		{
		}

		public UniMicroProductFileRecord(int lineNumber, string line, char separator)
			: base(lineNumber, line, separator)
		{
		}

		public string ProductNumber
		{
			get => this[1];
			set
			{
				if (value == null || value.IsNullOrEmpty()) throw new ArgumentNullException(nameof(value));
				// The length limit reuses FIELDS, so changing the field count would also change
				// the allowed product number length.
				if (value.Length > FIELDS) throw new ArgumentOutOfRangeException(nameof(value), "Maximum 20 characters");
				this[1] = value;
			}
		}

		public string ProductName { get => this[2]; set => this[2] = value.MaxLength(40); }
		public string UnitCode { get => this[3]; set => this[3] = value.MaxLength(40); }
	}
}
