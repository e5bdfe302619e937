/*
 * Reads the approved-discount line of a payment specification, which holds a single amount, and
 * can be built from a general RecordBase by copying its text and line number.
 */
namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    public class ZenmetroFactoringK07V3PaymentSpecificationApprovedDiscountRecord : ZenmetroFactoringK07V3PaymentRecordBase
    {
        public ZenmetroFactoringK07V3PaymentSpecificationApprovedDiscountRecord(RecordBase record) : this(record.Record, record.LineNumber)
        {
        }

        public ZenmetroFactoringK07V3PaymentSpecificationApprovedDiscountRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public decimal DiscountAmount => GetAmount(35, 48);
    }
}
