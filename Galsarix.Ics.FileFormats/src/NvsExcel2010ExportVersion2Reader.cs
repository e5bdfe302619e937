/*
 * Reads invoice rows from an OpenXML Excel stream like the older layout, but without KID
 * generation. Column 5 is the invoice number and is used as given for NumberFormatted. Columns 0–4
 * give the debtor, name and a single address line, with no Address2. Columns 6 and 7 are the
 * dates, 8 the amount and 9 a department code. Reading stops at the first row with an empty
 * invoice number, and any row failure aborts the whole read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using ExcelDataReader;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class NvsExcel2010ExportVersion2Reader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var result = new List<IVoucher>();
            var reader = ExcelReaderFactory.CreateOpenXmlReader(stream);

            // Skips the header row; data rows follow directly after it.
            reader.Read();
            var i = 0;
            string invoiceNumber;
            // Both the end of the sheet and an empty column 5 end the loop, so blank rows before
            // the last data row cut the import short.
            while (reader.Read() && !string.IsNullOrEmpty(invoiceNumber = reader.GetString(5)))
            {
                try
                {
                    var departmentCode = reader.GetString(9);
                    var inv = new Voucher
                    {
                        Debtor = new Debtor
                        {
                            Number = reader.GetString(0),
                            Name = reader.GetString(1),
                            Address = new Address
                            {
                                Address1 = reader.GetString(2),
                                ZipCode = reader.GetString(3),
                                City = reader.GetString(4)
                            }
                        },
                        NumberFormatted = invoiceNumber,
                        Amount = reader.GetDecimal(8),
                        Date = reader.GetDateTime(6),
                        DateDue = reader.GetDateTime(7),
                        DepartmentCode = departmentCode,
                    };

                    result.Add(inv);
                }
                catch (Exception ex)
                {
                    // i counts data rows from 0, so the message number is the data row's position
                    // rather than the sheet row.
                    throw new Exception("Failed to read row " + (i + 1), ex);
                }
                i++;
            }

            return result;
        }
    }
}
