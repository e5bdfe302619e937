/*
 * Wraps an OcrRecord as the start record of a payment claim assignment (format code NY, service
 * 21, record type 20), holding the assignment number and the assignment account.
 */
using System;
using System.Linq;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragBetalingskravStart : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragBetalingskravStart(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragBetalingskravStart() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.RecordType = 20;
        }

        /// <summary>
        /// Positions 18–24, so only numbers of up to seven digits fit.
        /// </summary>
        public int Oppdragsnummer
        {
            get { return Record.GetInt32(18, 24); }
            set { Record.SetValue(18, 24, value); }
        }

        public string Oppdragskonto
        {
            get { return Record.GetString(25, 35); }
            set
            {
                // Null, any length other than 11, or any non-digit character is rejected with
                // ArgumentException before the record changes.
                if (value == null || value.Length != 11 || value.Any(c => c < '0' || c > '9'))
                {
                    throw new ArgumentException("Ugyldig kontonummer: " + value, nameof(value));
                }

                Record.SetValue(25, 35, value, false);
            }
        }
    }
}
