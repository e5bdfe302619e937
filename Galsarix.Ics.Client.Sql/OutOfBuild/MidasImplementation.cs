/*
 * Builds the invoice query for a schema where invoice, customer, address and employee data sit in
 * separate tables joined per invoice. Optional filters are appended for an inclusive
 * invoice-number range, a free-form SQL filter and a start date. Results are ordered by invoice
 * number. Open-only export is not supported.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class MidasImplementation : SqlImplementationBase<MidasSettings>
    {
        public MidasImplementation(MidasSettings settings) : base(settings)
        {
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The range is checked first, so a null range throws ArgumentNullException even when
            // open-only export is also requested.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (exportOpenOnly)
            {
                throw new NotSupportedException("'Open only' is not yet supported");
            }

            // Invoices without a matching customer are dropped by the inner join. Missing
            // addresses or employees yield null columns instead. Only addresses with ADDTYPE 1 are
            // joined. Amount is the total plus the rounding value.
            var sqlCommand = 
                @"SELECT 
c.CUSNO CustomerNumber,
c.CUSNAME Name,
c.EMAIL, 
a.ADDADDR Address1,
a.ADDPOSTNO ZipCode,
a.ADDCITY City,
a.ADDLAND Country,
c.CUSTLFNO Phone,
i.FKU_NUMMER InvoiceNumber,
i.FKU_DERESREF Reference,
e.ANSNO SalesPerson,
i.FKU_FORFALL DueDate,
i.FKU_DATO InvoiceDate,
i.FKU_KID KID,
i.FKU_TOTAl + i.FKU_AVRUNDING Amount
FROM FAKTURAUT i
INNER JOIN CUSTSUP c on i.CUSRECNO = c.CUSRECNO
LEFT JOIN ADDRESS a on a.CUSRECNO = c.CUSRECNO and a.ADDTYPE = 1
LEFT JOIN ANSATT e on i.ANSRECNO = e.ANSRECNO
WHERE 1=1";

            // Bounds are inclusive. From 10 alone gives "i.FKU_NUMMER >= 10" with no upper limit.
            if (range.From != null)
            {
                sqlCommand += String.Format(" and i.FKU_NUMMER >= {0}", range.From.Value);
            }

            if (range.To != null)
            {
                sqlCommand += String.Format(" and i.FKU_NUMMER <= {0}", range.To.Value);
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sqlCommand += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate != null)
            {
                // The date literal uses invariant culture, for example '2020/01/31'.
                sqlCommand += string.Format(" AND i.FKU_DATO >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            sqlCommand += " order by InvoiceNumber";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sqlCommand;
            return command;
        }
    }
}
