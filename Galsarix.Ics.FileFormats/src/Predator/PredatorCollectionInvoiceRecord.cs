using System;

namespace Galsarix.Ics.FileFormats.Predator
{
    public class PredatorCollectionInvoiceRecord : PredatorCollectionFileRecord
    {
        /// <summary>
        /// Record length. Kid runs from position 135 to the end of the record.
        /// </summary>
        public const int Length = 159;

        public PredatorCollectionInvoiceRecord()
            : base(Length, 'S')
        {
        }

        public PredatorCollectionInvoiceRecord(Line line)
            : base(line)
        {
        }

        // C-String(30) Klartextbeskrivelse for kravet.
        public string InvoiceDescription
        {
            get { return GetField(3, 32, true); }
            // An overlong description is trimmed to fit the field.
            set { SetField(3, 32, value, FieldSizeExceededBehavior.Trim); }
        }

        // C-String(20) Originalfakturanummer 
        public string InvoiceNumber
        {
            get { return GetField(33, 52, true); }
            set { SetField(33, 52, value); }
        }

        // Yymmdd  Fakturans förfallodatum. Kravsystemet beräknar Purredatum, utifrån fakturadatum och betalningsdagar.
        public DateTime InvoiceDate
        {
            get { return GetDate(53); }
            set { SetDate(53, value); }
        }

        // C-String(2) Antal dagar till betalningstid, anges i provsystemet för att beräkna purredatum i stället för förfallodatum.
        public int PaymentDueDays
        {
            get { return GetInt32(61, 62); }
            // Only 1 to 99 days fit the two-digit field; any other value is written as 0.
            set { SetInt32(61, 62, value > 0 && value < 100 ? value : 0); }
        }

        // 0-8 Räntetyp (ränteklass). Anges från provsystemets egen ränteregistrering.
        public int? InterestType
        {
            // A blank interest type reads as 3, and null is written as 3.
            get { return GetInt32Nullable(63, 63) ?? 3; }
            set { SetInt32(63, 63, value ?? 3); }
        }

        // 999V99  Räntesats i procent.
        public decimal? InterestRate
        {
            get { return GetDecimalNullable(64, 67); }
            set { SetDecimal(64, 67, value); }
        }

        // Yymmdd  Datum som Räntan skall beräknas intill. Lämnas tom fylls Räntetabells datum i av Provsystemet. 
        public DateTime? InterestCalculationStopDate
        {
            get { return GetDateNullable(68); }
            set { SetDate(68, value); }
        }

        // 9999999V99  Fakturans totalbelopp. Lämnas blank kan inte påminnelse ges. Påminnelse- och Inkassoavgifter sätts utifrån fakturans totalbelopp
        public decimal? Amount
        {
            get { return GetDecimalNullable(76, 85); }
            set { SetDecimal(76, 85, value); }
        }

        public decimal Remainder
        {
            get { return GetDecimal(86, 95); }
            set { SetDecimal(86, 95, value); }
        }

        // 9999999V99  På belopp som överstiger belopp i ”Fakturan totalbelopp” Beräknas ränta
        public decimal? InterestAmount
        {
            // This field ends at 105, directly before InterestStartDate begins at 106.
            get { return GetDecimalNullable(96, 105); }
            set { SetDecimal(96, 105, value); }
        }

        // Yymmdd  Ränta löper från datum
        public DateTime InterestStartDate
        {
            get { return GetDate(106); }
            set { SetDate(106, value); }
        }

        // X(8)    Obligatoriskt för kundens arbetsprodukt
        public string ProjectOrDepartmentNumber
        {
            get { return GetField(114, 121, true); }
            // An overlong project or department number is handled with
            // FieldSizeExceededBehavior.Skip.
            set { SetField(114, 121, value, FieldSizeExceededBehavior.Skip); }
        }

        // 9999999V99  Momsbelopp för beräkning av den totala inkassoräntan.
        public decimal? VatAmount
        {
            get { return GetDecimalNullable(122, 131); }
            set { SetDecimal(122, 131, value); }
        }

        // C-String(3) ”SEK”.  Kan utelämnas då default currency anges. 
        public string Currency
        {
            get { return GetField(132, 134, true); }
            set { SetField(132, 134, value); }
        }

        // Sist i posten  X(25)    Detta fält används om du vill skicka med OCR nummer/refererensnummer för en post. I fältet kan även acceptansbokstaven samt Digit check skickas med, i så fall flyttas all information i fältet fram åt vänster med en plats.
        public string Kid
        {
            get { return GetField(135, Length, true); }
            set { SetField(135, Length, value); }
        }
    }
}
