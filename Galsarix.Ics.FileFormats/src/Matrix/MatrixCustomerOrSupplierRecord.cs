/*
 * Customer or supplier record of a Matrix export: 15 fields, type 1000. The setters apply the
 * format's widths. Name, address, city and email are cut to 79 characters, and the zip code to 4.
 * Number, phone, organisation number and cell phone go through IfNoLongerThan with their own
 * limits. Field 8 and fields 12 to 14 are never set here.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Matrix
{
    public class MatrixCustomerOrSupplierRecord : MatrixCsvRecord
    {
        private const int FieldCount = 15;
        public MatrixCustomerOrSupplierRecord(int lineNumber) : base(lineNumber, MatrixRecordType.CustomerOrSupplier, FieldCount)
        {
        }

        public string Number { get { return this[1]; } set { this[1] = value.IfNoLongerThan(8, true); } }
        public string Name { get { return this[2]; } set { this[2] = value.MaxLength(79); } }
        public string Address1 { get { return this[3]; } set { this[3] = value.MaxLength(79); } }
        public string Address2 { get { return this[4]; } set { this[4] = value.MaxLength(79); } }
        public string ZipCode { get { return this[5]; } set { this[5] = value.MaxLength(4); } }
        public string City { get { return this[6]; } set { this[6] = value.MaxLength(79); } }
        public string Phone { get { return this[7]; } set { this[7] = value.IfNoLongerThan(19, false); } }
        public string Email { get { return this[9]; } set { this[9] = value.MaxLength(79); } }
        public string OrganisationNumber { get { return this[10]; } set { this[10] = value.IfNoLongerThan(19, false); } }
        public string CellPhone { get { return this[11]; } set { this[11] = value.IfNoLongerThan(15, false); } }
    }
}
