/*
 * Wraps an OcrRecord as the end record of a payment claim assignment: format code NY, service 21,
 * record type 88, with no type number set by the constructor. It carries the transaction and
 * record counts, the amount sum and the earliest and latest due dates.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragBetalingskravSlutt : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragBetalingskravSlutt(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragBetalingskravSlutt() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.RecordType = 88;
        }

        public int AntallTransaksjoner
        {
            get { return Record.GetInt32(9, 16); }
            set { Record.SetValue(9, 16, value); }
        }

        /// <summary>
        /// The payment claim writer stores two records per voucher plus two here, e.g. 8 for three
        /// vouchers.
        /// </summary>
        public int AntallRecords
        {
            get { return Record.GetInt32(17, 24); }
            set { Record.SetValue(17, 24, value); }
        }

        public decimal SumBeløp
        {
            get { return Record.GetAmount(25, 41); }
            set { Record.SetAmount(25, 41, value); }
        }

        /// <summary>
        /// Stored in six positions, 42–47; the last due date follows directly in 48–53.
        /// </summary>
        public DateTime FørsteForfallsdato
        {
            get { return Record.GetDate(42, 47); }
            set { Record.SetValue(42, 47, value); }
        }

        public DateTime SisteForfallsdato
        {
            get { return Record.GetDate(48, 53); }
            set { Record.SetValue(48, 53, value); }
        }
    }
}
