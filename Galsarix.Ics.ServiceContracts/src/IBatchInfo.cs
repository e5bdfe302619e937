/*
 * Read-only view of a batch: its id, creditor name and number, creation time and invoice count.
 */
using System;

namespace Galsarix.Ics.ServiceContracts
{
    public interface IBatchInfo
    {
        long Id { get; }

        string CreditorName { get; }

        string CreditorNumber { get; }

        DateTime DateCreated { get; }

        long InvoiceCount { get; }
    }
}
