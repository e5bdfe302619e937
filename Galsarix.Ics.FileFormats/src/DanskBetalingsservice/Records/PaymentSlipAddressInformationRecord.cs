/*
 * Reads a numeric payment slip type from positions 45–46 and text from positions 69–103. Both
 * string properties return that text untrimmed.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class PaymentSlipAddressInformationRecord : PaymentSlipRecordBase
    {
        public PaymentSlipAddressInformationRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public int PaymentSlipType
        {
            get
            {
                return this.GetInt32(45, 46);
            }
        }
        public string ArchiveReference
        {
            get
            {
                return this.GetValue(69, 103);
            }
        }

        public string AddressInformation
        {
            get
            {
                return this.GetValue(69, 103);
            }
        }
    }
}
