/*
 * Fixed-width record layouts over InfoEasyFileRecord: a 26-character start record and a
 * 716-character reminder record. Each property reads or writes one column range of the underlying
 * string. The string constructors parse an existing line and throw unless its first character is
 * the expected record type, while the parameterless ones create a record of the right length.
 */
using System;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
    // ReSharper disable ArgumentsStyleLiteral 
    public class InfoEasyFileStartRecord : InfoEasyFileRecord
    {
        public InfoEasyFileStartRecord(string record) : base(record)
        {
            if (record[0] != RecordTypeStartRecord)
            {
                throw new Exception($"Invalid exception type '{record[0]}'");
            }
        }

        /// <summary>
        /// Field ranges here run from 2 to 26, matching the length passed to the base constructor,
        /// with the first character holding the record type.
        /// </summary>
        public InfoEasyFileStartRecord() : base(26, RecordTypeStartRecord)
        {
        }

        public int BatchNumber
        {
            get { return GetInt32(2, 6); }
            set { SetInt32(2, 6, value); }
        }

        public int Year
        {
            get { return GetInt32(7, 10); }
            set { SetInt32(7, 10, value); }
        }

        public int Period
        {
            get { return GetInt32(11, 12); }
            set { SetInt32(11, 12, value); }
        }

        public string BatchDescription
        {
            get { return GetField(13, 24); }
            // Descriptions longer than the 13 to 24 range are trimmed instead of failing.
            set { SetField(13, 24, value, FieldSizeExceededBehavior.Trim); }
        }

        public int InternalPosition
        {
            get { return GetInt32(25, 26); }
            set { SetInt32(25, 26, value); }
        }
    }

	public class InfoEasyReminderRecord : InfoEasyFileRecord
	{
		public InfoEasyReminderRecord(string record) : base(record)
		{
			if (record[0] != RecordTypeReminder)
			{
				throw new Exception($"Invalid exception type '{record[0]}'");
			}
		}

		public InfoEasyReminderRecord() : base(716, RecordTypeReminder)
		{
		}

		/// <summary>
		/// A single-character code, which the reminder writer always sets to "D".
		/// </summary>
		public string RecordCode
		{
			get { return GetField(2, 2); }
			set { SetField(2, 2, value); }
		}

		public string CustomerNumber
		{
			get { return GetField(3, 11); }
			set { SetField(3, 11, value, true); }
		}

		public string InvoiceNumber
		{
			get { return GetField(12, 20); }
			set { SetField(12, 20, value, true); }
		}

		public string VoucherNumber
		{
			get { return GetField(21, 29); }
			set { SetField(21, 29, value, true); }
		}

		public string ReminderCode
		{
			get { return GetField(161, 161); }
			set { SetField(161, 161, value); }
		}

		public string ReminderLevel
		{
			get { return GetField(162, 162); }
			set { SetField(162, 162, value); }
		}

		/// <summary>
		/// The reminder writer fills this only on code "1" records.
		/// </summary>
		public DateTime? ReminderDate
		{
			get { return GetDate(163); }
			set { SetDate(163, value); }
		}

		public DateTime? InterestDate
		{
			get { return GetDate(171); }
			set { SetDate(171, value); }
		}

		/// <summary>
		/// Free text occupies columns 187 to 698, the longest field in the record; the reminder
		/// writer fills it on code "5" records.
		/// </summary>
		public string Text
		{
			get { return GetField(187, 698); }
			set { SetField(187, 698, value); }
		}
	}
    // ReSharper restore ArgumentsStyleLiteral 
}
