/*
 * Wraps an OcrRecord as the start record of a KID change assignment (format code NY, service 21,
 * type 27, record type 20) with a batch number and old and new account numbers.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
	public class AvtalegiroOppdragEndreKidFastBetalingsoppdragStart : OcrRecordWrapperBase
	{
		public AvtalegiroOppdragEndreKidFastBetalingsoppdragStart() : base(new OcrRecord())
		{
			Record.FormatCode = "NY";
			Record.Service = 21;
			Record.TypeNumber = 27;
			Record.RecordType = 20;
		}

		public string BatchNumber
		{
			get { return Record.GetString(18, 24); }
			// Cut to seven characters; the writer's batch number, such as "0305002", is exactly
			// seven.
			set { Record.SetValue(18, 24, value.MaxLength(7, false), false); }
		}

		public string OldAccountNumber
		{
			get { return Record.GetString(25, 35); }
			// Account numbers are cut to 11 characters but, unlike the payment claim start record,
			// not checked for digits.
			set { Record.SetValue(25, 35, value.MaxLength(11), false); }
		}

		public string NewAccountNumber
		{
			get { return Record.GetString(36, 46); }
			set { Record.SetValue(36, 46, value.MaxLength(11), false); }
		}
	}
}
