/*
 * Maps one project row of a semicolon-separated Xledger PM01 import onto named properties over a
 * 46-field line. Text properties are addressed by column number counting from one, and flags by
 * index counting from zero. Every record, whether built empty or from parsed fields, ends with an
 * "x" in its last field.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Galsarix.Ics.FileFormats.Xledger
{
    public class Pm01FileRecord : XledgerCsvLine
    {
        public Pm01FileRecord(int number, IEnumerable<string> csv)
            : base(number, csv)
        {
            CsvInitializer();
        }

        /// <summary>
        /// Starts an empty record of 46 fields, the last of which carries the end marker.
        /// </summary>
        public Pm01FileRecord(int number)
            : base(number, 46)
        {
            CsvInitializer();
        }

        private void CsvInitializer()
        {
            // Index 45 is the 46th and last field; it is set even when the fields came from parsed
            // input.
            this[45] = "x";
        }

        public string ProjectCode
        {
            get { return GetByColumnNumber(1); }
            set { SetStringByColumnNumber(1, value, 25); }
        }

        public string ProjectName
        {
            get { return GetByColumnNumber(2); }
            set { SetStringByColumnNumber(2, value, 255); }
        }

        public string MainProject
        {
            get { return GetByColumnNumber(3); }
            set { SetStringByColumnNumber(3, value, 255); }
        }

        public string ProjectGroup
        {
            get { return GetByColumnNumber(4); }
            set { SetStringByColumnNumber(4, value, 255);  }
        }

        public string ProjectManager
        {
            get { return GetByColumnNumber(5); }
            set { SetStringByColumnNumber(5, value, 255); }
        }

        public bool ExternalProject
        {
            // GetBool and SetBool take indexes counting from zero, so index 5 is the sixth field,
            // just after ProjectManager in column 5, and the next three flags follow in order.
            get { return GetBool(5); }
            set { SetBool(5, value); }
        }

        public bool InvoiceableProject
        {
            get { return GetBool(6); }
            set { SetBool(6, value); }
        }

        public bool FixedCustomer
        {
            get { return GetBool(7); }
            set { SetBool(7, value); }
        }

        public bool AllowPosting
        {
            get { return GetBool(8); }
            set { SetBool(8, value); }
        }

        public string Customer
        {
            get { return GetByColumnNumber(12); }
            set { SetStringByColumnNumber(12, value, 255); }
        }
    }
}
