/*
 * Gives named read and write access to the fixed-width fields of the first invoice header record.
 * Each property maps one start and end position pair onto the base record's field helpers. No
 * property here covers position 41.
 */
namespace Galsarix.Ics.FileFormats.VismaRetail
{
    public class VismaRetailInvoiceHeadRecord1 : VismaRetailRecord
    {
        public VismaRetailInvoiceHeadRecord1(string line) : base(line) { }

        /// <summary>
        /// The getter strips leading zeros, so 00042 reads as 42 and an all-zero field reads as
        /// empty, while the setter stores the value unchanged.
        /// </summary>
        public string DebtorNumber
        {
            get { return GetField(1, 5, true).TrimStart('0'); }
            set { SetField(1, 5, value); }
        }

        public string DebtorName
        {
            get { return GetField(6, 40, true); }
            set { SetField(6, 40, value); }
        }

        public string Address1
        {
            get { return GetField(42, 71, true); }
            set { SetField(42, 71, value); }
        }

        public string Address2
        {
            get { return GetField(72, 101, true); }
            set { SetField(72, 101, value); }
        }

        public string ZipCode
        {
            get { return GetField(102, 109, true); }
            set { SetField(102, 109, value); }
        }

        public string City
        {
            get { return GetField(110, 135, true); }
            set { SetField(110, 135, value); }
        }
    }
}
