using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Datev
{
	/// <summary>
	/// The second record in a Datev txt file.
	/// All values are the same regardless of format version, except for EntryBatchRecord.
	/// Note that the full description is as shown below, with the contents in angle brackets but without the brackets themselves:
	/// 
	/// Felddefinitionszeile#<field-1-description-1>#<field-1-description-2>#<field-n-description-1>[#<field-n-description-2>]
	/// </summary>
	internal class DatevFieldDescriptionsRecord : DatevRecord
	{
		/// <summary>
		/// The field description row always comes second, right after the header row.
		/// </summary>
		private static readonly int _lineNumber = 2;

		/// <summary>
		/// The values are kept exactly as given, with no fixed field count, since the number of
		/// descriptions depends on the format.
		/// </summary>
		public DatevFieldDescriptionsRecord(IEnumerable<string> values)
			: base(_lineNumber, values, (string)null)
		{
		}
	}
}
