/*
 * Closes a section. DanishPaymentFile compares its section number with the start record's before
 * accepting it.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class SectionEndRecord : DanishPaymentRecordWrapperBase, ISectionEndRecord
    {
        public SectionEndRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
