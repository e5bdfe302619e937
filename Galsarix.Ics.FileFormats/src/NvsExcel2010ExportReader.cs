/*
 * Reads invoice rows from the first sheet of an OpenXML Excel stream and turns each row into a
 * voucher. It skips one header row and stops at the first row whose column 6 is empty. Column 6
 * plus an appended zero feeds the KID generator, and the resulting KID sets both Kid and the
 * formatted number. Columns 0–5 give the debtor and address, 7 and 8 the dates, and 9 the amount.
 * Any failure aborts the whole read, wrapped with the data row's position.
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
    [Obsolete]
    public class NvsExcel2010ExportReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var result = new List<IVoucher>();
            var reader = ExcelReaderFactory.CreateOpenXmlReader(stream);

            // Consumes the header row so the loop starts at the first data row.
            reader.Read();
            // Counts data rows read so far and is used only for the error message.
            var i = 0;
            string number;
            // Appending "0" after the emptiness check leaves a trailing digit for the KID
            // generator to work on.
            while (reader.Read() && !string.IsNullOrEmpty(number = reader.GetString(6)))
            {
                number += "0";
                try
                {
                    // The full length of the zero-padded number is passed as the KID length.
                    var kid = Kid.GenerateStandardKid(number, number.Length, null, 0);

                    var inv = new Voucher
                    {
                        Debtor = new Debtor
                        {
                            Number = reader.GetString(0),
                            Name = reader.GetString(1),
                            Address = new Address
                            {
                                Address1 = reader.GetString(2),
                                Address2 = reader.GetString(3),
                                ZipCode = reader.GetString(4),
                                City = reader.GetString(5)
                            }
                        },
                        Amount = reader.GetDecimal(9),
                        Kid = kid
                    };
                    // The KID is also handed to SetNumberFormatted, so this format has no separate
                    // invoice number column.
                    inv.SetNumberFormatted(kid);
                    inv.Date = reader.GetDateTime(7);
                    inv.DateDue = reader.GetDateTime(8);

                    result.Add(inv);
                }
                catch (Exception ex)
                {
                    // i starts at 0 for the first data row, so the third data row fails as "row
                    // 3", which is sheet row 4.
                    throw new Exception("Failed to read row " + (i + 1), ex);
                }
                i++;
            }

            return result;
        }
    }
}
