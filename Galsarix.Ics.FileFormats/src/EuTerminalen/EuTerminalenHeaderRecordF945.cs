/*
 * Maps one 525-character header line of a shipment file onto properties over fixed 1-based slices,
 * using GetField and SetField from RecordBase. EuTerminalenShipmentFileReader builds one through
 * the parsing constructor for each HEA line, and that constructor checks only the three-letter
 * tag. The status and partial flags are booleans stored as letter codes, and the warehouse country
 * setter refuses anything that is not three characters after trimming.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    public sealed class EuTerminalenHeaderRecordF945 : RecordBase
    {
        public EuTerminalenHeaderRecordF945(string record)
        : base(record)
        {
            if (!record.StartsWith("HEA"))
                throw new Exception("Not a valid header line. Must start with HEA");
        }

        public EuTerminalenHeaderRecordF945() : base(525)
        {
            //X – – varchar(3) 1-3Line identification = 'HEA'
            SetField(1, 3, "HEA");
        }

        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("sv-SE");

        public string PickListNo
        {
            //X – – varchar(12) 4-15 Picklist number
            get { return GetField(4, 15, true); }
            set { SetField(4, 15, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Eight characters in yyyyMMdd form at 16-23 with the sv-SE culture; the reader uses this
        /// as the voucher date.
        /// </summary>
        public DateTime ShipDate
        {
            //X – – date0 16-23 Ship Date (CCYYMMDD)
            get { return GetField(16, 23, true).ParseDateExact("yyyyMMdd", Culture); }
            set { SetField(16, 23, value.ToString("yyyyMMdd", Culture)); }
        }

        /// <summary>
        /// Only "CC" reads as true, so "IC", blanks and any other code all read as false; the
        /// setter writes CC or IC, so a read-then-write turns any other code into IC.
        /// </summary>
        public bool StatusCodeIsComplete
        {
            // 24 25 Varchar (2) 'IC'
            get { return GetField(24, 25, true).Trim().EqualText("CC"); }
            set { SetField(24, 25, value == true ? "CC" : "IC"); }
        }

        public string BillofLading
        {
            //X – – varchar(30) 26-55
            get { return GetField(26, 55, true); }
            set { SetField(26, 55, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string OrderNumber
        {
            //X – – varchar(9) 56-64
            get { return GetField(56, 64, true); }
            set { SetField(56, 64, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// The slice is four positions (65-68) but the value must be three characters. The getter
        /// applies IfLengthEquals(3) to the field text, and the setter trims and applies the same
        /// check, then throws before writing if the value or the result is null.
        /// </summary>
        public string WarehouseCountryCodeIso3
        {
            get { return GetField(65, 68, true).IfLengthEquals(3); }
            set { SetField(65, 68, value?.Trim().IfLengthEquals(3) ?? throw new Exception("WarehouseCountryCode must be 3 letter country code. Got: "+value), RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string TransportMode
        {
            //X – – varchar(2) 69-70 Transport mode
            get { return GetField(69, 70, true); }
            set { SetField(69, 70, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// True only for "X" at position 71; false is written as "F", not as a blank.
        /// </summary>
        public bool IsPartial
        {
            //X – – varchar(1) 71-71
            get { return GetField(71, 71, true).Trim().EqualText("X"); }
            set { SetField(71, 71, value == true ? "X" : "F", RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ReceiverNumber
        {
            //X – – varchar(15) 72-86 Debtor number
            get { return GetField(72, 86, true); }
            set { SetField(72, 86, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ReceiverName
        {
            //X – – varchar(30) 87-116 Debtor Name
            get { return GetField(87, 116, true); }
            set { SetField(87, 116, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string EdiCarrier
        {
            //X – – varchar(25) 117-141
            get { return GetField(117, 141, true); }
            set { SetField(117, 141, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string EdiSubCarrier
        {
            // X – – varchar(25) 142-166
            get { return GetField(142, 166, true); }
            set { SetField(142, 166, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }
    }
}
