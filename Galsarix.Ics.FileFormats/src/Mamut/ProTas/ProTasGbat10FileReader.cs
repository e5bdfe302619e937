/*
 * Adapts the Gbat10 reader for ProTas files: the reader's factory method builds ProTas records,
 * and each record reads the cost bearer from column 28 of its row.
 */
using Galsarix.Ics.FileFormats.Mamut;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Mamut.ProTas
{
    public class ProTasGbat10FileReader : Gbat10FileReader
    {
        protected override Gbat10FileRecord CreateGbat10FileRecord(string fileIdentification, Line line, string[] cols)
        {
            // Passes the base reader's AlwaysUseFileVoucherNumber and CustomerLedgerAccountNumber
            // through, and fixes the posting-as-department-and-project option at false.
            return new ProTasGbat10FileRecord(fileIdentification, line.Number, cols, AlwaysUseFileVoucherNumber, CustomerLedgerAccountNumber, false);
        }        
    }

    public class ProTasGbat10FileRecord : Gbat10FileRecord
    {
        public ProTasGbat10FileRecord(string fileIdentification, int number, IList<string> csv, bool alwaysUseFileVoucherNumber, string customerLedgerAccountNumber, bool usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
            : base(fileIdentification, number, csv, alwaysUseFileVoucherNumber, customerLedgerAccountNumber, usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
        {
        }

        public override string CostsBearer => this[28];
    }
}
