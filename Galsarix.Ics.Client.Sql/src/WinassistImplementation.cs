/*
 * Reads invoices from PostgreSQL through Npgsql, using the verkstad.fakturah table joined to
 * itself. When another row's kreditfakturanr equals an invoice's fakturanr, that invoice gets a
 * CreditInvoiceNumber. GetInvoice then marks it as a credit invoice and negates its amounts.
 * Addresses have an empty Address1 filled from Address2. A failed commit that throws
 * InvalidOperationException is ignored.
 */
using System;
using System.Data;
using Npgsql;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class WinassistImplementation : SqlImplementationBase<WinassistSettings>
    {
        public WinassistImplementation(WinassistSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The deductible is added to NetAmount before any sign change. For example, an exklmoms of
        /// 800 plus a sjalvriske of 200 gives 1000, which becomes -1000 for a credit invoice.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            invoice.NetAmount += reader.ReadDecimal("DeductibleAmount");

            if (!invoice.CreditInvoiceNumber.IsNullOrEmpty())
            {
                invoice.VoucherType = VoucherType.CreditInvoice;

                invoice.NetAmount = -invoice.NetAmount;
                invoice.VatAmount = -invoice.VatAmount;
                invoice.Amount = -invoice.Amount;
            }

            return invoice;
        }

        protected override Address GetAddress(IDataReader reader)
        {
            var address = base.GetAddress(reader);

            // The null check keeps this step from failing when the base class returns no address.
            if (address != null && address.Address1.IsNullOrEmpty() && !address.Address2.IsNullOrEmpty())
            {
                address.Address1 = address.Address2;
                address.Address2 = null;
            }

            return address;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");
            // Open-only exports are rejected outright instead of being ignored.
            if (exportOpenOnly)
                throw new NotImplementedException("exportOpenOnly is not supported");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // The self-join produces one row for each referencing invoice, so an invoice that is
            // referenced twice is returned twice.
            var commandText = "SELECT i.rowid AS SourceEntryid, i.fakturanr AS InvoiceNumber, i.kundnr AS CustomerNumber, i.datum AS InvoiceDate, i.forfalldat AS DueDate, i.betalare AS Name, i.betcoadr AS Address1, i.betgata AS Address2, i.betpostnr AS ZipCode, i.betort AS City, i.bettelefon AS Phone, i.exklmoms AS NetAmount, i.sjalvriske AS DeductibleAmount, i.moms AS VatAmount, i.totsumma AS Amount, ci.fakturanr CreditInvoiceNumber " +
                                 "FROM verkstad.fakturah AS i " +
                                 "LEFT OUTER JOIN verkstad.fakturah AS ci ON ci.kreditfakturanr = i.fakturanr " +
                                 "WHERE 1=1 ";

            if (Settings.LocationId != null)
                commandText += " AND (i.driftstalleid = " + Settings.LocationId.Value + ")";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " AND (" + Settings.SqlFilter + ") ";
            if (range.From != null)
                commandText += " AND i.fakturanr >= " + range.From.Value;
            if (range.To != null)
                commandText += " AND i.fakturanr <= " + range.To.Value;
            // StartDate is written with the yyyy-MM-dd format overridden below, and the bound is
            // inclusive.
            if (Settings.StartDate != null)
                commandText += string.Format(" AND i.datum >= '{0}'", Settings.StartDate.Value.ToString(StringDateFormat, System.Globalization.CultureInfo.InvariantCulture));
            // LIMIT is appended after every WHERE clause, which is where PostgreSQL expects it.
            if (Settings.MaximumRows != null)
                commandText += " LIMIT " + Settings.MaximumRows.Value;
            // Any {0} or {1} placeholders, which can only come from SqlFilter, are replaced with
            // the connection's database name and ObjectOwner. Any other braces in the filter must
            // be doubled, or Format throws a FormatException.
            commandText = String.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = commandText;
            return command;
        }
        /// <summary>
        /// Supplies the date format used for the StartDate clause.
        /// </summary>
        protected override string StringDateFormat
        {
            get { return "yyyy-MM-dd"; }
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new NpgsqlConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Only InvalidOperationException is swallowed, and any other commit failure still
        /// propagates.
        /// </summary>
        public override void CommitTransaction(IDbTransaction transaction)
        {
            try
            {
                base.CommitTransaction(transaction);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
