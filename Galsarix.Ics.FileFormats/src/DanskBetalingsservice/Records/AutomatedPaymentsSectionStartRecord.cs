/*
 * Marks the section start for automated payments; all behavior comes from SectionStartRecordBase.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class AutomatedPaymentsSectionStartRecord : SectionStartRecordBase
    {
        public AutomatedPaymentsSectionStartRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
