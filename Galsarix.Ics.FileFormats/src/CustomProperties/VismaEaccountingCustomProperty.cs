/*
 * Defines two literal keys under "Visma.Eaccounting.", one of them flagged obsolete.
 */
using System;

namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class VismaEaccountingCustomProperty
{
    [Obsolete("Use ReferenceNumber instead.")]
    public const string BuyersOrderReference = "Visma.Eaccounting.Invoice.BuyersOrderReference";

    public const string CustomerNote = "Visma.Eaccounting.Customer.Note";
}
