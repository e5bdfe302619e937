/*
 * Builds the invoice query for one fixed source table and adjusts how the shared base maps each
 * row. The query renames source columns to the field names the mapping reads. It also turns dates
 * into yyyyMMdd text, which matches StringDateFormat. Each row's two address lines are parsed into
 * one address. Country and language are set to a fixed value, and delivery dates before 1900 are
 * cleared.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class BravoImplementation: SqlImplementationBase<BravoSettings>
    {
        private readonly AddressExtractor _addressExtractor = new AddressExtractor();

        public BravoImplementation(BravoSettings settings) : base(settings)
        {
        }

        protected override Address GetAddress(IDataReader reader)
        {
            // The two lines are joined with a line break so the extractor sees them as separate
            // lines rather than one run-on string.
            var address = _addressExtractor.Extract(
                ReadString(reader, "AddressLine1") + Environment.NewLine +
                ReadString(reader, "AddressLine2")).AsWcfAddress();

            address.CountryCode = "NO";
            return address;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            // Dates before 1900-01-01 are treated as missing. For example, a read value of
            // 0001-01-01 becomes null, while 1900-01-01 itself is kept.
            if (invoice.DeliveryDate < new DateTime(1900, 1, 1))
                invoice.DeliveryDate = null;
            invoice.LanguageCode = "NO";

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (exportOpenOnly)
            {
                // Open-only export is rejected before the range is checked or any command is
                // created.
                throw new NotSupportedException(GetType().FullName + " does only support ExportOpenOnly=false");
            }

            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // The {0} and {1} placeholders are filled at the end with the database name and object
            // owner. The "1=1" lets every optional filter below start with "and". CashInvoice is 1
            // for any FAKT_TYPE other than 'K'.
            var sqlCommand = 
@"SELECT 
NR InvoiceNumber,
KUNDENR CustomerNumber,
DERESREF Reference,
KUNDENAVN Name,
KUNDEADRESSE AddressLine1,
KUNDEPOST AddressLine2,
VAL CurrencyCode,
TLF Phone,
CONVERT(varchar(8), DATO, 112) InvoiceDate,
CONVERT(varchar(8), FORFALL, 112) DueDate,
CONVERT(varchar(8), LEVDATO, 112) DeliveryDate,
SUM Amount,
SUM - MVA NetAmount,
MVA VatAmount,
CASE WHEN (FAKT_TYPE <> 'K') THEN 1 ELSE 0 END CashInvoice,
TEKST Text,
TLF Phone, 
EPOST Email
from [{0}].[{1}].[ORFD0071] 
where 1=1 ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sqlCommand += " and (" + Settings.SqlFilter + ") ";
            }

            // Both bounds are inclusive. From 100 and To 200 yields NR >= 100 and NR <= 200, and a
            // missing bound leaves that side open.
            if (range.From != null)
            {
                sqlCommand += " and NR >= " + range.From.Value;
            }

            if (range.To != null)
            {
                sqlCommand += " and NR <= " + range.To.Value;
            }

            if (Settings.StartDate != null)
            {
                // Invariant culture fixes the separators, so the literal is always like
                // '2020/01/31' regardless of the machine's culture.
                sqlCommand += string.Format(" AND DATO >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            sqlCommand += " order by NR";

            // The database name comes from the transaction's connection, not from the connection
            // argument.
            command.CommandText = string.Format(sqlCommand, transaction.Connection.Database, Settings.ObjectOwner);
            return command;
        }

        protected override string StringDateFormat
        {
            get { return "yyyyMMdd"; }
        }
    }
}
