using System.Linq;

namespace Galsarix.Ics.FileFormats {
    /// <summary>
    /// Bank account data
    /// </summary>
    public interface IBankAccount {

        /// <summary>
        /// Account owner
        /// </summary>
        /// <remarks>
        /// Bank Account Owner data is for export of vouchers with online banking reference.
        /// For some banks, this exists as a field in the import format and thus
        /// cannot be retrieved from any registry
        /// </remarks>
        string Owner { get; }

        /// <summary>
        /// Bank name, e.g ZENMETRO
        /// </summary>
        /// <remarks>
        /// We need this for Bankgirot and Riktigsummautbetalingar
        /// </remarks>
        string Bank { get; }

        /// <summary>
        /// Account number/Bank account number
        /// </summary>
        string AccountNumber { get; }

        /// <summary>
        /// International Bank Account Number
        /// </summary>
        string Iban { get; }

        /// <summary>
        /// Business Identifier Code/SWIFT
        /// </summary>
        string Bic { get; }
    }
}
