/*
 * Maps rows of an invoice query to Invoice, Debtor and Address objects for the Topspeed base
 * class; the query joins invoices with customer and zip-code tables. CreateSelectInvoicesCommand
 * builds the SQL, and GetInvoice, GetDebtor and GetAddress then read the result columns by
 * position. Those indexes must stay in step with the SELECT column order. Currency and language
 * are fixed to NOK and NO, and an empty country code falls back to NO.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;
namespace Galsarix.Ics.Client.Sql
{
    public class AssistentFakturaImplementation : TopspeedImplementationBase<AssistentFakturaSettings>
    {
        public AssistentFakturaImplementation(AssistentFakturaSettings settings) : base(settings)
        {
        }
        /// <summary>
        /// Indexes 0 to 6 and 16 match InvoiceNumber through NetAmount and Text in the SELECT list.
        /// A null result from ReadClarionDate becomes DateTime.MinValue rather than leaving the
        /// date unset.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = new Invoice
            {
                Debtor = debtor,
                Number = Convert.ToInt32(reader[0]),
                Date = ReadClarionDate(reader, 1) ?? DateTime.MinValue,
                DateDue = ReadClarionDate(reader, 2) ?? DateTime.MinValue,
                DebtorReference = reader[3].ToString(),
                Amount = Convert.ToDecimal(reader[4]),
                VatAmount = Convert.ToDecimal(reader[5]),
                NetAmount = Convert.ToDecimal(reader[6]),
                Text = reader[16].ToString(),
                Currency = "NOK",
                LanguageCode = "NO"
            };
            return invoice;
        }
        /// <summary>
        /// Returns null for an empty customer number unless allowEmptyNumber is set. The address,
        /// read from columns 9 to 13, is attached only when includeAddress is true.
        /// </summary>
        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = new Debtor
            {
                Number = reader[7].ToString(),
                Name = reader[8].ToString(),
                Phone = reader[14].ToString(),
                Email = reader[15].ToString()
            };
            if (!allowEmptyNumber && String.IsNullOrEmpty(debtor.Number)) return null;
            if (includeAddress)
            {
                debtor.Address = GetAddress(reader);
            }
            return debtor;
        }
        protected override Address GetAddress(IDataReader reader)
        {
            var address = new Address
            {
                Address1 = reader[9].ToString(),
                Address2 = reader[10].ToString(),
                ZipCode = reader[11].ToString(),
                City = reader[12].ToString(),
                CountryCode = reader[13].ToString()
            };
            if (String.IsNullOrEmpty(address.CountryCode))
            {
                address.CountryCode = "NO";
            }
            return address;
        }
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The range itself is required, but its From and To bounds are optional and each adds
            // an inclusive invoice-number limit.
            if (range == null) throw new ArgumentNullException("range");
            var command = connection.CreateCommand();
            // The comma joins act as inner joins, so an invoice whose customer's zip code has no
            // ZIPCODE row is not returned. Invoice numbers that are null or 0 are excluded.
            var sql = "SELECT i.INVOICENUMBER InvoiceNumber, i.DATE ClarionInvoiceDate, i.DUEDATE ClarionDueDate, i.YOURREFERENCE Reference, i.SUMTAXINCLUDED Amount, i.INVOICETAX VatAmount, i.SUM$ NetAmount, c.CUSTOMERNUMBER CustomerNumber, c.COMPANYNAME Name, c.ADDRESS Address1, c.CONTACT Address2, c.ZIPCODE ZipCode, z.CITY City, c.COUNTRYCODE CountryCode, c.PHONE Phone, c.EMAILADDRESS Email, i.COMMENT Text FROM INVOICE i, NAME c, ZIPCODE z WHERE i.CUSTOMER_ID = c.ID AND z.ZIPCODE = c.ZIPCODE AND i.INVOICENUMBER IS NOT NULL AND i.INVOICENUMBER <> 0";
            // StartDate is converted by GetClarionDate before being compared with DATE. Only
            // unpaid invoices are kept when exportOpenOnly is set. SqlFilter is wrapped in
            // parentheses so its own OR clauses stay inside this AND.
            if (Settings.StartDate.HasValue) sql += " AND i.DATE >= " + GetClarionDate(Settings.StartDate.Value);
            if (exportOpenOnly) sql += " AND i.PAID = 0";
            if (!String.IsNullOrEmpty(Settings.SqlFilter)) sql += " AND (" + Settings.SqlFilter + ") ";
            if (range.From != null) sql += " AND i.INVOICENUMBER >= " + range.From.Value;
            if (range.To != null) sql += " AND i.INVOICENUMBER <= " + range.To.Value;
            sql += " ORDER BY i.INVOICENUMBER";
            command.CommandText = sql;
            return command;
        }
    }
}
