/*
 * Wraps a raw record as an automated-payment record whose fields all come from
 * AutomatedPaymentRecordBase.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class AutomatedPaymentChargedBackRecord : AutomatedPaymentRecordBase
    {
        public AutomatedPaymentChargedBackRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
