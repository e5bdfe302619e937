/*
 * Models the code-52 receiver zip, city and country line. The parsing constructor rejects any
 * other code, and the empty constructor stamps 52 before the three fields are filled.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInZipCityCountryRecord : TotalInRecord
    {
        public TotalInZipCityCountryRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "52") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInZipCityCountryRecord()
        {
            TransactionCode = "52";
        }

        public string ZipCode { get { return GetField(3, 11); } set { SetField(3, 11, value); } }

        public string City { get { return GetField(12, 46); } set { SetField(12, 46, value); } }

        public string CountryCode { get { return GetField(47, 48); } set { SetField(47, 48, value); } }
    }
}
