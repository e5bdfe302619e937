/*
 * Builds SQL text for reading invoices and payments from ledger tables and wraps it in commands
 * for the base class, which runs them inside the caller's transaction. Both queries join each row
 * to the customer's main address ('HOVE') and to a customer-type row that supplies the name, then
 * add a range filter, an optional custom filter and an optional start date. GetAddress folds the
 * four extra address columns the queries return into a single Address2.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
	public class VismaEnterpriseImplementation : SqlImplementationBase<VismaEnterpriseSettings>
	{
		public VismaEnterpriseImplementation(VismaEnterpriseSettings settings) : base(settings)
		{
		}

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            // These settings are rejected up front because the invoice query has no place for
            // them; the payment command does not check them.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria)) throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria)) throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria)) throw new NotSupportedException("CashInvoiceCriteria is not supported");

            var sqlSelect = CreateSelectInvoicesQuery(range, exportOpenOnly);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sqlSelect;

            return command;
        }

		protected override Address GetAddress(IDataReader reader)
		{
			var address = base.GetAddress(reader);
			if (address == null) return null;

			// Reads the Address2 to Address5 aliases that both queries select; a null base address
			// is returned without reading them.
			address.Address2 = reader.ReadString("Address2").Append(reader.ReadString("Address3")).Append(reader.ReadString("Address4")).Append(reader.ReadString("Address5"));
			return address;
		}

        public string CreateSelectInvoicesQuery(Range range, bool exportOpenOnly)
        {
            var sqlSelect = "SELECT ";
            // With MaximumRows unset there is no TOP clause, so every matching row is returned.
            if (Settings.MaximumRows.HasValue) sqlSelect += "TOP " + Settings.MaximumRows.Value.ToString() + " ";

            if (exportOpenOnly)
                sqlSelect += "f.U_VALREST Remainder, ";

            // WHERE 1=1 lets every later filter begin with AND whether or not earlier ones were
            // added. Both joins are inner, so an invoice with no matching main address or
            // customer-type row is left out.
            sqlSelect += "f.U_VALBELOP Amount, f.U_RESKNR CustomerNumber, f.U_VALKODE CurrencyCode, f.U_FORFDATO DueDate,f.U_FAKTDATO InvoiceDate, f.U_FAKTNR InvoiceNumber, f.U_KID Kid, k.U_NAVN Name, a.U_ADRESSE1 Address1, a.U_ADRESSE2 Address2, a.U_ADRESSE3 Address3, a.U_ADRESSE4 Address4, a.U_ADRESSE5 Address5, a.U_POSTNR ZipCode, a.U_TELEFON Phone from U_FAKTURA f INNER JOIN U_ADRESSER a ON a.U_RESKNR = f.U_RESKNR AND a.U_SELSKAP = f.U_SELSKAP AND a.U_ADRTYPE = 'HOVE' inner join U_TYPERESK k ON k.U_RESKNR = a.U_RESKNR and k.U_BRESKTYP = f.U_BRESKTYP and k.U_SELSKAP = f.U_SELSKAP WHERE 1=1";

			if(exportOpenOnly)
				sqlSelect += " AND f.U_VALREST <> 0";

			// A null filter from the builder means the range adds no restriction.
			var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("f.U_FAKTNR").Get(range);
			if (rangeFilter != null)
				sqlSelect += " AND (" + rangeFilter + ")";

            // The custom filter is inserted as written; the parentheses keep an OR inside it from
            // escaping the AND chain.
            if (!string.IsNullOrEmpty(Settings.SqlFilter)) sqlSelect += " AND (" + Settings.SqlFilter + ") ";
            // The date goes in unquoted as eight digits, year first, per StringDateFormat.
            if(Settings.StartDate.HasValue) sqlSelect += " AND f.U_FAKTDATO >= " + Settings.StartDate.Value.ToString(StringDateFormat);
            sqlSelect += " ORDER BY f.U_FAKTNR";

            return sqlSelect;
        }

        protected override string StringDateFormat => "yyyyMMdd";

        protected override bool RequiresFirstAndLastWithSameDigits => true;

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));

            var sqlSelect = CreateSelectPaymentsQuery(range);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sqlSelect;

            return command;
        }

        public string CreateSelectPaymentsQuery(Range range)
        {
            var sqlSelect = "SELECT ";
            if (Settings.MaximumRows.HasValue) sqlSelect += "TOP " + Settings.MaximumRows.Value.ToString() + " ";
            // The amount is negated, so the sign of a payment is flipped relative to how it is
            // stored. The customer-type join is outer, so a payment is kept even without a name
            // row, and Name is then null.
            sqlSelect += "-p.U_VALBELOP Amount, p.U_RESKNR CustomerNumber, p.U_VALKODE CurrencyCode, p.U_VALDATO PaymentDate, p.U_BILAG PaymentNumber, k.U_NAVN Name, a.U_ADRESSE1 Address1, a.U_ADRESSE2 Address2, a.U_ADRESSE3 Address3, a.U_ADRESSE4 Address4, a.U_ADRESSE5 Address5, a.U_POSTNR ZipCode, a.U_TELEFON Phone from U_LINBILAG p INNER JOIN U_ADRESSER a ON a.U_RESKNR = p.U_RESKNR AND a.U_SELSKAP = p.U_SELSKAP AND a.U_ADRTYPE = 'HOVE' LEFT OUTER JOIN U_TYPERESK k ON k.U_RESKNR = a.U_RESKNR and k.U_SELSKAP = p.U_SELSKAP AND k.U_BRESKTYP = 'K' AND k.U_RESKTYPE = 'K' WHERE 1=1";
			var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("p.U_BILAG").Get(range);
			if (rangeFilter != null)
				sqlSelect += " AND (" + rangeFilter + ")";

            if (!string.IsNullOrEmpty(Settings.SqlFilter)) sqlSelect += " AND (" + Settings.SqlFilter + ") ";
            if(Settings.StartDate.HasValue) sqlSelect += " AND p.U_VALDATO >= " + Settings.StartDate.Value.ToString(StringDateFormat);
            sqlSelect += " ORDER BY p.U_BILAG";

            return sqlSelect;
        }
    }
}
