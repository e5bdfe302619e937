/*
 * Reads invoices from an Aptic Excel export. The first worksheet holds the invoices. An optional
 * second worksheet lists, from row 1 in column 0, debtor numbers whose rows are skipped. Because
 * the export shifts some columns by one, the header row decides which columns hold the date, the
 * due date and the amount. Rows are read from row 1 until column 0 is empty, and any failure is
 * rethrown with the spreadsheet row number.
 */
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class ApticExcelExportReader : IInvoiceFileReader
    {
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

        public IEnumerable<IVoucher> Read(System.IO.Stream stream)
        {
            var fil = Workbook.Load(stream);
            var ct = fil.Worksheets[0];

            // Replaced on every Read, so exclusions from an earlier file do not carry over to the
            // next one.
            ExcludedDebtors = new HashSet<string>();

            //Worksheet 2 is a list of "Aksjonskontoer"
            if (fil.Worksheets.Count > 1)
            {
                var sheet = fil.Worksheets[1].Rows;
                for (int index = 1; index < sheet.Count(); index++)
                {
                    var excludedNumber = sheet[index].Cells.GetValue(0);
                    if (!string.IsNullOrEmpty(excludedNumber))
                        ExcludedDebtors.Add(excludedNumber);
                }
            }

            var result = new List<IVoucher>();

            //Aptic has a bad/lazy habit of changing the column used to record date.
            //Lets figure out where a certain column is ending up this time around
            var tr = ct.Rows;
            var rad = tr[0];
            // For example, if the header in column 3 is "Fakturadato", the date is read from
            // column 3. Otherwise the date is read from column 4. Text is always taken from column
            // 3 either way.
            var kolDato = rad.Cells[3].Value.Equals("Fakturadato") ? 3 : 4;

            // The due date accepts either header spelling in column 4, otherwise column 5. The
            // amount is in column 5 when that header is "Saldo hovedkrav", otherwise column 6.
            var kolForfall = rad.Cells[4].Value.EqualsAny("Forfallsdato", "Forfall") ? 4 : 5;
            var kolBeløp = rad.Cells[5].Value.Equals("Saldo hovedkrav") ? 5 : 6;

            for (var nr = 1; !string.IsNullOrEmpty((tr[nr].Cells[0].Value ?? "").ToString()); nr++)
            {
                try
                {
                    var d = tr[nr].Cells;

                    var debitor = (d[0].Value).ToString();
                    if (ExcludedDebtors.Contains(debitor))
                        continue;

                    var voucher = new Voucher
                    {
                        Debtor = new Debtor
                        {
                            Number = debitor,
                            Name = (d[1].Value).ToString()
                        },
                        Text = (d[3].Value).ToString(),
                        Date = d.GetDate(kolDato, Norwegian),
                        DateDue = d.TryGetDate(kolForfall, Norwegian),
                        Amount = Convert.ToDecimal(d[kolBeløp].Value, Norwegian),
                    };
                    voucher.SetNumberFormatted((d[2].Value).ToString());
                    result.Add(voucher);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to read invoice on line " + (nr + 1), e);
                }
            }

            return result;
        }

        public System.Collections.Generic.HashSet<string> ExcludedDebtors { get; set; }
    }
}
