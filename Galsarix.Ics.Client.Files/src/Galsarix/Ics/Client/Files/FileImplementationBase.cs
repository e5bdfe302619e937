/*
 * Adapts a folder of invoice files to the client's fetching contracts. Requested ranges are read
 * through the supplied reader, using the folder, filter and date settings. The resulting vouchers
 * are then paired with printed documents. Once a batch reaches its finishing stage, a reader that
 * can persist data is told to save it, so reader state carries over between batches.
 */
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.FileFormats;
using System.Collections.Generic;
using System;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Client.Files
{
    public abstract class FileImplementationBase<TSettings, TReader> : IInvoiceRangeFetcher<TSettings>, IReceiveBatchFetchedNotification, IBookTransactions<TSettings>, IDeliverVouchers<TSettings>, IExtendable
        where TSettings : FileSettings, IZipSettings
        where TReader : class, IInvoiceFileReader
    {
        public object[] Extenders { get; set; }

        protected FileImplementationBase(TSettings settings, TReader reader)
        {
            // A null settings or reader object is rejected here, so every later member can use
            // both without checks.
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }
        public TSettings Settings { get; }
        public TReader Reader { get; }

        public IEnumerable<IVoucher> FetchInvoiceRanges(
            List<Range> ranges)
        {
            var invoices = FileInvoiceReader.FetchInvoiceRanges(ranges, Reader, Settings.SourceFolder, Settings.FileFilter, Settings.SourceFolderRecursive,
                null, Settings.FilesFromDate, Settings.StartDate, Settings);

            // Printed documents are resolved only after reading, using PrintedDocumentPathFormat
            // from the same settings.
            return FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotImplementedException();
        }

        public virtual void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position)
        {
            // Relies on enum ordering: FinishingBatch and any later position trigger persistence,
            // and earlier positions do nothing.
            if (position >= FetchingPosition.FinishingBatch)
            {
                // Readers that don't implement IPersistData are skipped.
                var persistData = Reader as IPersistData;
                if (persistData != null)
                    persistData.PersistData();
            }
        }

        public void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            throw new NotImplementedException();
        }

        public BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers)
        {
            throw new NotImplementedException();
        }
    }
}
