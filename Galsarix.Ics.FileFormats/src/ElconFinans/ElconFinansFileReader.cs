/*
 * Parses a fixed-width text export in code page 1252 into vouchers, and collects customer lines
 * into a debtor table along the way. Read splits the stream into numbered, non-empty lines. Lines
 * that start with the customer record type are padded to one common layout and stored by customer
 * number; every other line becomes an invoice record. Each invoice record looks up its debtor in
 * the same table whenever Debtor is accessed, so this runs after the whole file has been read.
 * GetDebtors returns the gathered customers, and the table is never cleared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats.ElconFinans {

    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class ElconFinansFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Keyed by customer number; a later line with the same number replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, ElconFinansCustomerRecord> _customerRecords =
            new Dictionary<string, ElconFinansCustomerRecord>();

        public IEnumerable<IDebtor> GetDebtors()
        {
            return _customerRecords.Values.Cast<IDebtor>();
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string data;
            using (var streamReader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                data = streamReader.ReadToEnd();
            }
            

            var records = new List<IVoucher>();
            // Lines are numbered before empty lines are dropped, so reported numbers match the
            // file; TrimEnd strips the CR left by CRLF endings.
            foreach (var line in data.Split('\n').Select((l, i) => new Line(i + 1, l.TrimEnd('\r'))).Where(l => !string.IsNullOrEmpty(l.Text)))
            {
                try
                {
                    if (line.Text[0] == ElconFinansRecord.RecordTypeCustomer)
                    {
                        var lineText = line.Text;
                        // Shorter customer layouts are widened to the longer ones. A line of 184
                        // or 219 characters gets 30 spaces at index 84 (184 becomes 214, 219
                        // becomes 249). A line of 210 or 245 gets 4 spaces at index 114 (210
                        // becomes 214, 245 becomes 249).
                        if (lineText.Length == 184 || lineText.Length==219)
                        {
                            lineText = lineText.Insert(84, new string(' ', 30));

                        }
                        else if(lineText.Length==210 || lineText.Length==245)
                        {
                            lineText = lineText.Insert(114, new string(' ', 4));
                        }

                        var customer = new ElconFinansCustomerRecord(lineText);
                        _customerRecords[customer.Number] = customer;
                    }
                    else
                    {
                        // If no customer line matched, this falls back to a bare Debtor that holds
                        // only the number.
                        records.Add(new ElconFinansInvoiceRecord(line.Text, number =>{
                            if(_customerRecords.ContainsKey(number))
                            {
                                return _customerRecords[number];
                            }
                            return new Debtor { Number = number };
                        }));
                    }
                }
                catch (Exception x)
                {
                    // Wraps any failure with the one-based line number and raw text; the first bad
                    // line aborts the whole read.
                    throw new Exception("Failed to read line " + line.Number + " (" + line.Text + ")", x);
                }
            }

            return records;
        }
    }
}
