/*
 * Base for invoice-file records whose first position holds a one-character record type, set once
 * at construction; reading it throws when blank.
 */
using System;

namespace Galsarix.Ics.FileFormats.Predator
{
    public abstract class PredatorInvoiceFileRecord : PredatorFileRecord
    {
        protected PredatorInvoiceFileRecord(int length, char recordType) : base(length)
        {
            RecordType = recordType;
        }

        public char RecordType
        {
            get => GetChar(1) ?? throw new Exception("RecordType is not specified");
            private set => SetChar(1, value);
        }
    }
}
