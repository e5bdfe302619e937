/*
 * Shared base for the format's records. It defines the record-type codes and decodes six-character
 * yyMMdd dates and amounts stored in hundredths from fixed positions.
 */
using System;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.ElconFinans {

    public abstract class ElconFinansRecord : RecordBase
    {
        public static readonly char RecordTypeInvoice = '1';
        public static readonly char RecordTypeCreditNote = '9';
        public static readonly char RecordTypeCustomer = 'K';

        protected ElconFinansRecord(string record) : base(record)
        {
        }

        protected DateTime GetDate(int start) => DateTime.ParseExact(GetField(start, start + 5, true), "yyMMdd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The field is divided by 100, so "0012550" gives 125.50.
        /// </summary>
        protected decimal GetAmount(int start, int end) => System.Convert.ToDecimal(GetField(start, end, true)) / 100m;

        public char RecordType => GetField(1, 1, true)[0];
    }
}
