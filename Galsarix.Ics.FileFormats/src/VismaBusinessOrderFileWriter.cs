/*
 * Builds a Visma Business EDI order import, with one order head per voucher followed by its order
 * lines, and writes them as Windows-1252 lines. Write first checks all vouchers together to decide
 * whether they create new orders or change existing ones, and that choice picks the record file
 * names. It then numbers heads and lines from one shared counter. GetEdiPath uses the same
 * decision to choose the target folder and a timestamped file name.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords;
using System.Text;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.FileFormats
{
    public class VismaBusinessOrderFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Entries are matched on order number and order line number; null entries are skipped
        /// during matching.
        /// </summary>
        public IReadOnlyCollection<(long orderNumber, long orderLineNumber, decimal quantity)?> ExistingUnfinishedQuantities
        {
            get;
            set;
        }

        public IReadOnlyCollection<(int number, string unit)> Units { get; set; }

        public string DepartmentDimension { get; set; }
        public string ProjectDimension { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var voucherCollection = vouchers.ToReadOnlyCollection();
            if (voucherCollection.Any(v => v.VoucherType != VoucherType.SalesOrder && v.VoucherType != VoucherType.WorkOrder)) throw new NotSupportedException("Only orders are supported.");

            var updateExistingOrders = GetUpdateExistingOrders(voucherCollection);

            var orderFile = new VismaBusinessEdiImportFileBase(updateExistingOrders ? "OrdChgr.imp" : "Ord.imp");
            var orderLineFile = new VismaBusinessEdiImportFileBase("OrdLn.imp");

            var entries = new List<(VismaBusinessOrderHead head, IReadOnlyCollection<VismaBusinessOrderLine> lines)>();

            int lineNumber = 0;
            foreach (var voucher in voucherCollection)
            {
                var head = new VismaBusinessOrderHead(orderFile, voucher, ++lineNumber)
                {
                    DepartmentDimension = DepartmentDimension,
                    ProjectDimension = ProjectDimension
                };
                head.SetValues(updateExistingOrders);
                var orderLines = new List<VismaBusinessOrderLine>();
                foreach (var line in voucher.Lines ?? throw new Exception("Lines was null on " + voucher.GetName()))
                {
                    VismaBusinessOrderLine orderLine = new VismaBusinessOrderLine(orderLineFile, ++lineNumber);

                    decimal? unfinishedQuantity = null;
                    // Only lines with a source entry id can refer to an existing order line. The
                    // voucher must implement IIntegerNumbered or the cast throws, and
                    // SingleOrDefault throws if two entries match the same order line.
                    if (ExistingUnfinishedQuantities != null && line.SourceEntryId.IsNotNullOrWhiteSpace())
                    {
                        unfinishedQuantity = ExistingUnfinishedQuantities.SingleOrDefault(e =>
                            e.HasValue && e.Value.orderNumber == ((IIntegerNumbered)voucher).Number && e.Value.orderLineNumber == line.SourceEntryId.ToInt64()
                        )?.quantity;
                    }
                    // Units are converted to nullable tuples, the type SetValues takes; a null
                    // Units stays null.
                    orderLine.SetValues(voucher.VoucherType, line, voucher.Currency, unfinishedQuantity, Units?.Cast<(int number, string unit)?>().ToReadOnlyCollection());
                    orderLines.Add(orderLine);
                }
                entries.Add((head, orderLines));
            }
            Write(stream, entries);
        }

        private static bool GetUpdateExistingOrders(IEnumerable<IVoucher> vouchers)
        {
            // A voucher's UpdateExistingOrder property decides when it yields a boolean; otherwise
            // a non-empty SourceEntryId means update. The distinct results must reduce to a single
            // value, so every voucher has to agree.
            var updateExistingOrders = vouchers.Select<IVoucher, bool?>(v => v.Properties.TryGet("UpdateExistingOrder").ToBooleanNullable() ?? v.SourceEntryId.IsNotNullOrEmpty()).Distinct().TrySingle();
            if (!updateExistingOrders.HasValue) throw new Exception("Failed to determine if orders should be created or updated");

            return updateExistingOrders ?? false;
        }

        public static Encoding VismaEdiEncoding { get; } = Encoding.GetEncoding(1252);

        public const string VismaEdiExtension = ".edi";

        /// <summary>
        /// Update batches go to OrdChgr and new orders to Ordersr.
        /// </summary>
        private static string GetSubFolderName(bool updateExistingOrders, bool withExtension) => (updateExistingOrders ? "OrdChgr" : "Ordersr") + (withExtension ? VismaEdiExtension : null);

        private static void Write(Stream stream, IEnumerable<(VismaBusinessOrderHead head, IReadOnlyCollection<VismaBusinessOrderLine> lines)> entries)
        {
            using (var writer = new StreamWriter(stream, VismaEdiEncoding))
            {
                foreach (var (head, lines) in entries)
                {
                    writer.WriteLine(head);
                    foreach (var line in lines)
                    {
                        writer.WriteLine(line);
                    }
                }
                writer.Flush();
            }
        }

        public static string GetEdiPath(string ediDirectoryPath, IEnumerable<IVoucher> vouchers)
        {
            var folderName = GetSubFolderName(GetUpdateExistingOrders(vouchers), false);
            // The file sits in an Ordersr or OrdChgr subfolder and is named after that folder plus
            // the local time to the second, as in Ordersr + yyyyMMdd-HHmmss + .edi. Two calls in
            // the same second therefore give the same path.
            var ediFilePath = Path.Combine(Path.Combine(ediDirectoryPath, folderName), folderName + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + VismaEdiExtension);
            DirectoryHelper.EnsureDirectory(ediFilePath);
            // If that path is locked, a new GUID is inserted before the extension; if that path is
            // also locked, the method throws.
            if (ediFilePath.IsFileLocked(FileAccess.ReadWrite))
            {
                ediFilePath = ediFilePath.TrimEndOnce(VismaEdiExtension);
                ediFilePath = ediFilePath + Guid.NewGuid().ToString() + VismaEdiExtension;
                if (ediFilePath.IsFileLocked(FileAccess.ReadWrite))
                {
                    throw new Exception("File path is locked for writing (even after adding a GUID: " + ediFilePath);
                }
            }
            return ediFilePath;
        }
    }
}
