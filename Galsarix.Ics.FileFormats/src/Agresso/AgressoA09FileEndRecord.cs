/*
 * Parses and builds the fixed-width A09 trailer that closes a collection file. It holds the counts
 * of creditors, debtors, invoices and comments, plus a total whose sign is kept in a separate
 * flag. The reader requires the last non-blank line to parse as this record, and the constructor
 * throws otherwise.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA09FileEndRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA09FileEndRecord(string record, int lineNumber = 0)
            : base(new Line(lineNumber, record))
        {
            if (this.RecordType != "A09")
                throw new NotSupportedException("All A09 records must start with A09. This record started with: " + RecordType + " Full line: " + record);
        }

        /// <summary>
        /// Each numeric field and the sign flag are set here, so a new trailer holds zero counts, a
        /// zero total and the debit marker from the start.
        /// </summary>
        public AgressoA09FileEndRecord() : base(length: 60)
        {
            RecordType = "A09";
            NumberOfInvoices = 0;
            NumberOfComments = 0;
            NumberOfCreditors = 0;
            NumberOfDebtors = 0;
            TotalAmountInCurrency = 0;
            IsTotalAmountNegative = false;
        }

        public int NumberOfCreditors
        {
            get { return GetInt32(4, 12); }
            set { SetInt32(4, 12, value, true); }
        }

        public int NumberOfDebtors
        {
            get { return GetInt32(13, 21); }
            set { SetInt32(13, 21, value, true); }
        }

        public int NumberOfInvoices
        {
            get { return GetInt32(22, 30); }
            set { SetInt32(22, 30, value, true); }
        }

        public bool IsTotalAmountNegative
        {
            get { return GetField(31, 31) == "C"; }
            set { SetField(31, 31, value ? "C" : "D"); }
        }

        /// <summary>
        /// Only the magnitude is stored, in hundredths. For example, a total of -300.00 is written
        /// as 30000, and the sign has to be set separately through IsTotalAmountNegative ("C").
        /// </summary>
        public decimal TotalAmountInCurrency
        {
            get { return Convert.ToDecimal(GetInt64(32, 51)) / 100; }
            set { SetInt64(32, 51, (Math.Abs(value).RoundAmount(2) * 100).ToInt64(), true); }
        }

        public int NumberOfComments
        {
            get { return GetInt32(52, 60); }
            set { SetInt32(52, 60, value, true); }
        }
    }
}
