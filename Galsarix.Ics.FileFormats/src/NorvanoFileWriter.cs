using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// As the name indicates, this base clase writes files with NORVANO file handling. The system that reads
	/// NORVANO files (by PwC) have "config" files that tells it what the content of the files are. But this
	/// base class is the common format.
	/// </summary>
	public abstract class NorvanoFileWriter : IVoucherFileWriter
	{
		private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

		public abstract void Write(Stream stream, IEnumerable<IVoucher> vouchers);

		protected void WriteColumn(ColumnWriter writer, string value)
		{
			// Every column is written quoted, including empty ones.
			writer.WriteColumn(value, true); // Quote all columns.
		}

		protected void WriteColumn(ColumnWriter writer, DateTime? value)
		{
			// A null date is written as an empty quoted column.
			writer.WriteColumn(value != null ? value.Value.ToString("yyyy-MM-dd", Norwegian) : String.Empty, true);
		}

		protected void WriteColumn(ColumnWriter writer, int? value)
		{
			writer.WriteColumn(value != null ? value.Value.ToString("0", Norwegian) : String.Empty, true);
		}

		protected void WriteColumn(ColumnWriter writer, decimal? value)
		{
			// Decimals always have two decimals and the Norwegian separator, so 1234.5 is written
			// as "1234,50"; the "0.00" format adds no group separators.
			writer.WriteColumn(value != null ? value.Value.ToString("0.00", Norwegian) : String.Empty, true);
		}
	}
}
