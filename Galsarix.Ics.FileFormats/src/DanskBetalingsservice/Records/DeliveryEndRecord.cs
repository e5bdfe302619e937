/*
 * Marks the end of a delivery and exposes only the inherited header fields and raw line.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class DeliveryEndRecord : DanishPaymentRecordWrapperBase
    {
        public DeliveryEndRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
