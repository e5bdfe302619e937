/*
 * Contract for turning mail attachments into vouchers. It can work from freshly fetched
 * attachments stamped with an operation timestamp, or from the stored archive read back through a
 * file reader.
 */
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using log4net;

namespace Galsarix.Ics.Client.Files
{
    public interface IGenericPop3ReadAttachmentsExtender
    {
        IEnumerable<IVoucher> ReadAttachments(IEnumerable<GenericPop3Implementation.AttachmentInfo> attachments, string operationTimestamp);

        IEnumerable<IVoucher> ReadInvoicesFromArchive(IInvoiceFileReader fileReader);
    }
}
