/*
 * Maps one shipment row onto properties over fixed 1-based slices of a 333-character record, of
 * which only positions 1-68 are named here. The reader builds one for each ROW line, checks its
 * PicklistNumber against the current header's PickListNo, and copies the quantities, position and
 * unit into an InvoiceLine. Quantities use the three-decimal sv-SE format with a trailing ",000"
 * removed.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    public sealed class EuTerminalenLineRecordF945: RecordBase
    {

        public EuTerminalenLineRecordF945(string record)
        : base(record)
        {
            if (!record.StartsWith("ROW"))
                throw new Exception("Not a valid order line. Must start with ROW");
        }

        public EuTerminalenLineRecordF945() : base(333)
        {
            SetField(1, 3, "ROW");
        }

        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("sv-SE");

        public string PicklistNumber
        {
            //X – – varchar(12) 4-15 Picklist number
            get { return GetField(4, 15, true); }
            set { SetField(4, 15, value); }
        }

        /// <summary>
        /// Four positions at 16-19; the reader uses this value both in SourceEntryId and as the
        /// LineNumberSort property.
        /// </summary>
        public long? PicklistPosition
        {
            //X N –Int_No 16-19 Picklist Position
            get { return GetField(16, 19, true).ToInt64Nullable(); }
            set { SetField(16, 19, value?.ToString(Culture)); }
        }

        public string ProductNumber
		{
            //X – – varchar(20) 20-39
            get { return GetField(20, 39, true);}
			set { SetField(20, 39, value, RecordBase.FieldSizeExceededBehavior.Trim);}
        }

        public decimal? QuantityShipped
		{
            // X D –decimal(12,0) 40-51
            get { return GetField(40, 51, true).ToDecimalNullable(); }
			set { SetField(40, 51, value.IfNotNullOrZero()?.ToString("0.000", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"000", "")); }
        }

        public decimal? QuantityOrdered
        {
            // X D –decimal(12,0) 52-63
            get { return GetField(52, 63, true).ToDecimalNullable(); }
			set { SetField(52, 63, value.IfNotNullOrZero()?.ToString("0.000", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"000", "")); }
        }

        /// <summary>
        /// Same encoding as the header flag: only "CC" reads as true, and false is written as "IC".
        /// </summary>
        public bool StatusCodeIsComplete
        {
            //X – – varchar(2) 64-65 Status Code
            get { return GetField(64, 65, true).Trim().EqualText("CC"); }
            set { SetField(64, 65, value == true ? "CC" : "IC"); }
        }

        public string UnitCode
        {
            //X – – varchar(3) 66-68
            get { return GetField(66, 68, true);}
            set { SetField(66, 68, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

    }
}
