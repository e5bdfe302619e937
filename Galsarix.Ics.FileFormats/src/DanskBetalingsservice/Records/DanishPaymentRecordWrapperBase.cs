/*
 * Base class for typed records. It forwards the raw line and header fields to the wrapped record,
 * and because it implements IDanishPaymentFileRecord itself, subclasses can call the field
 * extension methods on this.
 */
using Galsarix.Ics.FileFormats.DanskBetalingsservice;
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    abstract class DanishPaymentRecordWrapperBase : IDanishPaymentFileRecord
    {
        private readonly IDanishPaymentFileRecord _record;

        protected DanishPaymentRecordWrapperBase(IDanishPaymentFileRecord record)
        {
            // Rejecting null here means every forwarding property can dereference the wrapped
            // record.
            if (record == null) throw new ArgumentNullException(nameof(record));
            this._record = record;
        }

        public string Raw => _record.Raw;

        public string FormatCode => _record.FormatCode;

        public int RecordType => _record.RecordType;

        public int RecordOrSectionNumber => _record.RecordOrSectionNumber;

        public int TransactionCode => _record.TransactionCode;
        
        public override string ToString()
        {
            // Lists only the three header numbers, not the raw line.
            return "RecordType=" + this.RecordType + ", RecordOrSectionNumber=" + RecordOrSectionNumber + ", TransactionCode=" + TransactionCode;
        }
    }
}
