/*
 * Wraps an OcrRecord as the end record of a KID change assignment (format code NY, service 21,
 * type 27, record type 88). Unlike the payment claim end record, the sum and due-date fields are
 * plain integers, and the KID change writer sets only the two counts.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
	public class AvtalegiroOppdragEndreKidFastBetalingsoppdragSlutt : OcrRecordWrapperBase
	{
		public AvtalegiroOppdragEndreKidFastBetalingsoppdragSlutt() : base(new OcrRecord())
		{
			Record.FormatCode = "NY";
			Record.Service = 21;
			Record.TypeNumber = 27;
			Record.RecordType = 88;
		}

		public int AntallTransaksjoner
		{
			get { return Record.GetInt32(9, 16); }
			set { Record.SetValue(9, 16, value); }
		}

		public int AntallRecords
		{
			get { return Record.GetInt32(17, 24); }
			set { Record.SetValue(17, 24, value); }
		}

		public int SumBeløp
		{
			get { return Record.GetInt32(25, 41); }
			set { Record.SetValue(25, 41, value); }
		}

		public int FørsteForfall
		{
			get { return Record.GetInt32(42, 47); }
			set { Record.SetValue(42, 47, value); }
		}

		public int SisteForfall
		{
			get { return Record.GetInt32(48, 53); }
			set { Record.SetValue(48, 53, value); }
		}
	}
}
