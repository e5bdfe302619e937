/*
 * Extends the Dynamics NAV invoice read in two steps. First, the fetch command is rewritten to
 * join a short-to-long KID table and to select its ShortKID as NexstepShortKid. Then each invoice
 * read from that result gets that value as its KID when it is present, and the replaced KID is
 * kept in the invoice properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using log4net;

namespace Galsarix.Ics.Client.Sql
{
    [Description("Converts KID to the original Nexstep KID while reading invoices from Dynamics NAV")]
    public class EGNexstepKidConversionExtender : IFetchInvoiceCommandExtender, IGetInvoiceExtender
    {
        public DynamicsNavSqlSettings Settings { get; private set; }

        public EGNexstepKidConversionExtender(DynamicsNavSqlSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IDbCommand GetFetchInvoiceCommand([NotNull] IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            if (connection is null) throw new ArgumentNullException(nameof(connection));

            if (!Settings.UseTransactions)
                throw new Exception(GetType().GetDisplayName() + " must be used with UseTransactions because invoices are imported from Nexstep");

            // ReplaceFirst on " FROM" adds the NexstepShortKid column, and ReplaceLast on "WHERE "
            // adds a LEFT OUTER JOIN. The join uses the aliases details and entry, so the incoming
            // query must define both. Because it is a left join, invoices with no conversion row
            // are still returned, with a null NexstepShortKid.
            original.CommandText = original.CommandText
                .ReplaceFirst(" FROM", @", nexstepKidConversion.ShortKID NexstepShortKid 
                                                                FROM ", StringComparison.InvariantCulture)
                .ReplaceLast("WHERE ", string.Format(@" LEFT OUTER JOIN [{0}].[{2}].[{1}$NexstepShortToLongKID] nexstepKidConversion 
ON (nexstepKidConversion.[DocumentNo] = details.[Document No_] AND nexstepKidConversion.[AccountNo] = entry.[Customer No_]) 
WHERE ", connection.Database, Settings.CompanyName, Settings.ObjectOwner));
            return original;
        }

        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            var nexstepKid = reader.ReadString("NexstepShortKid");
            if (!nexstepKid.IsNullOrEmpty())
            {
                // The old KID is stored under the key EGNexstepKidConversionExtender.OriginalKID.
                // A null or empty NexstepShortKid leaves the invoice unchanged.
                invoice.Properties = invoice.Properties.AddOrCreate(nameof(EGNexstepKidConversionExtender) + ".OriginalKID", invoice.Kid);
                invoice.Kid = nexstepKid;
            }
            return invoice;
        }
    }
}
