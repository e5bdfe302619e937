/*
 * Reads invoices from a Topspeed database with one query whose columns the readers access by
 * position, not by name. Dates arrive as Clarion values, and currency, language and a missing
 * country default to Norwegian values. GetDebtor and GetAddress read the same row that GetInvoice
 * receives.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;
using Invoice = Galsarix.Ics.ServiceContracts.Invoice;

namespace Galsarix.Ics.Client.Sql
{
    public class AssistentFakturaImplementation : TopspeedImplementationBase<AssistentFakturaSettings>
    {
        public AssistentFakturaImplementation(AssistentFakturaSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Ordinals follow the SELECT order: 0 number, 1 and 2 dates, 3 reference, 4 to 6 amounts,
        /// 16 comment. A missing Clarion date becomes DateTime.MinValue through GetValueOrDefault.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            return new Invoice
            {
                Debtor = debtor,
                Number = Convert.ToInt32(reader[0]),
                Date = ReadClarionDate(reader, 1).GetValueOrDefault(),
                DateDue = ReadClarionDate(reader, 2).GetValueOrDefault(),
                DebtorReference = reader[3].ToString(),
                Amount = Convert.ToDecimal(reader[4]),
                VatAmount = Convert.ToDecimal(reader[5]),
                NetAmount = Convert.ToDecimal(reader[6]),
                Text = reader[16].ToString(),
                Currency = "NOK",
                LanguageCode = "NO"
            };
        }

        /// <summary>
        /// Columns 7, 8, 14 and 15 hold the debtor. A debtor with an empty number yields null
        /// unless allowEmptyNumber is set.
        /// </summary>
        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = new Debtor
            {
                Number = reader[7].ToString(),
                Name = reader[8].ToString(),
                Phone = reader[14].ToString(),
                Email = reader[15].ToString(),
            };
            if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number))
            {
                return null;
            }
            if (includeAddress)
            {
                debtor.Address = GetAddress(reader);
            }
            return debtor;
        }

        /// <summary>
        /// Columns 9 to 13 hold the address, and an empty country code becomes "NO".
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            var address = new Address
            {
                Address1 = reader[9].ToString(),
                Address2 = reader[10].ToString(),
                ZipCode = reader[11].ToString(),
                City = reader[12].ToString(),
                CountryCode = reader[13].ToString(),
            };
            if (String.IsNullOrEmpty(address.CountryCode))
            {
                address.CountryCode = "NO";
            }
            return address;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            var command = connection.CreateCommand();
            // The comma joins act as inner joins, so an invoice whose customer zip code has no row
            // in ZIPCODE is not returned. Invoice number 0 or null is excluded.
            var sql = @"SELECT i.INVOICENUMBER InvoiceNumber, i.DATE ClarionInvoiceDate, i.DUEDATE ClarionDueDate, i.YOURREFERENCE Reference, i.SUMTAXINCLUDED Amount, i.INVOICETAX VatAmount, i.SUM$ NetAmount, c.CUSTOMERNUMBER CustomerNumber, c.COMPANYNAME Name, c.ADDRESS Address1, c.CONTACT Address2, c.ZIPCODE ZipCode, z.CITY City, c.COUNTRYCODE CountryCode, c.PHONE Phone, c.EMAILADDRESS Email, i.COMMENT Text FROM INVOICE i, NAME c, ZIPCODE z WHERE i.CUSTOMER_ID = c.ID AND z.ZIPCODE = c.ZIPCODE AND i.INVOICENUMBER IS NOT NULL AND i.INVOICENUMBER <> 0";
            if (Settings.StartDate.HasValue)
            {
                // StartDate is converted to a Clarion date number to match i.DATE.
                sql += " AND i.DATE >= " + GetClarionDate(Settings.StartDate.Value);
            }
            if (exportOpenOnly)
            {
                sql += " AND i.PAID = 0";
            }
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " AND (" + Settings.SqlFilter + ") ";
            }
            if (range.From != null)
            {
                sql += " AND i.INVOICENUMBER >= " + range.From.Value;
            }
            if (range.To != null)
            {
                sql += " AND i.INVOICENUMBER <= " + range.To.Value;
            }
            sql += " ORDER BY i.INVOICENUMBER";
            command.CommandText = sql;
            return command;
        }
    }
}
