/*
 * Reads a matched-post line of a payment specification, carrying invoice dates, number, amounts,
 * discount, salesperson, reference and order fields, with constructors that mirror the other
 * specification records.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    public class ZenmetroFactoringK07V3PaymentSpecificationMatchedPostRecord : ZenmetroFactoringK07V3PaymentRecordBase
    {
        public ZenmetroFactoringK07V3PaymentSpecificationMatchedPostRecord(RecordBase record) : this(record.Record, record.LineNumber)
        {
        }

        public ZenmetroFactoringK07V3PaymentSpecificationMatchedPostRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        // ReSharper disable once InconsistentNaming
        public string Transtype => GetField(35, 37, true);

        // ReSharper disable once InconsistentNaming
        public string Transkode => GetField(38, 39, true);

        public string Text => GetField(40, 54, true);

        /// <summary>
        /// InvoiceDate has only a start position; InvoiceNumber begins at 61, leaving 55 to 60 for
        /// the date, and the due date at 83 likewise ends before DiscountAmount at 89.
        /// </summary>
        public DateTime? InvoiceDate => GetDateNullable(55);

        public string InvoiceNumber
        {
            get
            {
                string value = GetField(61, 68, true);
                // When IsNumber accepts the value, leading zeros are stripped, so 00012345 becomes
                // 12345; any other value is returned as read.
                return !value.IsNumber() ? value : value.TrimStart('0');
            }
        }

        public decimal InvoiceAmount => GetAmount(69, 82);

        public DateTime? InvoiceDueDate => GetDateNullable(83);

        public decimal DiscountAmount => GetAmount(89, 102);

        public string SalesPersonNumber => GetField(103, 106, true);

        public string Reference => GetField(107, 121, true);

        public string OrderNumber => GetField(122, 130, true);
    }
}
