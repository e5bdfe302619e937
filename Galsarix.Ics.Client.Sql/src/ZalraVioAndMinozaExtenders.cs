using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    public class ZalraVioExtender : IGetInvoiceExtender, IFetchInvoiceCommandExtender, IFilterInvoicesExtender
    {
        readonly string[] _notMonitoredCustomerPostingGroups = new[] { "INDUSTRI", "KONSERN", "REDER", "SPEDIT¯RER", "TOLL", "UTLEGG BÅT", "UTLEGG BGO" };

        public DynamicsNavSqlSettings Settings { get; private set; }

        public ZalraVioExtender(DynamicsNavSqlSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");

            Settings = settings;
        }

        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            try {
                // The posting group is mapped before the address is handled. Any failure is
                // wrapped so the message names the invoice.
                HandleCustomerPostingGroup(invoice, reader);

                HandleAddress(invoice);

                return invoice;
            }
            catch (Exception ex) { throw new Exception("Failed to get " + invoice, ex); }
        }

        private void HandleAddress(Invoice invoice) {
            // Only Norwegian addresses (country code empty or "NO") that carry no post box marker
            // are considered. Matching is done on a lowercased copy, so "PB 12" is skipped.
            if(!string.IsNullOrEmpty(invoice.Debtor?.Address?.Address2) &&
                invoice.Debtor.Address.CountryCode.IsNullOrDefault("NO") &&
                !invoice.Debtor.Address.Address2.ToLower().Contains("postboks") &&
                !invoice.Debtor.Address.Address2.ToLower().Contains("pb ") &&
                !invoice.Debtor.Address.Address2.ToLower().Contains("pob ") &&
                !invoice.Debtor.Address.Address2.ToLower().Contains("box ")) {
                // A prefix is added only when at least one digit is present, so "12" becomes
                // "Postboks 12" while a pure street name is left untouched.
                if(invoice.Debtor.Address.Address2.Any(a => a.IsNumber())) {
                    invoice.Debtor.Address.Address2 = "Postboks " + invoice.Debtor.Address.Address2;
                }
            }
        }

        /// <summary>
        /// Map CustomerPostingGroup to Department (sub-company code)
        /// </summary>
        private void HandleCustomerPostingGroup(Invoice invoice, IDataReader reader)
        {
            var customerPostingGroup = reader["ZalraVioCustomerPostingGroup"] as string;

            // An empty posting group fails the invoice, because the department cannot be derived
            // without it.
            if (string.IsNullOrEmpty(customerPostingGroup))
                throw new Exception("Customer Posting Group was empty");

            string department;
            // Excluded groups flag the debtor and clear the department, since those debtors are
            // not monitored.
            if (_notMonitoredCustomerPostingGroups.Contains(customerPostingGroup)) {
                invoice.Debtor.NoMonitoring = true;
                department = null;
            }
            else if (customerPostingGroup == "BGO INNL" || customerPostingGroup == "BGO UTL" || customerPostingGroup == "BGOINNL" || customerPostingGroup == "BGOUTL")
                department = "BGO";
            else if (customerPostingGroup == "KSU INNL" || customerPostingGroup == "KSU REDER" || customerPostingGroup == "KSU UTL" || customerPostingGroup == "KSUINNL" || customerPostingGroup == "KSUREDER" || customerPostingGroup == "KSUUTL")
                department = "KSU";
            else if (customerPostingGroup == "TRL INNL" || customerPostingGroup == "TRL UTL" || customerPostingGroup == "TRLINNL" || customerPostingGroup == "TRLUTL")
                department = "TRL";
            else if (customerPostingGroup == "INNLAND SVG" || customerPostingGroup == "UTLAND SVG" || customerPostingGroup == "INNLANDSVG" || customerPostingGroup == "UTLANDSVG") {
                department = "SVG";
            }
            else if (customerPostingGroup == "INNLAND JOH" || customerPostingGroup == "UTLAND JOH" || customerPostingGroup == "INNLANDJOH" || customerPostingGroup == "UTLANDJOH") {
                department = "JOH";
            }
            else
                throw new Exception("Unknown customer posting group '" + customerPostingGroup + "'");

            invoice.DepartmentCode = invoice.Department = department;
        }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range) {
            var sql = original.CommandText;

            var select = "SELECT ";
            if(Settings.MaximumRows.HasValue)
                select += " TOP " + Settings.MaximumRows.Value;

            // Assumes the original command text starts with "SELECT " and no TOP clause; the
            // prefix is cut off and rebuilt so the posting group column lands first. With
            // MaximumRows 500 the text begins "SELECT  TOP 500 c.[Customer Posting Group] ...".
            // The alias c must exist in the original query.
            sql = select + " c.[Customer Posting Group] ZalraVioCustomerPostingGroup, " + sql.Substring(select.Length);

            original.CommandText = sql;

            return original;
        }

        public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly) {
            // Invoices are grouped by formatted number and date; only pairs are examined, and
            // every voucher is still yielded, renamed or not.
            foreach (var group in new Deduplicator(invoices).Select(i => i.AsWcfVoucher()).GroupBy(i => new { i.NumberFormatted, i.Date })) {
                if(group.Count() == 2) {
                    var creditInvoices = group.Where(v => v.Amount > 0 && !v.VoucherTypeCode.IsNullOrDefault("0")).ToCollection();
                    var creditNotes = group.Where(v => v.Amount < 0 && v.VoucherTypeCode.IsNullOrDefault("0")).ToCollection();

                    // Exactly one positive non-zero-type voucher and one negative type "0" voucher
                    // must match. The credit note then gets an "X" prefix so it no longer shares a
                    // number with its invoice, and it is excluded from monitoring; "123" becomes
                    // "X123".
                    if(creditInvoices.Count == 1 && creditNotes.Count == 1) {
                        var creditNote = creditNotes.Single();
                        creditNote.NoMonitoring = true;
                        creditNote.NumberFormatted = creditNote.InvoiceNumber = "X" + creditNote.NumberFormatted;
                    }
                }

                foreach (var invoice in group)
                    yield return invoice;
            }
        }
    }

    public class MinozaExtender : IGetInvoiceExtender, IFetchInvoiceCommandExtender
    {
        public VismaBusinessImplementation Implementation { get; set; }
        public VismaBusinessSettings Settings { get; set; }

        public MinozaExtender(VismaBusinessImplementation implementation)
        {
            Implementation = implementation;
            Settings = implementation.Settings;
        }

        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            if (invoice != null) {
                var carRegNo = (reader["R7"] as string ?? "").Trim();
                if (!string.IsNullOrEmpty(carRegNo)) {
                    // The registration number replaces any existing text, and the damage number is
                    // then appended after a comma when the text is non-empty.
                    invoice.Text = "Bilreg. nr: " + carRegNo;
                }
                var damageNo = (reader["Inf2"] as string ?? "").Trim();
                if (!string.IsNullOrEmpty(damageNo)) {
                    invoice.Text = invoice.Text + (string.IsNullOrEmpty(invoice.Text) ? "" : ", ") + "Skadenummer: " + damageNo;
                }
            }
            return invoice;
        }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            var sql = original.CommandText;

            // Index 7 is the length of "SELECT ", so the two columns are inserted directly after
            // it. A TOP or DISTINCT clause in the original would end up after these columns.
            sql = sql.Substring(0, 7) + "CustTr.R7, ord.Inf2, " + sql.Substring(7);

            // The join must go before the first " where "; if none is found the index is -1 and
            // Substring throws.
            var whereSeparatorIndex = sql.IndexOf(" where ", StringComparison.InvariantCultureIgnoreCase);
            // The left outer join keeps invoices that have no order document, in which case Inf2
            // reads as null.
            sql = sql.Substring(0, whereSeparatorIndex) + string.Format(" left outer join (select InvoNo OrdInvoNo, Inf2 from [{0}].[{1}].OrdDoc) ord on ord.OrdInvoNo = CustTr.InvoNo", original.Connection.Database, Settings.ObjectOwner) + sql.Substring(whereSeparatorIndex);

            original.CommandText = sql;

            return original;
        }
    }

