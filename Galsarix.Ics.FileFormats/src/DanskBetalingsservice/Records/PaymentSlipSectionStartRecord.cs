/*
 * Marks the section start for payment slips; all behavior comes from SectionStartRecordBase.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class PaymentSlipSectionStartRecord : SectionStartRecordBase
    {
        public PaymentSlipSectionStartRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }        
    }
}
