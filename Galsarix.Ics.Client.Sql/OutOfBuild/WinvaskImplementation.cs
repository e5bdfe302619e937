/*
 * Reads Winvask invoices and credit notes from Topspeed tables through TopspeedImplementationBase.
 * Each fetch first reads the KID configuration from generelt\Inifile, which gives whether KID is
 * on and its length of 6, 11 or 15, and then runs the base fetch. For each range, FetchInvoices
 * calls the base fetch twice, first for invoices and then for credit notes, by toggling a
 * thread-static flag that CreateSelectInvoicesCommand reads to choose the number column.
 * GetInvoice then replaces the dates with Clarion-date columns and, when KID is on, generates the
 * KID from the configured length.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class WinvaskImplementation : TopspeedImplementationBase<WinvaskSettings>
    {
        /// <summary>
        /// Per thread and shared by every instance on that thread. FetchInvoices sets it before
        /// each base call, and CreateSelectInvoicesCommand reads it.
        /// </summary>
        [ThreadStatic]
        private static bool _creditNoteMode;
        private bool _kidEnabled;
        /// <summary>
        /// Starts at 11 and is only ever changed by ReadKidConfiguration, to 6 or to 15.
        /// </summary>
        private int _kidLength = 11;

        public WinvaskImplementation(WinvaskSettings settings)
            : base(settings) { }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // Runs before the base fetch so that GetInvoice sees the KID flag and length for this
            // fetch.
            ReadKidConfiguration();
            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        protected virtual void ReadKidConfiguration()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = BeginTransaction(connection))
                {
                    // One command is reused for all three queries by swapping CommandText inside
                    // the same transaction.
                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandText = @"SELECT COUNT(*) AS KidEnabled FROM generelt\Inifile WHERE KEYPARM LIKE '/KID' AND KEYVALUE LIKE 'Yes'";
                    using (var reader = CreateReader(command))
                    {
                        if (reader.Read())
                        {
                            // The count must be above 0 for a setting to count as on; one matching
                            // row is enough.
                            _kidEnabled = ReadInt(reader, "KidEnabled") > 0;
                        }
                    }
                    // The length queries run only when KID is on. SHORTKID is checked first and
                    // wins: if both flags are Yes, the length is 6 and the LONGKID query is
                    // skipped by the early return.
                    if (_kidEnabled)
                    {
                        command.CommandText = @"SELECT COUNT(*) AS ShortKid FROM generelt\Inifile WHERE KEYPARM LIKE '/SHORTKID' AND KEYVALUE LIKE 'Yes'";
                        using (var reader = CreateReader(command))
                        {
                            if (reader.Read())
                            {
                                if (ReadInt(reader, "ShortKid") > 0)
                                {
                                    _kidLength = 6;
                                    return;
                                }
                            }
                        }

                        command.CommandText = @"SELECT COUNT(*) AS LongKid FROM generelt\Inifile WHERE KEYPARM LIKE '/LONGKID' AND KEYVALUE LIKE 'Yes'";
                        using (var reader = CreateReader(command))
                        {
                            if (reader.Read())
                            {
                                if (ReadInt(reader, "LongKid") > 0)
                                {
                                    _kidLength = 15;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            var invoices = new List<IVoucher>();

            // The flag has to be set before each base call, because the command builder reads it.
            // The results are concatenated with invoices first and then credit notes.
            _creditNoteMode = false;
            invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));

            _creditNoteMode = true;
            invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));

            return invoices;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            // Ordinals 2 and 3 are InvoiceDate and DueDate in the select, because the optional
            // Remainder column is inserted after them. A null invoice date becomes today, while a
            // null due date stays null.
            invoice.Date = ReadClarionDate(reader, 2).GetValueOrDefault(DateTime.Today);
            invoice.DateDue = ReadClarionDate(reader, 3);
            if (_kidEnabled)
            {
                string kidComponents;
                // Each supported length maps to a component pattern for Kid.GenerateStandardKid,
                // and any other length throws.
                switch (_kidLength)
                {
                    case 11:
                        kidComponents = "{I:5}{C:5}{M10}";
                        break;
                    case 6:
                        kidComponents = "{I:5}{M10}";
                        break;
                    case 15:
                        kidComponents = "{I:7}{C:7}{M10}";
                        break;
                    default:
                        throw new NotSupportedException("KID length of " + _kidLength + " not supported");
                }
                // This overwrites any KID set by base.GetInvoice, using the debtor number, the
                // formatted invoice number and the invoice date.
                invoice.Kid = Kid.GenerateStandardKid(kidComponents, invoice.Debtor.Number, invoice.NumberFormatted, invoice.Date);
            }
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            // In credit-note mode, KREDITNOTA_NR becomes the invoice number and is also used in
            // the > 0 filter and the range bounds, so a credit-note row is any row with
            // KREDITNOTA_NR above zero.
            var invoiceCell = _creditNoteMode ? "f.KREDITNOTA_NR" : "f.FNR";
            // Without a configured folder, invoice headers come from DATA followed by the current
            // four-digit year, while customers always come from generelt\kunde.
            var dataFolder = Settings.DataFolder.GetValueOrDefault("DATA" + DateTime.Today.Year);
            var command = connection.CreateCommand();
            var sql = @"select " + invoiceCell + @" InvoiceNumber, f.KNR CustomerNumber, f.UTSEND_DATO InvoiceDate, f.FORFALL_DATO DueDate, "
                + (exportOpenOnly ? "(f.SUM_FAKT-f.SUM_BET) Remainder, " : "")
                + @"f.SUM_FAKT Amount, f.FAKT_REF Reference, k.NAVN Name, k.GATE_ADR Address1, k.POST_ADR Address2, k.POST_NR ZipCode, k.STED City, k.TELEFON_NR Phone, k.E_MAIL Email from "
                + dataFolder + @"\f_hea f, generelt\kunde k where f.KNR = k.KUNDENR and " + invoiceCell + @" > 0 ";
            if (exportOpenOnly)
            {
                // Open means the invoiced and paid sums differ, which includes overpaid invoices
                // with a negative remainder.
                sql += " and (f.SUM_FAKT-f.SUM_BET) <> 0";
            }
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The filter text is inserted verbatim inside parentheses and can refer to the
                // aliases f and k.
                sql += " and (" + Settings.SqlFilter + ") ";
            }
            if (Settings.StartDate.HasValue)
            {
                // StartDate is compared as the Clarion date number returned by GetClarionDate.
                sql += " and f.UTSEND_DATO >= " + GetClarionDate(Settings.StartDate.Value);
            }
            if (range.From.HasValue)
            {
                // Both bounds are inclusive and apply to whichever number column is active; when
                // both are null, only the > 0 condition limits the numbers.
                sql += " and " + invoiceCell + " >= " + range.From.Value;
            }
            if (range.To.HasValue)
            {
                sql += " and " + invoiceCell + " <= " + range.To.Value;
            }
            command.CommandText = sql;
            return command;
        }
    }
}
