/*
 * Models the code-63 sender zip, city and country line. The parsing constructor rejects any other
 * code. The line holds a nine-position zip code, a 35-position city and a two-position country
 * code, laid out like the receiver-side line.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInSenderZipCityCountryRecord : TotalInRecord
    {
        public TotalInSenderZipCityCountryRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "63") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        /// <summary>
        /// This constructor sets transaction code 63, like the receiver-side zip/city
        /// record.
        /// </summary>
        public TotalInSenderZipCityCountryRecord()
        {
            SetField(1, 2, "63");
        }

        public string ZipCode { get { return GetField(3, 11); } set { SetField(3, 11, value); } }

        public string City { get { return GetField(12, 46); } set { SetField(12, 46, value); } }

        public string CountryCode { get { return GetField(47, 48); } set { SetField(47, 48, value); } }
    }
}
