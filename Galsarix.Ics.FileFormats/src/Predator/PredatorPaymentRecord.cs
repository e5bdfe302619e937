using System;

namespace Galsarix.Ics.FileFormats.Predator
{
    /// <summary>
    /// Payment or credit-note line, 145 characters, with no record-type character.
    /// </summary>
    public class PredatorPaymentRecord : PredatorFileRecord
    {
        public const int Length = 145;

        public PredatorPaymentRecord() : base(Length)
        {
        }

        /// <summary>
        /// Creditor number (Kreditorens identifikationsnummer)
        /// </summary>
        public string CreditorNumber
        {
            get => GetField(1, 6);
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Left zero-padded to 6 characters; longer values throw.
                SetField(1, 6, value, true, FieldSizeExceededBehavior.Fail, '0');
            }
        }

        /// <summary>
        /// Invoice number (Fakturanummer)
        /// </summary>
        public string InvoiceNumber
        {
            get => GetField(7, 26);
            set => SetField(7, 26, value);
        }

        /// <summary>
        /// Debtor number (Debitorens identifikationsnummer)
        /// </summary>
        public string DebtorNumber
        {
            get => GetField(27, 46);
            set => SetField(27, 46, value);
        }

        /// <summary>
        /// Debtor person number (Debitorens personnummer)
        /// </summary>
        public string DebtorPersonNumber
        {
            get => GetField(47, 57);
            set => SetField(47, 57, value);
        }

        /// <summary>
        /// Unique ID/Date (Datum, unik ID)
        /// </summary>
        public DateTime Date
        {
            // Throws if the date is blank or not yyyyMMdd.
            get => GetDate(58);
            set => SetDate(58, value);
        }

        /// <summary>
        /// Amount (Det till betalning förelagda beloppet.)
        /// </summary>
        public decimal PaidAmount
        {
            // Positions 66 to 77: a sign and eleven digits, in cents.
            get => GetDecimal(66, 77);
            set => SetDecimal(66, 77, value);
        }

        /// <summary>
        /// Interest (Tolkade tillhörande räntekostnader)
        /// </summary>
        public decimal PaidInterest
        {
            get => GetDecimal(78, 89);
            // Written as "000000000000" when zero, since a non-null amount is zero-padded.
            set => SetDecimal(78, 89, value);
        }

        /// <summary>
        /// Paid fee (Tolkade tillhörande omkostnader)
        /// </summary>
        public decimal PaidFee
        {
            get => GetDecimal(90, 101);
            set => SetDecimal(90, 101, value);
        }

        /// <summary>
        /// Case number (Ärendenummer)
        /// </summary>
        public string CaseNumber
        {
            get => GetField(102, 108);
            set => SetField(102, 108, value);
        }

        /// <summary>
        /// Projekt
        /// </summary>
        public string Project
        {
            get => GetField(109, 116);
            // Project codes over 8 characters are cut.
            set => SetField(109, 116, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Fins inte med i Predator
        /// </summary>
        public string Action
        {
            // One character only; a longer action code takes the default overflow behaviour of
            // SetField.
            get => GetField(117, 117);
            set => SetField(117, 117, value);
        }

        /// <summary>
        /// Reference
        /// </summary>
        public string Reference
        {
            get => GetField(118, 142);
            set => SetField(118, 142, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Currency (valuta)
        /// </summary>
        public string Currency
        {
            get => GetField(143, Length);
            set => SetField(143, Length, value);
        }
    }
}
