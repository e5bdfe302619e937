namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    /// <summary>
    /// The record that opens an automated payments or a payment slip section.
    /// </summary>
    abstract class SectionStartRecordBase : DanishPaymentRecordWrapperBase, ISectionStartRecord
    {
        protected SectionStartRecordBase(IDanishPaymentFileRecord record) : base(record)
        {
        }
    }
}
