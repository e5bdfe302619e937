/*
 * Maps one 525-character header line of an order file onto named properties, each reading and
 * writing a fixed slice of the record held by RecordBase through GetField and SetField with
 * 1-based inclusive start and end positions. The parsing constructor accepts only text beginning
 * with HEA, while the parameterless one builds a 525-position record and stamps the HEA tag and an
 * empty 213-216 slice. Most text setters pass FieldSizeExceededBehavior.Trim, and dates and
 * numbers are formatted with the Swedish culture first. Setting CountryCode also writes positions
 * 211-212, so those two slices are not independent.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    public sealed class EuTerminalenHeaderRecordF940 : RecordBase
    {
        /// <summary>
        /// Rejects any line whose first three characters are not HEA before any field is read, so a
        /// ROW or other line cannot be taken for a header.
        /// </summary>
        public EuTerminalenHeaderRecordF940(string record)
        : base(record)
        {
            if (!record.StartsWith("HEA"))
                throw new Exception("Not a valid header line. Must start with HEA");
        }

        public EuTerminalenHeaderRecordF940() : base(525)
        {
            //X – – varchar(3) 1-3Line identification = 'HEA'
            SetField(1, 3, "HEA");

			// Positions 213-216 have no property in this class, so this constructor call is the
			// only place in it that writes them.
			SetField(213, 216, "");

        }

        /// <summary>
        /// Shared by all instances; sv-SE supplies the comma decimal separator that the numeric
        /// setters strip, and it is also used to format and parse the date.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("sv-SE");

        public string NumberFormatted
        {
            //X – – varchar(12) 4-15 OrderNumber / Entry Log Number
            get  { return GetField(4, 15, true); }
            set { SetField(4, 15, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string OrderType
        {
            //X – – varchar(3) 16-18 Order type
            get { return GetField(16, 18, true); }
            set { SetField(16, 18, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

		/// <summary>
		/// Read and written as eight characters in yyyyMMdd form at positions 19-26; the setter
		/// drops any time of day, since the format has none.
		/// </summary>
		public DateTime Date
		{
			get { return GetField(19, 26, true).ParseDateExact("yyyyMMdd", Culture); }
			set { SetField(19, 26, value.ToString("yyyyMMdd", Culture)); }
		}

        /// <summary>
        /// Seven positions, 27-33; the setter passes the Trim behavior for longer values.
        /// </summary>
        public string DebtorNumber
		{
			get { return GetField(27, 33, true); }
			set { SetField(27, 33, value, RecordBase.FieldSizeExceededBehavior.Trim);}
        }

        public string ShipmentDebtorName
        {
            //X – – varchar(30) 34-63 Deliver Name
            get { return GetField(34, 63, true); }
            set { SetField(34, 63, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ShipmentContactPerson
        {
            //X – – varchar(30) 64-93 Contact Person
            get { return GetField(64, 93, true); }
            set { SetField(64, 93, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ShipmentAddress1
        {
            //X – – varchar(30) 94-123 Street address 1
            get { return GetField(94, 123, true); }
            set { SetField(94, 123, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ShipmentAddress2
        {
            //X – – varchar(30) 124-153 Street address 2
            get { return GetField(124, 153, true); }
            set { SetField(124, 153, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }
        public string ShipmentZipCode
        {
            //X – – varchar(20) 154-173 Postal Code
            get { return GetField(154, 173, true); }
            set { SetField(154, 173, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ShipmentCity
        {
            //X – – varchar(20) 174-193 City
            get { return GetField(174, 193, true); }
            set { SetField(174, 193, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string PostBox
        {
            //X – – varchar(12) 194-205 Post Box
            get { return GetField(194, 205, true); }
            set { SetField(194, 205, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string CountryCode
        {
			// Will also set deliveryterms
            get { return GetField(206, 207, true); }
            set { 
				// Throws unless the value is exactly two characters, and a null value fails at the
				// Length read; because this check runs first, a rejected code leaves both slices
				// unchanged.
				if (value.Length != 2) throw new Exception("Country code must be of type 'ISO 3166-1 alpha-2'");
				// Delivery terms at 211-212 are derived from the country: "NO" gives "11" and any
				// other two-letter code, such as "SE", gives "10". The getter reads only 206-207.
				SetField(211, 212, value == "NO" ? "11" : "10");
				SetField(206, 207, value); }
        }

        public string CurrencyCode
        {
            //X – – varchar(3) 208-210Currency code
            get { return GetField(208, 210, true); }
            set { SetField(208, 210, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Starts at 217, directly after the 213-216 slice that only the constructor writes.
        /// </summary>
        public string VatNumber
        {
            //X – – varchar(25) 217-241 Debtor vat number
            get { return GetField(217, 241, true);}
            set { SetField(217, 241, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string Phone
        {
            //X – – varchar(20) 242-261 Phone
            get { return GetField(242, 261, true); }
            set { SetField(242, 261, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// The getter applies GetValueOrDefault, so whenever ToDecimalNullable yields null it
        /// returns 0 and never null, even though the type is nullable; only the setter passes null
        /// through, to SetField.
        /// </summary>
        public decimal? TotalAmount
        {
            //X – – decimal(25,5)
            get { return GetField(262, 286, true).ToDecimalNullable().GetValueOrDefault(); }
            // The value is rounded to two decimals and then the separator plus "00" is removed:
            // 1234m formats as "1234,00" and is written "1234", while 1234.5m stays "1234,50". The
            // slice is 25 positions, 262-286.
            set { SetField(262, 286, value?.ToString("0.00", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"00", "")); }
        }

        /// <summary>
        /// Two positions at 287-288, so only values up to 99 fit the slice; null passes null to
        /// SetField.
        /// </summary>
        public long? PaymentTermsDays
        {
			get { return GetField(287, 288, true).ToInt64Nullable(); }
			set { SetField(287, 288, value?.ToString(Culture)); }
        }

        /// <summary>
        /// Kept as text rather than decimal, so the caller does the formatting for its 11
        /// positions.
        /// </summary>
        public string FreightCostAmount
        {
            //X – – varchar(11) 289-299 Freight cost amount
            get { return GetField(289, 299, true); }
            set { SetField(289, 299, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string Kid
        {
            //X – – varchar(30) 300-329 KID
            get { return GetField(300, 329, true); }
            set { SetField(300, 329, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string DebtorReference
        {
            //X – – varchar(30) 330-359 Debtor reference
            get { return GetField(330, 359, true); }
            set { SetField(330, 359, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string NoteToLogistics
        {
            //X – – varchar(35) 360-394 Note to logistics
            get { return GetField(360, 394, true); }
            set { SetField(360, 394, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ShipmentText
        {
            //X – – varchar(35) 395-429 Shipment text
            get { return GetField(395, 429, true); }
            set { SetField(395, 429, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string OurReference
        {
            //X – – varchar(30) 430-459 Our reference
            get { return GetField(430, 459, true); }
            set { SetField(430, 459, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }


        public string ExternalDebtorNumber
        {
            //X – – varchar(10)460-469 Debtor number in receiving system
            get { return GetField(460, 469, true); }
            set { SetField(460, 469, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        } 

        public string ExternalDebtorAddressId
        {
            //X – – varchar(5) 470-474 Debtor address ID in receiving system
            get { return GetField(470, 474, true); }
            set { SetField(470, 474, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Ends at 524, so the last position of the 525-character record has no property here.
        /// </summary>
        public string Email
        {
            //X – – varchar(50) 475-524 Email
            get { return GetField(475, 524, true); }
            set { SetField(475, 524, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        } 
    }
}
