/*
 * Contract for reconciling interest notes with imported transactions, open invoices and ledger
 * entries.
 */
using System.Collections.Generic;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Api.Mamut
{
    public interface IMamutBookedInterestNotes
    {
        IEnumerable<IMamutTransaction> FilterOutBookedInterestNotes(IEnumerable<IMamutTransaction> transactions);
        /// <summary>
        /// A null result means no match id is available for the transaction.
        /// </summary>
        int? MatchIdForInterestNote(IMamutTransaction transaction);
        List<Invoice> FindOpenInterestNotes(string[] invoiceNumbers);


        void MatchLedgers(IEnumerable<string> sourceEntryIds);
    }
}
