/*
 * Declares extension points that let extenders filter or supply vouchers for file-based fetching
 * and POP3 attachment reading, plus a disposable SFTP abstraction for listing, downloading and
 * deleting files.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public interface IFetchInvoiceRangesFromFilesExtender
    {
        /// <summary>
        /// Receives the already-read vouchers together with the requested ranges and returns the
        /// vouchers to use.
        /// </summary>
        IEnumerable<IVoucher> FetchInvoiceRanges(IEnumerable<IVoucher> vouchers, List<Range> ranges);
    }

    public interface IGenericPop3ReadAttachmentsExtender
    {
        IEnumerable<IVoucher> ReadAttachments(IEnumerable<GenericPop3Implementation.AttachmentInfo> attachments, string operationTimestamp);
        IEnumerable<IVoucher> ReadInvoicesFromArchive(IInvoiceFileReader fileReader);
    }

    public interface IGenericSftpImplementation : IDisposable
    {
        IGenericSftpImplementation EnsureConnection();
        IEnumerable<string> ListFiles();
        string DownloadFile(string serverPath, string targetFolder);
        void DeleteFile(string file);
    }
}
