/*
 * Wraps one raw fixed-width DI record line and decodes the header fields that every record type
 * shares, using 1-based character positions. Each property parses the raw text again on every
 * read, using the extension helpers.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
    public class DiExternalTransactionRecord
    {
        private readonly string _raw;

        public DiExternalTransactionRecord(string raw)
        {
            // Both null and empty input raise ArgumentNullException, so every record holds at
            // least one character.
            if (string.IsNullOrEmpty(raw))
            {
                throw new ArgumentNullException("raw", "Empty record is not allowed when reading from file");
            }

            _raw = raw;
        }

        public string Raw
        {
            get { return _raw; }
        }

        public DiRecordTypeCode TypeCode
        {
            // Position 1 is a single digit that is cast to the enum; the cast does not check that
            // the value is defined.
            get { return (DiRecordTypeCode) this.GetInt32(1); }
        }

        public bool ValidateOnImport
        {
            // Position 2 must be exactly '0' or '1', otherwise GetBoolean throws.
            get { return this.GetBoolean(2); }
        }

        public DiSystemCode SystemCode
        {
            // Positions 3 to 4 are two digits; for example "07" parses to 7 before the cast.
            get { return (DiSystemCode) this.GetInt32(3, 4); }
        }

        public DiRegisterCode RegisterCode
        {
            get { return (DiRegisterCode)this.GetInt32(5, 6); }
        }

        public int TransactionCode
        {
            get { return this.GetInt32(7, 8); }
        }
    }
}
