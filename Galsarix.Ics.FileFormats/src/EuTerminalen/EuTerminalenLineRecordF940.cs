/*
 * Maps one 333-character order row onto properties over fixed 1-based slices through RecordBase's
 * GetField and SetField. The parsing constructor accepts only ROW lines, and the default
 * constructor builds a fresh record tagged ROW. Unlike the header classes, several text setters
 * here pass no FieldSizeExceededBehavior, and UnitCode and Note use MaxLength instead. The decimal
 * setters share one pattern: the value goes through IfNotNullOrZero, is formatted with the sv-SE
 * culture, and the separator followed by all-zero decimals is removed, so whole numbers are
 * written without decimals.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    public sealed class EuTerminalenLineRecordF940: RecordBase
    {

        public EuTerminalenLineRecordF940(string record)
        : base(record)
        {
            if (!record.StartsWith("ROW"))
                throw new Exception("Not a valid order line. Must start with ROW");
        }

        public EuTerminalenLineRecordF940() : base(333)
        {
            SetField(1, 3, "ROW");
        }

        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("sv-SE");

        public string NumberFormatted
        {

            //X – – varchar(12) 4-15 OrderNumber / Entry Log Number
            get { return GetField(4, 15, true); }
            set { SetField(4, 15, value); }
        }


        /// <summary>
        /// Four positions at 16-19, so values up to 9999 fit; the value is written with the sv-SE
        /// culture, and null passes null to SetField.
        /// </summary>
        public long? SourceLineNumber
        {
            // X N –Int 16-19 Source Line Number
            get { return GetField(16, 19, true).ToInt64Nullable(); }
            set { SetField(16, 19, value?.ToString(Culture)); }

        }

        public string ProductNumber
		{
            //X – – varchar(20) 20-39
            get { return GetField(20, 39, true);}
			set { SetField(20, 39, value);}
        }

        public string EanNumber
		{
            // X – – varchar(20) 40-59
            get { return GetField(40, 59, true);}
			set { SetField(40, 59, value);}
        }

        public string ProductDescription
        {
            // X – – varchar(30) 60-89
            get { return GetField(60, 89, true); }
			set { SetField(60, 89, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        public string ProductName
        {
            // X – – varchar(30) 90-119
            get { return GetField(90, 119, true); }
			set { SetField(90, 119, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Formatted with three decimals: 12m becomes "12,000" and is written "12", while 12.5m
        /// stays "12,500".
        /// </summary>
        public decimal? Quantity
		{
            // X D –decimal(12,0) 120-131
            get { return GetField(120, 131, true).ToDecimalNullable(); }
			set { SetField(120, 131, value.IfNotNullOrZero()?.ToString("0.000", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"000", "")); }
        }

        /// <summary>
        /// MaxLength(3) is applied before SetField, matching the three positions 132-134.
        /// </summary>
        public string UnitCode
        {
            //X – – varchar(3) 132-134
            get { return GetField(132, 134, true);}
            set { SetField(132, 134, value.MaxLength(3)); }
        }

        public decimal? NetAmount
        {
            //X D –decimal(19,5) 135-155
            get { return GetField(135, 155, true).ToDecimalNullable(); }
			// Two decimals here, not three: 99.9m is written "99,90" and 100m is written "100".
			set { SetField(135, 155, value.IfNotNullOrZero()?.ToString("0.00", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"00", "")); }
		}

        public string OrderNumber
        {
            //X – – varchar(9) 156-164
            get { return GetField(156, 164, true);}
            set { SetField(156, 164, value); }
        }

        public string Text
        {
            //X – – varchar(60) 165-224
            get { return GetField(165, 224, true);}
			set { SetField(165, 224, value);}
        }

        public string Note
        {
            //X – – varchar(60) 225-284
            get { return GetField(225, 284, true);}
			// MaxLength(60) matches the 60 positions at 225-284; Text at 165-224 has the same
			// width but no such guard.
			set { SetField(225, 284, value.MaxLength(60));}
        }

        public decimal? EnvironmentalFee
        {
            //X D –decimal(19,5) 285-305
            get { return GetField(285, 305, true).ToDecimalNullable(); }
            set { SetField(285, 305, value.IfNotNullOrZero()?.ToString("0.000", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"000", "")); }
        }

        public decimal? DiscountPercentage
        {
            //X D –decimal(6,2) 306-311
            get { return GetField(306, 311, true).ToDecimalNullable(); }
            // Six positions at 306-311; 25m is written "25" and 12.5m is written "12,50".
            set { SetField(306, 311, value.IfNotNullOrZero()?.ToString("0.00", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"00", "")); }
        }

        /// <summary>
        /// The last slice of the record, 312-333, ending exactly at the record length of 333.
        /// </summary>
        public decimal? DefaultUnitPrice
		{
            //D –decimal(19,5) 312-333
            get { return GetField(312, 333, true).ToDecimalNullable(); }
			set { SetField(312, 333, value.IfNotNullOrZero()?.ToString("0.000", Culture).Replace(Culture.NumberFormat.NumberDecimalSeparator+"000", "")); }
        }


    }
}
