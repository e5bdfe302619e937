namespace Galsarix.Ics.FileFormats.VismaRetail
{
    /// <summary>
    /// Base of the Visma Retail invoice export records; the record type digit stands at position
    /// 41 of every record.
    /// </summary>
    public abstract class VismaRetailRecord : RecordBase
    {
        protected VismaRetailRecord(string record) : base(record)
        {
        }
    }
}
