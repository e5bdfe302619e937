/*
 * Wraps a raw record as an automated-payment record with only the fields inherited from
 * AutomatedPaymentRecordBase.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class AutomatedPaymentCancelledRecord : AutomatedPaymentRecordBase
    {
        public AutomatedPaymentCancelledRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
