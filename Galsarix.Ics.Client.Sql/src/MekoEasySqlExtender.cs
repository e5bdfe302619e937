/*
 * Rewrites invoice and payment commands built elsewhere so that they read from the single view
 * vFinexa instead of joined tables. Both entry points require a company number, then share one
 * text rewrite. The rewrite keeps the select list and the WHERE clause, replaces everything
 * between them, and strips table aliases from column names.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class MekoEasySqlExtender : IFetchInvoiceCommandExtender, IFetchPaymentsCommandExtender
    {
        public InfoEasySettings Settings { get; }

        public MekoEasySqlExtender(InfoEasySettings settings)
        {
            Settings = settings;
        }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            // Printed invoices are rejected before the company number is checked, and the message
            // points to the path-format setting instead.
            if (Settings.GetPrintedInvoices)
                throw new NotSupportedException("Using GetPrintedInvoices is not supported. Use PrintedDocumentPathFormat instead.");
            if (!Settings.CompanyNumber.HasValue)
                throw new Exception("CompanyNumber must be specified");
            return ModifyCommandText(command);
        }

        private static IDbCommand ModifyCommandText(IDbCommand command)
        {
            // The text must contain both "FROM " and "WHERE "; a missing one makes IndexOf return
            // -1 and Substring throw. Anything between them, such as joins, is dropped.
            var select = command.CommandText.Substring(0, command.CommandText.IndexOf("FROM ",StringComparison.InvariantCulture));
            var filter = command.CommandText.Substring(command.CommandText.IndexOf("WHERE ", StringComparison.InvariantCulture));
            // The three specific PR columns are renamed before the generic "PR." strip, or they
            // would lose their prefix: "PR.BilagsNummer" becomes "PRBilagsNummer", while "UF.X"
            // becomes "X". The last three renames apply to the already stripped names.
            command.CommandText = (select +
                                  Environment.NewLine + "FROM vFinexa " + Environment.NewLine +
                                  filter)
                .Replace("PR.BilagsNummer", "PRBilagsNummer")
                .Replace("PR.PostNummer", "PRPostNummer")
                .Replace("PR.TekstKode", "PRTekstKode")
                .Replace("PR.", "")
                .Replace("UF.", "")
                .Replace("QB.", "")
                .Replace("H1.", "")
                .Replace("NV.", "")
                .Replace("D1.", "")
                .Replace("ForfallsDato", "PRForfallsDato")
                .Replace("ValutaKode", "PRValutaKode")
                .Replace("Referanse", "NVReferanse");
            return command;
        }

        public IDbCommand GetPaymentsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, Range range)
        {
            if (!Settings.CompanyNumber.HasValue)
                throw new Exception("CompanyNumber must be specified");
            return ModifyCommandText(original);
        }
    }
}
