using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.Mamut
{
    /// <summary>
    /// Inherits ledger transaction members; these add the values specific to Mamut.
    /// </summary>
    public interface IMamutTransaction : ILedgerTransaction
    {
        /// <summary>
        /// MamutVoucherType enum.
        /// </summary>
        int MamutVoucherType { get; }

        /// <summary>
        /// Customer / vendor ID.
        /// </summary>
        int? Custvendid { get; }

        /// <summary>
        /// Reference type, record type.
        /// </summary>
        int Data15 { get; }

        /// <summary>
        /// Review label - Mamut Online only.
        /// </summary>
        int Data57 { get; }

        /// <summary>
        /// Invoice ID
        /// </summary>
        string Invoid { get; }

        /// <summary>
        /// Pay date.
        /// </summary>
        DateTime? Paydate { get; }

        /// <summary>
        /// Optional record supporting information (from documents).
        /// </summary>
        LedgerTransaction Transaction { get; }

        /// <summary>
        /// Use to disable automatic matching.
        /// </summary>
        bool DisableMatching { get; }

        /// <summary>
        /// Specifies an existing match id to use when creating transactions that replaces existing transactions.
        /// DisableMatching will automatically be set to 0 when this is set.
        /// </summary>
        int? MatchId { get; }

    }
}
