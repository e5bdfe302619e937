using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Predator
{
    /// <summary>
    /// Debtor line of the invoice file, record type 'A', 444 characters. Positions below are
    /// 1-based and inclusive.
    /// </summary>
    public class PredatorDebtorRecord : PredatorInvoiceFileRecord
    {
        public const int Length = 444;

        public PredatorDebtorRecord() : base(Length, 'A')
        {
        }

        public string CustomerNumber
        {
            get
            {
                // A stored number of 0 reads as "no numeric number", so the alphanumeric field is
                // returned instead.
                var numericNumber = NumericCustomerNumber;
                return numericNumber != 0 
                    ? numericNumber.ToString("0", CultureInfo.InvariantCulture) 
                    : AlphaNumericCustomerNumber;
            }
            set
            {
                // Numeric values go to the numeric field and clear the alphanumeric one, and other
                // values do the reverse, so only one of the two is ever filled by this setter.
                if (value.IsNumber())
                {
                    NumericCustomerNumber = value.ToInt32();
                    AlphaNumericCustomerNumber = null;
                }
                else
                {
                    NumericCustomerNumber = 0;
                    AlphaNumericCustomerNumber = value;
                }
            }
        }

        /// <summary>
        /// Customer number as numeric value. 3-10 reserved for external use. (debitorregisterns identifikationsnummer)
        /// </summary>
        public int NumericCustomerNumber
        {
            // Positions 2 to 10 give nine digits at most.
            get => GetInt32(2, 10);
            private set => SetInt32(2, 10, value);
        }

        /// <summary>
        /// Reserved for Kreditor (kreditorregistrets identifikationsnummer)
        /// </summary>
        public string Filler => GetField(11, 13);

        /// <summary>
        /// Name 1 (debitorens namn)
        /// </summary>
        public string Name1
        {
            get => GetField(14, 43);
            // Names longer than 30 characters are cut rather than rejected.
            set => SetField(14, 43, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Name 2 (namn på debitorens kund)
        /// </summary>
        public string Name2
        {
            get => GetField(44, 73);
            set => SetField(44, 73, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Address 1 (debitorens adress)
        /// </summary>
        public string Address1
        {
            get => GetField(74, 103);
            set => SetField(74, 103, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Address 2 (debitorens adress)
        /// </summary>
        public string Address2
        {
            get => GetField(104, 133);
            set => SetField(104, 133, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Address 3 (debitorens adress)
        /// </summary>
        public string Address3
        {
            get => GetField(134, 163);
            set => SetField(134, 163, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Address 4 (debitorens adress)
        /// </summary>
        public string Address4
        {
            get => GetField(164, 193);
            set => SetField(164, 193, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Street Number from (for database: adridentifierare, batchnummer) 
        /// </summary>
        public string StreetNumberFrom
        {
            get => GetField(194, 198);
            // Uses the default overflow behaviour of SetField, unlike the name and address fields,
            // which trim.
            set => SetField(194, 198, value);
        }

        /// <summary>
        /// Street number to
        /// </summary>
        public string StreetNumberTo
        {
            get => GetField(199, 203);
            set => SetField(199, 203, value);
        }

        /// <summary>
        /// Zip code
        /// </summary>
        public string ZipCode
        {
            get => GetField(204, 210);
            set => SetField(204, 210, value);
        }

        /// <summary>
        /// City
        /// </summary>
        public string City
        {
            get => GetField(211, 240);
            set => SetField(211, 240, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Identity (org. nr or, personnr, sämre orgnr eller ingenting). Used together with Category.
        /// </summary>
        public string Identity
        {
            get => GetField(241, 251);
            // Spaces and dots are stripped first, so "556677-8899" fits in 11 characters while
            // "556.677 8899" shrinks to the same length.
            set => SetField(241, 251, value?.Replace(" ", "").Replace(".", ""), FieldSizeExceededBehavior.Skip);
        }

        /// <summary>
        /// Phone1 (spaces are removed)
        /// </summary>
        public string Phone1
        {
            get => GetField(252, 261);
            // Skip is used on overflow, so a number longer than 10 characters after removing
            // spaces is not cut.
            set => SetField(252, 261, value?.Replace(" ", ""), FieldSizeExceededBehavior.Skip);
        }

        /// <summary>
        /// Phone2 (spaces are removed)
        /// </summary>
        public string Phone2
        {
            get => GetField(262, 271);
            set => SetField(262, 271, value?.Replace(" ", ""), FieldSizeExceededBehavior.Skip);
        }

        /// <summary>
        /// Phone3 (spaces are removed)
        /// </summary>
        public string Phone3
        {
            get => GetField(272, 281);
            set => SetField(272, 281, value?.Replace(" ", ""), FieldSizeExceededBehavior.Skip);
        }

        /// <summary>
        /// Country Code. Accepted codes: SE, DK, NO, FI, IS, AT, BE, PT, FR, GB, IE, IT, DE, CY, LU, NL, ES, GL, CH.
        /// </summary>
        public string CountryCode
        {
            get => GetField(282, 283);
            set => SetField(282, 283, value);
        }

        /// <summary>
        /// Email adress (for database: samtyckesidentifierare)
        /// </summary>
        public string EmailAddress
        {
            get => GetField(284, 321);
            set => SetField(284, 321, value, FieldSizeExceededBehavior.Skip);
        }

        /// <summary>
        /// Kontaktperson
        /// </summary>
        public string ContactPerson
        {
            get => GetField(323, 352);
            // The setter ends at 351 while the getter reads to 352.
            set => SetField(323, 351, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Conditions (for database: unik medgivande)
        /// </summary>
        public string Conditions
        {
            get => GetField(353, 355);
            set => SetField(353, 355, value);
        }

        /// <summary>
        /// Customer category.
        /// </summary>
        public char Category
        {
            // An empty position reads as '0', not as Unspecified.
            get => (GetChar(356) ?? '0');
            set => SetChar(356, value);
        }

        public string InterestRate
        {
            get => GetField(357, 360);
            set
            {
                // Only null is accepted; any value throws, so this field is always left blank when
                // written.
                if (value != null) throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Customer number as alphanumeric value.
        /// </summary>
        public string AlphaNumericCustomerNumber
        {
            get => GetField(361, 371);
            // Reads and writes positions 361 to 371, and Currency starts at 372.
            private set => SetField(361, 371, value);
        }

        public string Currency
        {
            get => GetField(372, 374);
            set => SetField(372, 374, value);
        }

        public string DiscountProfile
        {
            get => GetField(375, 377);
            set
            {
                if (value != null) throw new NotImplementedException();
            }
        }

        public string CreditLimit
        {
            get => GetField(378, 387);
            set
            {
                if (value != null) throw new NotImplementedException();
            }
        }

        public string CreditLimitDate
        {
            get => GetField(388, 395);
            set
            {
                if (value != null) throw new NotImplementedException();
            }
        }

        public string DebtorGroup
        {
            get => GetField(396, 415);
            set => SetField(396, 415, value);
        }

        /// <summary>
        /// Invoice type
        /// </summary>
        public PredatorInvoiceType? InvoiceType
        {
            get
            {
                // Reads the single digit at position 416; blank gives null.
                var intValue = GetInt32Nullable(416);
                return intValue.HasValue ? (PredatorInvoiceType?) intValue.Value : null;
            }
            // Writes one digit; a null value leaves the position blank.
            set => SetInt32(416, 416, (int?) value, true, false);
        }

        public string BankAgreementNumber
        {
            get => GetField(417, 425);
            set => SetField(417, 425, value);
        }

        public string EanNumber
        {
            get => GetField(426, 438);
            set => SetField(426, 438, value);
        }

        public string ClientNumber
        {
            // Runs to the last position of the record, 439 to 444.
            get => GetField(439, Length);
            set => SetField(439, Length, value);
        }
    }
}
