/*
 * Writes projects as a semicolon-separated PM01 file. Vouchers are grouped by project code, a
 * fixed header line is added first, then one record per project, and the collected lines are
 * written to the stream with "\n" endings and no trailing blank line. Each group must give
 * TrySingle a voucher, or an exception names the project code.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Xledger
{
    [DisplayName("Xledger PM01 File Writer (Projects)")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class XledgerPm01FileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchersEnumerable)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchersEnumerable == null) throw new ArgumentNullException(nameof(vouchersEnumerable));

            var csv = new GenericCsvFile
            {
                Newline = "\n",
                EndWithBlankLine = false
            };

            // Line counter shared by the header and records: the header takes 1, and projects take
            // 2, 3 and so on in group order.
            int number = 0;
            // LINQ GroupBy keeps keys in the order each project code first appears, so records
            // follow the input order.
            var vouchers = vouchersEnumerable?.Select(v => new { v.ProjectCode, Voucher = v }).GroupBy(v => v.ProjectCode).ToCollection();
            if (vouchers == null) throw new Exception("No vouchers provided");

            const string pm01header = "Code;Description;MainProject;ProjectGroup;ProjectManager;ExternalProject;" +
                              "InvoiceableProject;FixedCustomer;AllowPosting;AllowTimesheet Entry;UseConnection;" +
                              "Customer;YourRef;ExternalOrderRef;Contract;SalesContact;DateFrom;DateTo;Posting1;" +
                              "Posting2;XGL;Info;InternalInfo;BudgetAmount;BudgetAmountYear;BudgetHours;BudgetHoursYear;" +
                              "InvoiceRule;PriceList;PriceGroup;ExternalGL;Kid;InvoiceText;InvoiceHeaderInfo;" +
                              "InvoiceFooterInfo;Text1;Text2;Text3;Text4;Text5;Text6;Code1;Code2;Code3;Code4;EOL";

            csv.Add(new CsvLine(++number, pm01header, ";", ';', "\""));
            foreach (var v in vouchers)
            {
                var voucher = v.TrySingle()?.Voucher;
                if (voucher == null)
                    throw new Exception("Only supports one voucher per project, got two for project: " + v.Key);

                // The result is true unless the property is "true", compared without regard to case. A
                // missing or "False" value gives true, and that value drives the ExternalProject,
                // AllowPosting and InvoiceableProject flags.
                var internalOrder = !string.Equals(voucher.Properties?["Handyman.InternalOrder"] ?? "False", "true", StringComparison.OrdinalIgnoreCase);

                // Only these fields are set, and FixedCustomer is always false; for example,
                // "TRUE" in Handyman.InternalOrder turns all three flags false.
                var pm01 = new Pm01FileRecord(++number)
                {
                    ProjectCode = v.Key,
                    ProjectName = voucher.ProjectName,
                    ExternalProject = internalOrder,
                    AllowPosting = internalOrder,
                    InvoiceableProject = internalOrder,
                    FixedCustomer = false
                };

                csv.Add(pm01);
            }

            // The stream is written only after every group has passed the single-voucher check.
            csv.WriteTo(stream);
        }
    }
}
