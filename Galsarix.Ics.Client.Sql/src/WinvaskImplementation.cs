using System;
using System.Collections.Generic;

using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

using System.Data;
using System.Linq;
using Galsarix.Ics.Client.Core;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Winvask implementation on Topspeed.
	/// </summary>
	/// <remarks>
	/// WinvaskImplementation is specific for Topspeed.
	/// Specific things for Topspeed implementation is ReadClarionDate (@see ReadClarionDate).
	/// WinvaskImplementation reads customers from generelt and invoices from DataFolder, which defaults to DATAXXXX where XXXX is the current year.
	/// </remarks>
    [Obsolete("Replaced by IS Premium+")]
    public class WinvaskImplementation : TopspeedImplementationBase<WinvaskSettings>
    {
        /// <summary>
        /// For credit note numbers.
        /// </summary>
        [ThreadStatic] private static bool _creditNoteMode;

        /// <summary>
        /// For KID settings.
        /// </summary>
        private bool _kidEnabled;

        /// <summary>
        /// For KID settings.
        /// </summary>
        private int _kidLength = 11;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinvaskImplementation"/> class.
        /// </summary>
        /// <param name="settings"><see cref="WinvaskImplementation"/>'s settings.</param>
        public WinvaskImplementation(WinvaskSettings settings) : base(settings)
        {
        }

        /// <inheritdoc />
        /// <remarks>
        /// Before it fetches invoice ranges, it checks for KID settings in the database.
        /// </remarks>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // KID settings are re-read on every range fetch, before any invoice is built, because
            // GetInvoice depends on _kidEnabled and _kidLength.
            ReadKidConfiguration();
            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        /// <summary>
        /// Read the various KID configuration settings.
        /// </summary>
        protected virtual void ReadKidConfiguration()
        {
            using(IDbConnection connection = CreateConnection())
            {
                connection.Open();
                using(IDbTransaction transaction = BeginTransaction(connection))
                {
                    IDbCommand readKidCommand = connection.CreateCommand();
                    readKidCommand.Transaction = transaction;
                    readKidCommand.CommandText =
                        "SELECT COUNT(*) AS KidEnabled FROM generelt\\Inifile WHERE KEYPARM LIKE '/KID' AND KEYVALUE LIKE 'Yes'";

                    using(IDataReader reader = CreateReader(readKidCommand))
                    {
                        if(reader.Read())
                        {
                            // The flag is set when at least one '/KID' row matches. The field is
                            // never reset to false here, so a value from an earlier call stays
                            // when no row is read.
                            _kidEnabled = reader.ReadInt("KidEnabled") > 0;
                        }
                    }

                    if(_kidEnabled)
                    {
                        readKidCommand.CommandText =
                            "SELECT COUNT(*) AS ShortKid FROM generelt\\Inifile WHERE KEYPARM LIKE '/SHORTKID' AND KEYVALUE LIKE 'Yes'";

                        using(IDataReader reader = CreateReader(readKidCommand))
                        {
                            // Short KID takes precedence: when it is set, the long KID query is
                            // skipped by the early return.
                            if(reader.Read() && reader.ReadInt("ShortKid") > 0)
                            {
                                _kidLength = 6;
                                return;
                            }
                        }
                        
                        readKidCommand.CommandText =
                            "SELECT COUNT(*) AS LongKid FROM generelt\\Inifile WHERE KEYPARM LIKE '/LONGKID' AND KEYVALUE LIKE 'Yes'";

                        using(IDataReader reader = CreateReader(readKidCommand))
                        {
                            if(reader.Read() && reader.ReadInt("LongKid") > 0)
                            {
                                // _kidLength is never reset, so a length set by an earlier call
                                // persists if the settings are later removed.
                                _kidLength = 15;
                            }
                        }
                    }
                }
            }
        }
        
        /// <inheritdoc />
        /// <remarks>
        /// When fetching regular invoices, it is followed by a query for credit notes.
        /// </remarks>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            List<IVoucher> vouchers = new List<IVoucher>();
            // _creditNoteMode is [ThreadStatic], so the flag is seen by
            // CreateSelectInvoicesCommand only on this thread. Both base calls must run on this
            // thread and in this order, or the credit note pass would query the invoice number
            // column.
            _creditNoteMode = false;
            vouchers.AddRange(base.FetchInvoices(range, exportOpenOnly));
            _creditNoteMode = true;
            // The second pass selects KREDITNOTA_NR instead of FNR with the same range and
            // filters, so a range applies to invoice numbers and credit note numbers alike.
            vouchers.AddRange(base.FetchInvoices(range, exportOpenOnly));
            return vouchers;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Generates KID if the option is enabled, otherwise null.
        /// In Winvask, the invoice date is used when generating KID.
        /// </remarks>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // The dates are stored as Clarion dates.
            invoice.Date = ReadClarionDate(reader, 2) ?? System.DateTime.Today;
            // A missing due date stays null, unlike the invoice date, which falls back to today.
            invoice.DateDue = ReadClarionDate(reader, 3);

            // KID must be generated after the invoice has been parsed, because it uses the invoice date.
            if(_kidEnabled)
            {
                string pattern;
                // The pattern length follows the configured KID length: 5+5+1 = 11, 5+1 = 6, 7+7+1
                // = 15, with {M10} as the single check digit.
                switch(_kidLength)
                {
                    case 11:
                        pattern = "{I:5}{C:5}{M10}";
                        break;
                    case 6:
                        pattern = "{I:5}{M10}";
                        break;
                    case 15:
                        pattern = "{I:7}{C:7}{M10}";
                        break;
                    default:
                        // This is reached only if _kidLength was set outside ReadKidConfiguration,
                        // which only ever assigns 11, 6 or 15.
                        throw new NotSupportedException("KID length of " + _kidLength + " not supported");
                }

                invoice.Kid = Kid.GenerateStandardKid(
                    pattern, invoice.Debtor.Number, invoice.NumberFormatted, invoice.Date
                );
            }

            return invoice;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Overrides the invoice query to get either regular invoice numbers or credit note numbers, depending on the current mode.
        /// </remarks>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
            bool exportOpenOnly, Range range)
        {
            if(range == null) throw new ArgumentNullException(nameof(range));
            
            // The default folder follows today's year, so in 2025 it is DATA2025 and invoices from
            // earlier years' folders are not read unless DataFolder is set.
            string dataFile = "DATA" + DateTime.Today.Year;
            string invoiceNumberColumn = _creditNoteMode ? "f.KREDITNOTA_NR" : "f.FNR";
            string dataFolder = Settings.DataFolder.GetValueOrDefault(dataFile);

            IDbCommand command = connection.CreateCommand();
            // The Remainder column is selected only when exporting open invoices, so readers must
            // not expect it otherwise.
            string sql = "select " + invoiceNumberColumn + " InvoiceNumber, f.KNR CustomerNumber,"
                       + " f.UTSEND_DATO InvoiceDate, f.FORFALL_DATO DueDate, " + (exportOpenOnly ? "(f.SUM_FAKT-f.SUM_BET) Remainder, " : "")
                       + "f.SUM_FAKT Amount, f.FAKT_REF Reference,"
                       + " k.NAVN Name, k.GATE_ADR Address1, k.POST_ADR Address2, k.POST_NR ZipCode, k.STED City,"
                       + " k.TELEFON_NR Phone, k.E_MAIL Email"
                       + " from " + dataFolder + "\\f_hea f, generelt\\kunde k "
                       + "where f.KNR = k.KUNDENR and " + invoiceNumberColumn + " > 0 ";

            if (exportOpenOnly)
            {
                sql += " and (f.SUM_FAKT-f.SUM_BET) <> 0";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // SqlFilter is inserted as raw SQL inside parentheses, so it may refer to the f
                // and k aliases and must be valid in this WHERE clause.
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate != null)
            {
                // The start date is converted to a Clarion date because UTSEND_DATO is stored in
                // that form.
                sql += " and f.UTSEND_DATO >= " + GetClarionDate(Settings.StartDate.Value);
            }

            if (range.From != null)
            {
                // Both range bounds are inclusive, and a null bound leaves that side open.
                sql += " and " + invoiceNumberColumn + " >= " + range.From.Value;
            }

            if (range.To != null)
            {
                sql += " and " + invoiceNumberColumn + " <= " + range.To.Value;
            }

            command.CommandText = sql;

            return command;
        }
    }
}