#if SQLEXTENSIONS_OTHER_COPY // other copy: src/SqlExtensions.cs builds
    static class SqlExtensions
    {
        /// <summary>
        /// The Read helpers treat a missing column or a bad conversion as absent. Strings and
        /// decimals yield null, while integers yield 0, which cannot be told apart from a real
        /// zero.
        /// </summary>
        public static string ReadString(this IDataRecord record, string name)
        {
            try { var value = record[name]; return value == DBNull.Value ? null : value.ToString().Trim(); } catch { return null; }
        }

        public static string ReadString(this IDataRecord record, int index)
        {
            try { var value = record[index]; return value == DBNull.Value ? null : value.ToString().Trim(); }
            catch { return null; }
        }

        public static int ReadInt(this IDataRecord record, string name)
        {
            try { return Convert.ToInt32(record[name]); } catch { return 0; }
        }

        public static int ReadInt(this IDataRecord record, int index)
        {
            try { return Convert.ToInt32(record[index]); } catch { return 0; }
        }

        public static decimal? ReadDecimal(this IDataRecord record, string name)
        {
            try { return Convert.ToDecimal(record[name]); } catch { return null; }
        }

        public static decimal? ReadDecimal(this IDataRecord record, int index)
        {
            try { return Convert.ToDecimal(record[index]); }
            catch (Exception) { return null; }
        }

        public static bool? ReadBoolean(this IDataRecord record, string name)
        {
            try { return Convert.ToBoolean(record[name]); } catch { return null; }
        }
    }
#endif
}
