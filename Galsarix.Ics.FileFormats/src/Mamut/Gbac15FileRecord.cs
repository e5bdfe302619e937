/*
 * Wraps one semicolon-separated line whose first field is GBAC15 and exposes it as a debtor. The
 * list constructor takes fields that are already split and rejects any other marker. The
 * number-only constructor creates an empty 30-field line stamped with the marker, ready for
 * writing. Named properties map to fixed field positions. Debtor members with no matching column
 * return null. The address is built fresh from the address, zip and city fields on each read.
 */
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Mamut
{
    public class Gbac15FileRecord : CsvLine, IDebtor
    {
        public Gbac15FileRecord(int number, IList<string> csv) : base(number, csv, ';')
        {
            if (csv[0] != "GBAC15")
                throw new System.Exception("All lines should start with GBAC15");
        }

        public Gbac15FileRecord(int number) : base(number, 30, ';')
        {
            this[0] = "GBAC15";
        }

        public string Number { get { return this[1]; } set { this[1] = value; } }
        public string Name { get { return this[2]; } set { this[2] = value; } }
        public string Address1 { get { return this[3]; } set { this[3] = value; } }
        public string ZipCode { get { return this[4]; } set { this[4] = value; } }
        public string City { get { return this[5]; } set { this[5] = value; } }
        public string Phone { get { return this[8]; } set { this[8] = value; } }
        public string Email { get { return this[10]; } set { this[10] = value; } }
        /// <summary>
        /// This column is read through TryGet instead of the indexer. A parsed line takes its field
        /// count from its input, while the second constructor allocates 30 fields, which reaches
        /// index 28.
        /// </summary>
        public string OrganisationNumber { get { return TryGet(28); } set { this[28] = value; } }

        public string PersonNumber => null;
        public string Title => null;
        public string FirstName => null;
        public string LastName => null;
        public IAddress Address => new Address {Address1 = Address1, City = City, ZipCode = ZipCode};
        public string CustomerGroup => null;
        public bool? NoMonitoring => null;
        public string DebtorReference => null;
        public string PrivatePhone => null;
        public string CellPhone => null;
        IReadOnlyDictionary<string, string> IDebtor.Properties => null;
    }
}
