using System;

namespace Galsarix.Ics.FileFormats.Predator
{
    /// <summary>
    /// Invoice line, record type 'F', 196 characters, written after its debtor line.
    /// </summary>
    public class PredatorInvoiceRecord : PredatorInvoiceFileRecord
    {
        public const int Length = 196;

        public PredatorInvoiceRecord() : base(Length, 'F')
        {
        }

        /// <summary>
        /// Invoice number (för databas: reskontrafakturans fakturanummer)
        /// </summary>
        public string InvoiceNumber
        {
            get => GetField(2, 10);
            set => SetField(2, 10, value);
        }

        /// <summary>
        /// Unique id/Date (Datum/unik ID)
        /// </summary>
        public DateTime Date
        {
            // Throws if blank or not yyyyMMdd; DateDue returns null instead.
            get => GetDate(11);
            set => SetDate(11, value);
        }

        /// <summary>
        /// Due date
        /// </summary>
        public DateTime? DateDue
        {
            get => GetDateNullable(19);
            set => SetDate(19, value);
        }

        /// <summary>
        /// Interest rate
        /// </summary>
        public decimal? InterestRate
        {
            get => GetDecimalNullable(27, 30);
            // Positions 27 to 30: a sign and three digits, so at most 9.99.
            set => SetDecimal(27, 30, value);
        }

        /// <summary>
        /// Amount (Reskontrans till belopp)
        /// </summary>
        public decimal Amount
        {
            get => GetDecimal(31, 40);
            set => SetDecimal(31, 40, value);
        }

        /// <summary>
        /// Description (Benämning)
        /// </summary>
        public string Text
        {
            get => GetField(41, 70);
            set => SetField(41, 70, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Contra-entry (Motbokning)
        /// </summary>
        public string ContraEntry
        {
            get => GetField(71, 90);
            set => SetField(71, 90, value);
        }

        /// <summary>
        /// Sales person (Säljare)
        /// </summary>
        public string SalesPerson
        {
            get => GetField(91, 105);
            set => SetField(91, 105, value);
        }

        /// <summary>
        /// Payment id (Betalningsid)
        /// </summary>
        public string PaymentId
        {
            get => GetField(106, 130);
            set => SetField(106, 130, value);
        }

        /// <summary>
        /// Creditor number (Kreditorens identifikationsnummer)
        /// </summary>
        public string CreditorNumber
        {
            // Starts at 131, right after the last position of PaymentId.
            get => GetField(131, 136);
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Left zero-padded to 6 characters; longer values throw. For example "42" becomes
                // "000042".
                SetField(131, 136, value, true, FieldSizeExceededBehavior.Fail, '0');
            }
        }

        /// <summary>
        /// Reserved
        /// </summary>
        public string Filler
        {
            get => GetField(137, 156);
            set
            {
                // Only null is accepted, so the reserved positions stay blank.
                if (value != null) throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Currency Code
        /// </summary>
        public string CurrencyCode
        {
            get => GetField(157, 159);
            set => SetField(157, 159, value);
        }

        /// <summary>
        /// Currency rate
        /// </summary>
        public string CurrencyRate
        {
            get => GetField(160, 169);
            set => SetField(160, 169, value);
        }

        /// <summary>
        /// Workflow
        /// </summary>
        public string Workflow
        {
            get => GetField(170, 172);
            set => SetField(170, 172, value);
        }

        /// <summary>
        /// Tillval: Rabattmall, prioritet 1
        /// </summary>
        public string DiscountProfile
        {
            get => GetField(173, Length);
            set => SetField(173, Length, value);
        }
    }
}
