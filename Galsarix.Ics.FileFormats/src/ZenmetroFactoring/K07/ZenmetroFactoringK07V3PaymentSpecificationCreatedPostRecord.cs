/*
 * Reads a created-post line of a payment specification, built either from raw text or from a
 * RecordBase whose text and line number it copies.
 */
namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    public class ZenmetroFactoringK07V3PaymentSpecificationCreatedPostRecord : ZenmetroFactoringK07V3PaymentRecordBase
    {
        public ZenmetroFactoringK07V3PaymentSpecificationCreatedPostRecord(RecordBase record) : this(record.Record, record.LineNumber)
        {
        }

        public ZenmetroFactoringK07V3PaymentSpecificationCreatedPostRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        // ReSharper disable once InconsistentNaming
        public string Transtype => GetField(35, 37, true);

        // ReSharper disable once InconsistentNaming
        public string Transkode => GetField(38, 39, true);

        public string Text => GetField(40, 54, true);

        /// <summary>
        /// Amount takes positions 55 to 68, directly after Text, so the fields run without gaps
        /// from 35 to 83.
        /// </summary>
        public decimal Amount => GetAmount(55, 68);

        public string Reference => GetField(69, 83, true);
    }
}
